/*
 * Entity for a message posted by a student at a given time, which can be tied to a group through
 * the nullable Group_Id. Its comments start as an empty set, and in fypEntityEntities each comment
 * must belong to a post.
 */
using System;
using System.Collections.Generic;

namespace fyp.Models
{
    public partial class Post
    {
        public Post()
        {
            this.PostComments = new HashSet<PostComment>();
        }
    
        public int PostId { get; set; }
        public string Message { get; set; }
        public long PostedBy { get; set; }
        public System.DateTime PostedDate { get; set; }
        public Nullable<long> Group_Id { get; set; }
    
        public virtual ICollection<PostComment> PostComments { get; set; }
        public virtual Student Student { get; set; }
    }
}
