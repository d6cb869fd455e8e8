using System.Web;

namespace fyp.Models
{
    public interface IHomeRepository
    {
      int Update_Status(string b);
      Student Check_Login(Student obj);
      
      }
}
