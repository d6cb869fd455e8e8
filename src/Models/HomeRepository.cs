/*
 * Checks logins against stored students and hashes passwords with PBKDF2-SHA256. Check_Login needs
 * Pass to hold the value that HashPassword produced, because VerifyPassword reads the salt back
 * out of it.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Security.Cryptography;

namespace fyp.Models
{
    public class HomeRepository : IHomeRepository
    {
        
        private SSNEntities DB = new SSNEntities();
        public int Update_Status(string status)
        {
            return 1;
        }

        public Student Check_Login(Student obj)
        {
            // Candidates are loaded by login first because VerifyPassword cannot run inside the
            // database query; SingleOrDefault then throws if more than one candidate verifies.
            Student student = DB.Students.Where(S => S.Login == obj.Login).ToList().SingleOrDefault(S => VerifyPassword(obj.Pass, S.Pass));
            if (student == null)
            {
              
                return null;
            }
            else
            {
         
               return student;
            }
        }

        // Passwords are stored as base64 of a random salt followed by its PBKDF2-SHA256 hash.
        const int SaltBytes = 16, HashBytes = 32, Iterations = 10000;

        public static string HashPassword(string password)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, SaltBytes, Iterations, HashAlgorithmName.SHA256))
                return Convert.ToBase64String(kdf.Salt.Concat(kdf.GetBytes(HashBytes)).ToArray());
        }

        public static bool VerifyPassword(string password, string stored)
        {
            byte[] bytes = Convert.FromBase64String(stored);
            // With 16 salt bytes, a valid stored value decodes to 48 bytes: the first 16 are used
            // to rederive 32 bytes, which are compared with the last 32.
            using (var kdf = new Rfc2898DeriveBytes(password, bytes.Take(SaltBytes).ToArray(), Iterations, HashAlgorithmName.SHA256))
                return kdf.GetBytes(HashBytes).SequenceEqual(bytes.Skip(SaltBytes));
        }
    }
}
