/*
 * Entity for a comment on a post by a student. PostId is required, and fypEntityEntities stores
 * Message as non-Unicode text.
 */
using System;

namespace fyp.Models
{
    public partial class PostComment
    {
        public int CommentId { get; set; }
        public int PostId { get; set; }
        public string Message { get; set; }
        public long CommentedBy { get; set; }
        public System.DateTime CommentedDate { get; set; }
    
        public virtual Student Student { get; set; }
        public virtual Post Post { get; set; }
    }
}
