/*
 * Entity naming a notification type and describing it; notifications refer to it, and the
 * constructor starts that collection empty.
 */
using System.Collections.Generic;

namespace fyp.Models
{
    public partial class N_type
    {
        public N_type()
        {
            this.Notifications = new HashSet<Notification>();
        }
    
        public long Id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
    
        public virtual ICollection<Notification> Notifications { get; set; }
    }
}
