using System;
using System.Linq;
using System.Web;
using System.Data.Entity;

namespace fyp.Models
{
    public class HomeRepository : IHomeRepository
    {
        
        private SSNEntities DB = new SSNEntities();
        public int Update_Status(string status)
        {
            int a;
            a = 1;
            
            return a;
        }

        public Student Check_Login(Student obj)
        {
            Student myobj = null;
            try
            {
               myobj = DB.Students.SingleOrDefault(S => S.Login == obj.Login && S.Pass == obj.Pass);
            }
            catch (Exception)
            {
                return null;
            }
            if (myobj == null)
            {
              
                return null;
            }
            else
            {
         
               return myobj;
            }
        }
    }
}
