// Stand-in for Microsoft.Owin.Host.SystemWeb's HttpContextBase.GetOwinContext() (not served here):
// the OWIN context of the request that OwinHttpModule started.
using System.Collections.Generic;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            return new OwinContext((IDictionary<string, object>)context.Items[OwinHttpModule.EnvironmentKey]);
        }
    }
}
