/*
 * OWIN startup, found through the assembly attribute, that registers the SignalR hub routes.
 */
using Microsoft.Owin;
using Owin;

[assembly: OwinStartupAttribute(typeof(fyp.Startup))]
namespace fyp
{
    public partial class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
        }
    }
}
