/*
 * Entity for a notification sent by a student. It carries a required notification type id, an
 * optional second type id, a creation time and a url; A_type1 and N_type1 are the navigations for
 * the two ids.
 */
using System;

namespace fyp.Models
{
    public partial class Notification
    {
        public long Id { get; set; }
        public long n_type { get; set; }
        public long sender_id { get; set; }
        public Nullable<long> a_type { get; set; }
        public System.DateTime created_date { get; set; }
        public string url { get; set; }
    
        public virtual A_type A_type1 { get; set; }
        public virtual N_type N_type1 { get; set; }
        public virtual Student Student { get; set; }
    }
}
