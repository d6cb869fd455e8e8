/*
 * Database-first Entity Framework context that takes its model and connection from the SSNEntities
 * connection string and exposes twelve entity sets. Each owner, such as FriendController or
 * HomeRepository, creates its own instance, and FriendController disposes its instance with
 * itself.
 */
namespace fyp.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class SSNEntities : DbContext
    {
        public SSNEntities()
            : base("name=SSNEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // This is the standard database-first guard: the model must come from the mapping
            // named in the connection string, so building it code-first fails here instead of
            // inferring a schema.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<File> Files { get; set; }
        public virtual DbSet<PostComment> PostComments { get; set; }
        public virtual DbSet<Resource> Resources { get; set; }
        public virtual DbSet<Student> Students { get; set; }
        public virtual DbSet<Friend> Friends { get; set; }
        public virtual DbSet<Group_Update> Group_Update { get; set; }
        public virtual DbSet<Group_Users> Group_Users { get; set; }
        public virtual DbSet<Group> Groups { get; set; }
        public virtual DbSet<Post> Posts { get; set; }
        public virtual DbSet<A_type> A_type { get; set; }
        public virtual DbSet<N_type> N_type { get; set; }
        public virtual DbSet<Notification> Notifications { get; set; }
    }
}
