/*
 * Repository contract for login checks and status updates, injected into HomeController.
 */
using System.Web;

namespace fyp.Models
{
    public interface IHomeRepository
    {
      int Update_Status(string status);
      Student Check_Login(Student obj);
      
      }
}
