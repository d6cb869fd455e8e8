/*
 * Entity linking two students as friend_one and friend_two with a status; FriendController sets
 * status 1.
 */
namespace fyp.Models
{
    public partial class Friend
    {
        public long Id { get; set; }
        public long friend_one { get; set; }
        public long friend_two { get; set; }
        public int status { get; set; }
    
        public virtual Student Student { get; set; }
        public virtual Student Student1 { get; set; }
    }
}
