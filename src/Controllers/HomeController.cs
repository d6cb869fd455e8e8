/*
 * Handles the site's pages and AJAX endpoints: student registration and login, group creation,
 * user search with friendship status, profile image upload, and upload and download of each
 * student's files. Many actions read or write Session keys, chiefly "id" and "user", which Login1
 * and Check_Login set after a successful repository check. Several actions call
 * Session["id"].ToString() and so throw when no one is logged in. Data access goes straight
 * through a per-controller SSNEntities context, while credential checks go through the injected
 * IHomeRepository. Upload and DownloadFile build paths under /Students/{id}/Files/ and check them
 * with IsUnderFolder before touching the disk.
 */
using fyp.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
namespace fyp.Controllers
{
    /// <summary>
    /// Static state is process-wide: one value is shared by all requests and users, not kept per
    /// session.
    /// </summary>
    public static class Myclass
    {
        public static int a;
    }
    public class HomeController : Controller
    {
        IHomeRepository rep;
        /// <summary>
        /// MVC creates a controller per request by default, so each request gets its own context,
        /// which Dispose releases.
        /// </summary>
        SSNEntities DB = new SSNEntities();
        public HomeController(IHomeRepository repository)
        {
            rep = repository;
        }
        /// <summary>
        /// Creates a group owned by the logged-in user. On success and on failure the body is the
        /// same null JSON; only the status code, 500 on any exception, tells them apart.
        /// </summary>
        public JsonResult Create_Group(string Name,string Privacy)
        {
            try
            {
                Group g = new Group();
                g.Name = Name;
                g.Privacy = Privacy;
                g.Desc = "as";
                // Throws when Session["id"] is missing, which the catch below turns into status
                // 500.
                g.User_Id = long.Parse(Session["id"].ToString());

                DB.Groups.Add(g);
                DB.SaveChanges();
            }
            catch(Exception ex)
            {
                Response.StatusCode = 500;
            }
            return Json(null, JsonRequestBehavior.AllowGet);

        }
        public ActionResult Page1()
        {
            return View();
        }


        public ActionResult Groups()
        {

            // int.Parse throws when the id request value is missing or non-numeric.
            int Grp_Id = int.Parse(Request["id"]);
            string name = Request["Name"];
            Session["Gid"] = Grp_Id;
            Session["Grp_Name"] = name;
            return View();
        }

        public ActionResult User3()
        {
            Session["FrId"] = Request["id"];
            // The photo name is the id plus .jpg, e.g. id 42 gives 42.jpg.
            Session["FrPhoto"] = Request["id"] + ".jpg";
            return View();
        }

        public ActionResult Search()
        {
            return View();
        }

        /// <summary>
        /// Saves the first posted file as the current user's profile image and answers with
        /// hand-built JSON. A reply of {"name":"none"} marks a rejected upload: an empty file, or
        /// an extension other than .jpg, .png or .jpeg.
        /// </summary>
        public ContentResult UploadFiles()
        {
            var r = new List<Files>();

            string Image;
            // Request.Files[0] throws when no file was posted.
            HttpPostedFileBase file = Request.Files[0];
            if (file.ContentLength == 0)
            {
                return Content("{\"name\":\"" + "none" + "\"}", "application/json");
            }
            if (r == null)
            {
                return Content("{\"name\":\"" + "none" + "\"}", "application/json");
            }

            string ext = Path.GetExtension(file.FileName);
            // The extension is stored in Session before validation, so a rejected file still
            // replaces the stored value.
            Session["ext"] = ext;
            // ToLower makes the check case-insensitive, so .JPG passes.
            if (ext.ToLower() != ".jpg" && ext.ToLower() != ".png" && ext.ToLower() != ".jpeg")
            {
                return Content("{\"name\":\"" + "none" + "\"}", "application/json");
                //File not suitable for uploading

            }

            try
            {
                string userType = Session["user"].ToString();
                Image = "";
                // This comparison is case-sensitive; Login1 and Check_Login store "student", so
                // those sessions take the path below.
                if (userType == "Teacher")
                {
                      Image = @"C:\Users\Elbebex\Desktop\New folder\boot\boot\App_Data\Students\" + Session["id"].ToString();

                    Image += @"\Image";

                    string temp = Session["id"].ToString();
                    temp += ext;
                    temp = @"\" + temp;
                    Image += temp;

                    file.SaveAs(Image);

                    var name = "zentanor";

                    Session["changed"] = "1";
                    return Content("{\"name\":\"" +
                      name + "\",\"type\":\"" + name +
                      "\",\"size\":\"" + string.Format("{0} bytes", name) + "\"}",
                      "application/json");
                }

                    // For example, session id 7 and extension .png give /Students/7/Image/7.png,
                    // so a later upload with the same extension overwrites the earlier image.
                    Image = Server.MapPath("/Students/") + Session["id"] + @"\Image\";
                Image += Session["id"] + ext;





                file.SaveAs(Image);
                string size = "sss";

                return Content("{\"name\":\"" +
                  Session["id"] + "\",\"type\":\"" + ext.ToLower() +
                  "\",\"size\":\"" + string.Format("{0} bytes", size) + "\"}",
                  "application/json");
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing session value or image folder, sets status 500
                // but still returns a JSON body.
                Response.StatusCode = 500;
                var name = "zentanor";
                return Content("{\"name\":\"" +
                        name + "\",\"type\":\"" + name +
                        "\",\"size\":\"" + string.Format("{0} bytes", name) + "\"}",
                        "application/json");
            }
        }

