/*
 * At application start, configures Web API, then adds the MVC routes to the shared route table.
 */
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace WebPAv2
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
