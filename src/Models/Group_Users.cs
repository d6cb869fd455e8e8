/*
 * Entity for one user's membership of a group, with an integer Status; unlike Group_Update, its
 * ids are required.
 */
namespace fyp.Models
{
    public partial class Group_Users
    {
        public Group_Users()
        {
        }
    
        public long Id { get; set; }
        public long Group_Id { get; set; }
        public long User_Id { get; set; }
        public int Status { get; set; }
    
        public virtual Group Group { get; set; }
    }
}
