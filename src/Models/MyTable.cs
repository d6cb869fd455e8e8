/*
 * Entity mapped to table MyTable, with an Id of at most 10 characters and a required Name of at
 * most 50.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace fyp.Models
{
    [Table("MyTable")]
    public class MyTable
    {
        [StringLength(10)]
        public string Id { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }
    }
}
