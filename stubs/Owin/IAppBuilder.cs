// Stand-in for the Owin package (Owin.dll 1.0.0.0: the OWIN startup interface), which is not served here.
// Microsoft.Owin and Microsoft.AspNet.SignalR.Core refer to it as strong-named (token f0ebd12fd5e55cc5);
// this copy is unsigned. Mono binds their references to it at run time; the C# compiler does not, so a
// call whose signature names IAppBuilder from their side (app.MapSignalR()) is made through
// WebPAv2's OwinSignalR adapter.
using System;
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);

        object Build(Type returnType);

        IAppBuilder New();
    }
}
