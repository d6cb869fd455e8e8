/*
 * A second Entity Framework context, on the fypEntityEntities connection string, covering only
 * posts, comments and students; its model setup is in the other partial part.
 */
namespace fyp.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class fypEntityEntities : DbContext
    {
        public fypEntityEntities()
            : base("name=fypEntityEntities")
        {
        }
    
        public virtual DbSet<PostComment> PostComments { get; set; }
        public virtual DbSet<Post> Posts { get; set; }
        public virtual DbSet<Student> Students { get; set; }
    }
}
