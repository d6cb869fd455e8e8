/*
 * Entity for a group of students with a name, description, status, privacy and url, all stored as
 * text. It is linked to one Student through User_Id. The constructor starts the member and update
 * collections empty, so code can add to them without null checks.
 */
using System.Collections.Generic;

namespace fyp.Models
{
    public partial class Group
    {
        public Group()
        {
            this.Group_Update = new HashSet<Group_Update>();
            this.Group_Users = new HashSet<Group_Users>();
        }
    
        public long Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public long User_Id { get; set; }
        public string Status { get; set; }
        public string Privacy { get; set; }
        public string Url { get; set; }
    
        public virtual ICollection<Group_Update> Group_Update { get; set; }
        public virtual ICollection<Group_Users> Group_Users { get; set; }
        public virtual Student Student { get; set; }
    }
}
