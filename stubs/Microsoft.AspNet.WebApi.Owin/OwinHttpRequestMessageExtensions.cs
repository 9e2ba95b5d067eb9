// Stand-in for Microsoft.AspNet.WebApi.Owin's HttpRequestMessage.GetOwinContext() (the package is not
// served here): the OWIN context of the System.Web request that Web API's web host is answering.
using System.Web;
using Microsoft.Owin;

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            return ((HttpContextBase)request.Properties["MS_HttpContext"]).GetOwinContext();
        }
    }
}