        public ActionResult User1(string id)
        {



            // int.Parse throws on a non-numeric id, and Find returns null for an unknown id, so
            // the next line then throws.
            Student u = DB.Students.Find(int.Parse(id));
            Session["User_Name"] = u.Login;
            Session["User_Id"] = u.Id.ToString();
            // This is a static field, so the value is seen by every request in the application,
            // not only this user's.
            Myclass.a = 123;
          
            Session["User_Image"] = u.Image;
            return View();
        }

        public JsonResult Search_Users(string name)
        {
            // Prefix match on Login; each matching student then costs one or two more friendship
            // queries in the loop.
            var students = DB.Students.Where(u => u.Login.StartsWith(name)).ToList();

            string[] users = new string[students.Count];
            int j = 0;

            int status = 0;
            long friend_one = 0;

            long userId = long.Parse(Session["id"].ToString());
             
                foreach(var student in students)
            {
               // A friendship row may hold the two users in either order, so both columns are
               // tested against both ids.
               var friendships =  from friend in DB.Friends
                          where (friend.friend_one == userId || friend.friend_two == userId)
                               && (friend.friend_one == student.Id || friend.friend_two == student.Id)
                          select new { friend.status, friend.friend_one };

                   
                // Any() and the foreach each run the query. When several rows match, the values
                // from the last row read are kept.
                if (friendships.Any())
                {
                    foreach (var friendship in friendships)
                    {
                        friend_one = friendship.friend_one;
                        status = friendship.status;
                    }
                }
                else
                {
                    // The reset is needed because status and friend_one live outside the loop and
                    // would otherwise carry over from the previous student.
                    status = 0;
                    friend_one = 0;
                }
                
                // Entries are comma-joined, e.g. login ann, image 5.jpg, id 5, status 1,
                // friend_one 3 give "ann,5.jpg,5,1,3".
                users[j] = student.Login + "," + student.Image + "," + student.Id + ","+ status +"," + friend_one;
                j++;
            }




            return Json(users, JsonRequestBehavior.AllowGet);

        }
        public ActionResult Index()
        {
            Session["changed"] = "0";
            // Throws when no one is logged in, since Session["user"] is then null.
            string userType = Session["user"].ToString();
            // Convert.ToInt32 turns a missing id into 0 instead of throwing.
            int id = Convert.ToInt32(Session["id"]);
            Users obj = new Users();
            if (userType == "student")
            {
                obj.student = DB.Students.Find(id);


                // The student loaded into obj is not passed along, so Index1 model-binds its
                // Student from the redirected request.
                return RedirectToAction("Index1");
            }


            return View(obj.teacher);
        }
        public ActionResult Profile1()
        {
            return View();
        }
        public ActionResult Index1(Student obj)
        {
            return View(obj);
        }
        public ActionResult Register()
        {
            return View();
        }
        public ActionResult Login()
        {

            Student user = new Student();

            return View(user);
        }
        /// <summary>
        /// Registers an account when no student already has the requested login. It returns true
        /// when the login was free, false when it is taken, and false with status 500 when any step
        /// throws, including the folder and file work after the first save.
        /// </summary>
        public JsonResult Check_User()
        {
            string username = Request["User"];
            var name = Request["name"];
            string password = Request["pass"];
            string email = Request["email"];
            string Btn = Request["btn"];
          
            Student stu = null;
            Teacher tea = null;
            try
            {
                stu = DB.Students.FirstOrDefault(S => S.Login == username);

               

                if (stu == null && tea == null)
                {
                    if (Btn == "Teacher")
                    {
                        Teacher t = new Teacher();
                        t.Login = username;
                        t.ImagePath = "Image.jpg";
                        t.Mobile = -1;
                        t.Pass = password;
                        t.Qualification = "";
                        t.City = "";
                        t.Email = email;
                        
                    }
                    else
                    {
                       

                        Student s = new Student();
                        s.Login = username;
                        s.Name = name;

                        s.Image = "Image.jpg";
                        s.Mobile = -1;
                        // The password is stored only as the hash from
                        // HomeRepository.HashPassword.
                        s.Pass = HomeRepository.HashPassword(password);

                        // The image name is cleared here and set to {id}.jpg after the first save,
                        // once the database has assigned Id.
                        s.Image = "";

                        s.Email = email;

                  
                        DB.Students.Add(s);
                        DB.SaveChanges();
                        // Reloads by login to read the generated Id; SingleOrDefault throws if two
                        // students share the login.
                        stu = DB.Students.SingleOrDefault(S => S.Login == username);

                        string path = Server.MapPath("/Students/") + stu.Id;

                        Directory.CreateDirectory(path);

                        path += @"\Image";

                        Directory.CreateDirectory(path);

                        string sourcePath = Server.MapPath("/Images/Image.jpg");

                        string image = stu.Id.ToString() + ".jpg";
                        Session["ext"] = ".jpg";
                        stu.Image = image;


                        // The second save stores the image name, which depends on the Id from the
                        // first save.
                        DB.SaveChanges();
                        string destinationImage = path + @"\" + image;

                        // Copies the default image in as {id}.jpg; the true argument overwrites
                        // any file already there.
                        System.IO.File.Copy(sourcePath,
                            destinationImage, true);


                    }
                   
                    
                    return Json(true, JsonRequestBehavior.AllowGet);
                }

                return Json(false, JsonRequestBehavior.AllowGet);

              
            }
            catch (Exception ea)
            {
                Response.StatusCode = 500;
                return Json(false, JsonRequestBehavior.AllowGet);

            }




        }

