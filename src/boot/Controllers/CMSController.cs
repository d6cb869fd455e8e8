/*
 * Resources action returns its default view with no model or request input.
 */
using fyp.Models;
using System.Web;
using System.Web.Mvc;

namespace boot.Controllers
{
    public class CMSController : Controller
    {
        //
        // GET: /CMS/

        public ActionResult Resources()
        {
           
                return View();
           
        }
    }
}
