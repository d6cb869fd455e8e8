/*
 * Entity for a student account, holding the login, a password hash, contact and profile fields,
 * and collections for posts, comments, resources, groups, friend links, group updates and
 * notifications. The constructor starts every collection empty, so code can add to them before the
 * entity is saved.
 */
using System;
using System.Collections.Generic;

namespace fyp.Models
{
    public partial class Student
    {
        public Student()
        {
            this.PostComments = new HashSet<PostComment>();
            this.Resources = new HashSet<Resource>();
            this.Friends = new HashSet<Friend>();
            this.Friends1 = new HashSet<Friend>();
            this.Group_Update = new HashSet<Group_Update>();
            this.Groups = new HashSet<Group>();
            this.Posts = new HashSet<Post>();
            this.Notifications = new HashSet<Notification>();
        }
    
        public long Id { get; set; }
        public string Login { get; set; }
        /// <summary>
        /// Check_Login treats this as the base64 salt-and-hash string from HashPassword, so a value
        /// set any other way fails to verify or throws during decoding.
        /// </summary>
        public string Pass { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public Nullable<long> BoardId { get; set; }
        public Nullable<long> ClassId { get; set; }
        public Nullable<long> Mobile { get; set; }
        /// <summary>
        /// DOB is a non-nullable DateTime, so a student created without one gets DateTime.MinValue.
        /// </summary>
        public System.DateTime DOB { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
        public Nullable<int> Friend_count { get; set; }
    
        public virtual ICollection<PostComment> PostComments { get; set; }
        public virtual ICollection<Resource> Resources { get; set; }
        /// <summary>
        /// There are two Friend collections because Friend refers to Student twice, once for each
        /// side of the link.
        /// </summary>
        public virtual ICollection<Friend> Friends { get; set; }
        public virtual ICollection<Friend> Friends1 { get; set; }
        public virtual ICollection<Group_Update> Group_Update { get; set; }
        public virtual ICollection<Group> Groups { get; set; }
        public virtual ICollection<Post> Posts { get; set; }
        public virtual ICollection<Notification> Notifications { get; set; }
    }
}
