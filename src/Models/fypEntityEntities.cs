/*
 * Configures the model of fypEntityEntities: post and comment messages and student images map to
 * non-Unicode columns, and every comment requires a post.
 */
namespace fyp.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class fypEntityEntities : DbContext
    {
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PostComment>()
                .Property(e => e.Message)
                .IsUnicode(false);
    
            modelBuilder.Entity<Post>()
                .Property(e => e.Message)
                .IsUnicode(false);
    
            // With cascade delete off, deleting a post that still has comments fails until those
            // comments are removed first.
            modelBuilder.Entity<Post>()
                .HasMany(e => e.PostComments)
                .WithRequired(e => e.Post)
                .WillCascadeOnDelete(false);
    
            modelBuilder.Entity<Student>()
                .Property(e => e.Image)
                .IsUnicode(false);
        }
    }
}
