/*
 * Entity holding one file path and the resource it belongs to.
 */
namespace fyp.Models
{
    public partial class File
    {
        public long Id { get; set; }
        public long CId { get; set; }
        public string FilePath { get; set; }
    
        public virtual Resource Resource { get; set; }
    }
}
