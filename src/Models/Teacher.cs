/*
 * Entity mapped to table Teacher; its annotations make login, password, email and qualification
 * required and cap every text field at 50 characters. Neither context exposes a DbSet for it, and
 * Users pairs it with a Student.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace fyp.Models
{
    [Table("Teacher")]
    public class Teacher
    {
        public Teacher()
        {
            
        }

        public long Id { get; set; }
        [Required]
        [StringLength(50)]
        public string Login { get; set; }
        [Required]
        [StringLength(50)]
        public string Pass { get; set; }
        [Required]
        [StringLength(50)]
        public string Email { get; set; }
        [StringLength(50)]
        public string City { get; set; }
        public int? Mobile { get; set; }
        [Required]
        [StringLength(50)]
        public string Qualification { get; set; }
        [StringLength(50)]
        public string ImagePath { get; set; }
    }
}