        /// <summary>
        /// Form login for students. An empty login or password, or a failed repository check, sends
        /// the user back to Login. Success fills the session keys other actions read and issues a
        /// non-persistent forms-auth cookie whose user name is the student id.
        /// </summary>
        public ActionResult Login1(Student std)
        {


            if (std.Login == "" || std.Pass == "")
            {
                return RedirectToAction("Login");

            }

            Student s = rep.Check_Login(std);
            if (s != null)
            {

                
                Session["id"] = s.Id;
                Session["user"] = "student";
                Session["name"] = s.Login;
                Session["photo"] = s.Image;
                   
                
                FormsAuthentication.SetAuthCookie(s.Id.ToString(), false);
                return RedirectToAction("Index1");
            }


            return RedirectToAction("Login");

        }

        /// <summary>
        /// AJAX counterpart of Login1. It returns true after a successful student login and false
        /// otherwise, with status 500 when an exception is thrown.
        /// </summary>
        public JsonResult Check_Login()
        {

            string username = Request["User"];

            string password = Request["Pass"];
            string Btn = Request["Btn"];
            Student stu = null;
            Teacher tea = null;
            try
            {

              



                if (Btn == "Student")
                {

                    stu = rep.Check_Login(new Student { Login = username, Pass = password });
                    if (stu != null)
                    {



                        // Unlike Login1, this does not store the photo in Session.
                        Session["id"] = stu.Id;
                        Session["user"] = "student";
                        Session["name"] = stu.Login;
                        FormsAuthentication.SetAuthCookie(stu.Id.ToString(), false);
                    }
                   

                   
                }
                else
                {
                    

                    if (tea != null)
                    {
                        

                        Session["id"] = tea.Id;
                        Session["user"] = "teacher";
                    }
                    

                }
                if (stu == null && tea == null)
                {
                    return Json(false, JsonRequestBehavior.AllowGet);

                }

            }
            catch (Exception ea)
            {
                Response.StatusCode = 500;
                return Json(false, JsonRequestBehavior.AllowGet);


            }

            return Json(true, JsonRequestBehavior.AllowGet);

        }


