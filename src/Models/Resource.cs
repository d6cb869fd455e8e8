/*
 * Entity for a named resource owned by a student through UserId. It has no Id property, shares CId
 * with File, and starts with an empty file set.
 */
using System.Collections.Generic;

namespace fyp.Models
{
    public partial class Resource
    {
        public Resource()
        {
            this.Files = new HashSet< File>();
        }
    
        public string Name { get; set; }
        public long UserId { get; set; }
        public long CId { get; set; }
    
        public virtual ICollection< File> Files { get; set; }
        public virtual Student Student { get; set; }
    }
}
