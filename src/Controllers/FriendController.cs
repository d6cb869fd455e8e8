/*
 * Takes a posted request to add a friend link from the signed-in user to another student, and
 * answers with a JSON true or false.
 */
using System.Web.Mvc;
using fyp.Models;


namespace fyp.Controllers
{
    public class FriendController : Controller
    {
        SSNEntities db = new SSNEntities();

        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult Add_Friend(int User)
        {
            try
            {
                Friend fd = new Friend();
                // The session id must be set; a missing id or a failed save lands in the catch and
                // returns false.
                fd.friend_one = long.Parse(Session["id"].ToString());
                fd.friend_two = User;
                fd.status = 1;
                db.Friends.Add(fd);
                db.SaveChanges();
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            catch (System.Exception)
            {
                
                return Json(false, JsonRequestBehavior.AllowGet);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                db.Dispose();
            base.Dispose(disposing);
        }
    }
}
