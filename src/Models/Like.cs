/*
 * Entity recording that a student, by UserId, liked a post, by PostId.
 */
namespace fyp.Models
{
    public partial class Like
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long PostId { get; set; }
    
        public virtual Student Student { get; set; }
    }
}