        public ActionResult About()
        {


            ViewBag.Message = "Your application description page.";
            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";
            return View();
        }
        public ActionResult CMS()
        {

            return View();
        }
        public ActionResult Upload()
        {

            // Lists bare file names from the site-wide /Files folder; Download builds the same
            // list.
            string[] filePaths = Directory.GetFiles(Server.MapPath("/Files"));

            for (int i = 0; i < filePaths.Length; i++)
            {
                filePaths[i] = Path.GetFileName(filePaths[i]);
            }
            ViewBag.Files = filePaths;
            return View();
        }

        /// <summary>
        /// Saves each posted file under /Students/{id}/Files/{opt}/ and adds a File row linked to
        /// the caller's resource with that name. It returns the last file name found, or null when
        /// nothing was posted.
        /// </summary>
        [HttpPost]
        public JsonResult Upload(string baseData)
        {
            var category = Request["opt"];
            String FilePath = null;
            if (HttpContext.Request.Files.AllKeys.Any())
            {
                
                for (var i = 0; i < HttpContext.Request.Files.Count; i++)
                {
                    // Parts are read by the keys files0, files1 and so on. A part posted under
                    // another name is counted in the loop but never found, so it is skipped.
                    var file2 = HttpContext.Request.Files["files" + i];
                    FilePath = file2 != null ? file2.FileName : FilePath;


                    
                    if (file2 != null)
                    {
                        var PathOfFile = Server.MapPath("/Students/");
                        PathOfFile += Session["id"].ToString();
                        PathOfFile = PathOfFile + "\\Files\\"+ category + "\\";
                        PathOfFile += file2.FileName;

                        string filesRoot = Server.MapPath("/Students/") + Session["id"].ToString() + "\\Files\\";
                        // Rejects file names or categories that resolve outside this user's Files
                        // folder; e.g. opt "../../8" points into another student's folder and
                        // fails.
                        if (!IsUnderFolder(filesRoot, PathOfFile))
                        {
                            throw new HttpException(400, "Bad Request");
                        }

                            // SaveAs throws if the category folder does not exist, and nothing
                            // here catches it.
                            file2.SaveAs(PathOfFile);

                        fyp.Models.File file = new fyp.Models.File();
                        file.FilePath = file2.FileName;
                        // ToList loads every resource with this name before filtering by owner in
                        // memory. First throws when the user owns none of them.
                        file.CId = DB.Resources.Where(p => p.Name == category).ToList().First(p => p.UserId == Convert.ToInt64(Session["id"])).CId;
                        DB.Files.Add(file);
                        DB.SaveChanges();

                    }
                }

            }

            return Json(FilePath, JsonRequestBehavior.AllowGet);

            

        }

        public ActionResult Download()
        {
            string[] filePaths = Directory.GetFiles(Server.MapPath("/Files"));

            for (int i = 0; i < filePaths.Length; i++)
            {
                filePaths[i] = Path.GetFileName(filePaths[i]);
            }
            ViewBag.Files = filePaths;

            return View();
        }

        /// <summary>
        /// Serves a file from the caller's /Students/{id}/Files/{val}/ folder, with a MIME type
        /// chosen from its extension. The IsUnderFolder check keeps fileName and val inside that
        /// user's Files folder.
        /// </summary>
        public FileResult DownloadFile(string fileName)
        {

           var category = Request["val"];
            var path2 = Server.MapPath("/Students/");
            path2 += Session["id"].ToString();
            path2 = path2 + "\\Files\\"+ category+"\\";
            path2 += fileName;

            string filesRoot = Server.MapPath("/Students/") + Session["id"].ToString() + "\\Files\\";
            if (!IsUnderFolder(filesRoot, path2))
            {
                throw new HttpException(400, "Bad Request");
            }

            //Return the File for Download
            return File(path2, System.Web.MimeMapping.GetMimeMapping(path2), fileName);
        }

        /// <summary>
        /// Resolves both paths with GetFullPath, which collapses . and .. segments, then does a
        /// case-insensitive prefix test. The root gets exactly one trailing separator so a sibling
        /// folder does not pass: for root C:\s\7\Files\, C:\s\7\Files\a\x.pdf matches but
        /// C:\s\7\Files2\x.pdf does not.
        /// </summary>
        private static bool IsUnderFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases this controller's SSNEntities context when MVC disposes the controller.
            if (disposing)
                DB.Dispose();
            base.Dispose(disposing);
        }

    }
}
