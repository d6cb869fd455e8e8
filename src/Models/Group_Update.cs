/*
 * Entity for an update made in a group. Its user and group ids are nullable, and Created is stored
 * as text rather than a DateTime.
 */
using System;

namespace fyp.Models
{
    public partial class Group_Update
    {
        public Group_Update()
        {
        }
    
        public int Id { get; set; }
        public Nullable<long> User_Id { get; set; }
        public Nullable<long> Group_Id { get; set; }
        public string Created { get; set; }
    
        public virtual Student Student { get; set; }
        public virtual Group Group { get; set; }
    }
}
