/*
 * Handles a signed-in user's profile files: an image upload, uploads into named resource folders,
 * folder creation and downloads, all under a per-user directory Students\{Session["id"]}.
 * Session["user"] picks the branch and Session["id"] the directory, so a missing value makes
 * ToString throw. Paths built from request-supplied folder or file names pass through EnsureUnder
 * before use. One SSNEntities context per controller records folders and files, and it is disposed
 * with the controller.
 */
using fyp.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace boot.Controllers
{
    public class ProfileController : Controller
    {
        //
        // GET: /Profile/

        SSNEntities db = new SSNEntities();


        public ActionResult Home()
        {
            return View();
        }

        /// <summary>
        /// Returns a small JSON object as text; {"name":"none"} means the upload was refused as
        /// empty or not a .jpg, .png or .jpeg image.
        /// </summary>
        public ContentResult UploadFiles()
        {
            List<Files> r = new List<Files>();
            string none = "none";
            // Only the first posted file is considered; any others in the request are ignored.
            var file = Request.Files[0];
            if (file.ContentLength == 0)
            {
                return Content("{\"name\":\"" + none + "\"}", "application/json");
            }
            if (r == null)
            {
                return Content("{\"name\":\"" + none + "\"}", "application/json");
            }
            string extension = Path.GetExtension(file.FileName);
            // Stored with its original casing, e.g. ".PNG", while the check below compares it
            // lowercased.
            Session["ext"] = extension;
            if ((extension.ToLower() != ".jpg") && (extension.ToLower() != ".png") && (extension.ToLower() != ".jpeg"))
            {
                return Content("{\"name\":\"" + none + "\"}", "application/json");

            }

            string path;
            try
            {
                // A missing Session["user"] makes ToString throw, which the catch turns into a 500
                // response.
                var userType = Session["user"].ToString();

                path = "";
                // Teachers' images go to a fixed absolute folder rather than one mapped from the
                // site root, named {id}{ext}, e.g. id 7 and ".png" gives
                // ...\Students\7\Image\7.png.
                if (userType == "Teacher")
                {
                    
                    path = "C:\\Users\\Elbebex\\Desktop\\New folder\\boot\\boot\\App_Data\\Students\\" + Session["id"].ToString();
                    path+= "\\Image";

                    string p = Session["id"].ToString();
                    p += extension;
                    p="\\"+p;
                        
                    path = path + p;
                    file.SaveAs(path);

                    var user = "zentanor";

                    // Session["changed"] is set only on this branch.
                    Session["changed"] = "1";

                    return Content("{\"name\":\"" + user + "\",\"type\":\"" + user + "\",\"size\":\"" + string.Format("{0} bytes", user) + "\"}", "application/json");
 
                
                }
             // Other users' images go under the site's Students folder; the Image directory must
             // already exist, or SaveAs throws and the catch returns 500.
             path = Server.MapPath("/Students/") + Session["id"] + "\\Image\\" ;
             path = path+Session["id"] +extension;
             file.SaveAs(path);
             
             
            
         var user1 = "sss";
                    // The success reply echoes the id as name and the lowercased extension as
                    // type, e.g. {"name":"7","type":".png","size":"sss bytes"}.
                    return Content("{\"name\":\"" + (Session["id"]) + "\",\"type\":\"" + extension.ToLower() + "\",\"size\":\"" + string.Format("{0} bytes", user1) + "\"}", "application/json");
               
                
            }



            catch (Exception)
            {
                // Failures answer with status 500 but keep a JSON body in the same name/type/size
                // shape.
                Response.StatusCode = 500;
                var user = "zentanor";

                return Content("{\"name\":\"" + user + "\",\"type\":\"" + user + "\",\"size\":\"" + string.Format("{0} bytes", user) + "\"}", "application/json");
            }
           }



        /// <summary>
        /// Saves an uploaded file into the caller's resource folder named by the data field and
        /// records it as a File row tied to that resource's CId.
        /// </summary>
        public ContentResult UploadData()
        {
 
            string data = Request["data"];
            List<Files> r = new List<Files>();
            string none = "none";
            var file = Request.Files[0];
            if (file.ContentLength == 0)
            {
                return Content("{\"name\":\"" + none + "\"}", "application/json");
            }
            if (r == null)
            {
                return Content("{\"name\":\"" + none + "\"}", "application/json");
            }
            string extension = Path.GetExtension(file.FileName);
            try
            {

               string  type = Session["user"].ToString();
               string path = "";
               // Only users whose session type is "student" or "Student" take this saving path.
               if (type == "student" || type=="Student")
               {
                     path = Server.MapPath("/Students/") + Session["id"].ToString(); 
                      string filesDir = path + "\\Files\\";
                      path= path+ "\\Files\\" + data;
                      // EnsureUnder resolves any ".." in data or the file name and throws
                      // HttpException 400 if the result leaves the user's Files folder; the catch
                      // below turns that into a 500 reply.
                      file.SaveAs(EnsureUnder(filesDir, path + "\\" + file.FileName));
                      fyp.Models.File f = new fyp.Models.File();
                      // Only the client file name is stored, not the folder path it was saved to.
                      f.FilePath = file.FileName;
                      // Resources are filtered by name in the query and by owner in memory after
                      // ToList; First throws if this user has no resource with that name, ending
                      // in the 500 reply.
                      long id=  db.Resources.Where(p => p.Name == data).ToList().First(p => p.UserId == Convert.ToInt64(Session["id"])).CId;
                      f.CId = id;
                      db.Files.Add(f);
                      db.SaveChanges();
                      return Content("{\"name\":\"" + id + "\",\"type\":\"" + id + "\",\"size\":\"" + string.Format("{0} bytes", id) + "\"}", "application/json");                  
                }


               foreach (string filename in Request.Files)
               {
                   var file2 = Request.Files[filename];
		
                   if (file2.ContentLength != 0)
                   {
                   extension = Path.GetExtension(file2.FileName);

                   extension = Session["id"].ToString() + extension;
				extension="\\" + extension;
                   r.Add(new Files() { Name = file2.FileName, Length = file2.ContentLength, Type = file2.ContentType });
			}
}
		return Content("sdsd");
}


            catch (Exception)
            {
                Response.StatusCode = 500;
                var user = "zentanor";
                return Content("{\"name\":\"" + user + "\",\"type\":\"" + user + "\",\"size\":\"" + string.Format("{0} bytes", user) + "\"}", "application/json");
            }

        }

        /// <summary>
        /// Creates a resource folder named by the name parameter: a Resource row owned by
        /// Session["id"] plus the matching directory under Students\{id}\Files.
        /// </summary>
        public JsonResult AddType()
        {
            string name = Request["name"];
            // Called only for its check: it throws HttpException 400 before any row is saved if
            // name escapes the Files folder, e.g. "..\..\8\Files\x".
            EnsureUnder(Server.MapPath("/Students/") + Session["id"].ToString() + "\\Files\\",
                Server.MapPath("/Students/") + Session["id"].ToString() + "\\Files\\" + name);
             Resource r = new Resource();
             r.Name = name;
                r.UserId = Convert.ToInt32(Session["id"]);
		db.Resources.Add(r);
		db.SaveChanges();

            if (Session["user"].ToString() == "Students")
            {
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(Server.MapPath("/Students/") + Session["id"].ToString() + "\\Files\\" + name);

            }
            else
            {
                Directory.CreateDirectory(Server.MapPath("/Students/") + Session["id"].ToString() + "\\Files\\" + name);
            }
                // Echoes the name back; AllowGet lets this action answer GET requests with JSON.
                return Json(name, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Streams Students\{id}\Files\{type}\{Filename}, with the content type looked up from its
        /// extension and Filename as the download name.
        /// </summary>
        public FileResult Download()
        {
            string path2 = Path.Combine(Server.MapPath("/Students/" ));
            path2 += Session["id"].ToString() ;
            string filesDir = path2 + "\\Files\\";
            path2 = path2 + "\\Files\\"+Request["type"]+"\\" ;
            path2 += Request["Filename"];
            // Both type and Filename come from the request, so the joined path is checked against
            // the Files folder; e.g. type "docs" with Filename "a.pdf" passes, while type
            // "..\..\9\Files\docs" is rejected with 400.
            path2 = EnsureUnder(filesDir, path2);
            return File(path2, MimeMapping.GetMimeMapping(path2), Request["Filename"]);
        }

        /// <summary>
        /// Returns the full form of path if it lies inside baseDir, otherwise throws HttpException
        /// 400; both are normalised with GetFullPath, so ".." segments are resolved before
        /// comparing.
        /// </summary>
        private static string EnsureUnder(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir);
            // The trailing separator keeps a sibling such as ...\Files2\x from matching the prefix
            // ...\Files.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // The comparison ignores case, as Windows file names do.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new HttpException(400, "Invalid path");
            return full;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the context only on an explicit Dispose, not from a finalizer.
            if (disposing)
                db.Dispose();
            base.Dispose(disposing);
        }
       
    }
}
