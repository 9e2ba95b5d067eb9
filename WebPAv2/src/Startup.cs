using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Owin;

[assembly: OwinStartup(typeof(WebPAv2.Startup))]

namespace WebPAv2
{
    /// <summary>
    /// OWIN: вход по cookie (без входа - на /Account/Login) и SignalR (/signalr)
    /// </summary>
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.UseCookieAuthentication(new CookieAuthenticationOptions
            {
                AuthenticationType = "ApplicationCookie",
                LoginPath = new PathString("/Account/Login")
            });
            app.MapSignalR();
        }
    }
}
