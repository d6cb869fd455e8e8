/*
 * At application start, registers the global MVC filters and then the URL routes, before the first
 * request is handled.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace fyp
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
