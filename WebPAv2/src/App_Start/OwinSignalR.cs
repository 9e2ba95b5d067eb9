using Microsoft.AspNet.SignalR;
using Owin;

namespace WebPAv2
{
    /// <summary>
    /// app.MapSignalR() for Startup: calls SignalR.Core's own Owin.OwinExtensions.MapSignalR(IAppBuilder)
    /// through reflection. That method takes the strong-named Owin's IAppBuilder, which the compiler does not
    /// match with the unsigned stubs/Owin (CS0012); at run time Mono binds SignalR's reference to stubs/Owin,
    /// so the method takes this builder as it is.
    /// </summary>
    static class OwinSignalR
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            return (IAppBuilder)typeof(Hub).Assembly.GetType("Owin.OwinExtensions")
                .GetMethod("MapSignalR", new[] { typeof(IAppBuilder) })
                .Invoke(null, new object[] { app });
        }
    }
}
