/*
 * Pairs one Student and one Teacher in a single object.
 */
using System.Web;

namespace fyp.Models
{
    public class Users
    {
        public Student student { get; set; }
        public Teacher teacher { get; set; }
    }
}
