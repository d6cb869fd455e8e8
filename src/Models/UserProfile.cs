/*
 * Entity mapped to table UserProfile and keyed by UserId, with a user name and an avatar extension
 * of at most five characters. Its post and comment collections start empty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace fyp.Models
{
	[Table("UserProfile")]
	public class UserProfile
	{
        public UserProfile()
        {
            PostComments = new HashSet<PostComment>();
            Posts = new HashSet<Post>();
        }

        [Key]
		public int UserId { get; set; }
        public string UserName { get; set; }
        [StringLength(5)]
        public string AvatarExt { get; set; }

        public virtual ICollection<PostComment> PostComments { get; set; }
        public virtual ICollection<Post> Posts { get; set; }
    }
}
