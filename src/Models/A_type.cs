/*
 * Entity holding a type and a name that notifications point to; its notification collection starts
 * empty.
 */
using System.Collections.Generic;

namespace fyp.Models
{
    public partial class A_type
    {
        public A_type()
        {
            this.Notifications = new HashSet<Notification>();
        }
    
        public long Id { get; set; }
        public string type { get; set; }
        public string name { get; set; }
    
        public virtual ICollection<Notification> Notifications { get; set; }
    }
}
