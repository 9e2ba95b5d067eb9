// Stand-in for Microsoft.Owin.Host.SystemWeb (not served here): runs the application's OWIN pipeline, built
// by Microsoft.Owin's own AppBuilder from the [assembly: OwinStartup] class, inside System.Web (Mono's
// ASP.NET), so the cookie sign-in and SignalR's hub work there. Web.config registers the module.
// A request the pipeline does not answer goes on to MVC / Web API; the pipeline's "sending headers"
// callbacks run before System.Web's answer leaves (its status is shown to them first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Security;
using Microsoft.Owin.Builder;

namespace Microsoft.Owin.Host.SystemWeb
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public sealed class OwinHttpModule : IHttpModule
    {
        internal const string EnvironmentKey = "owin.Environment";
        const string PassedKey = "host.PassedToSystemWeb";
        const string CallbacksKey = "host.SendingHeadersCallbacks";
        const string SentKey = "host.HeadersSent";

        static readonly Lazy<AppFunc> App = new Lazy<AppFunc>(BuildApp);

        public void Init(HttpApplication application)
        {
            var run = new EventHandlerTaskAsyncHelper(RunPipeline);
            // Runs the whole pipeline at PostAuthenticateRequest, whereas Katana by default runs
            // middleware at PreHandlerExecute unless stage markers say otherwise.
            application.AddOnPostAuthenticateRequestAsync(run.BeginEventHandler, run.EndEventHandler);
            application.EndRequest += (sender, e) => SendHeaders(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        static AppFunc BuildApp()
        {
            // Takes the first OwinStartup attribute found and ignores friendly names and the
            // owin:AppStartup setting, which Katana's loader honours.
            var startup = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .SelectMany(a => a.GetCustomAttributes<OwinStartupAttribute>())
                .First();
            var builder = new AppBuilder();
            builder.Properties["host.AppName"] = HostingEnvironment.ApplicationID;
            builder.Properties["builder.DefaultApp"] = (AppFunc)(env =>
            {
                env[PassedKey] = true;
                return Task.FromResult(0);
            });
            builder.Properties["security.DataProtectionProvider"] =
                (Func<string[], Tuple<Func<byte[], byte[]>, Func<byte[], byte[]>>>)(purposes =>
                    Tuple.Create<Func<byte[], byte[]>, Func<byte[], byte[]>>(
                        data => MachineKey.Protect(data, purposes),
                        data => MachineKey.Unprotect(data, purposes)));
            var method = string.IsNullOrEmpty(startup.MethodName) ? "Configuration" : startup.MethodName;
            startup.StartupType.GetMethod(method).Invoke(Activator.CreateInstance(startup.StartupType), new object[] { builder });
            return (AppFunc)builder.Build(typeof(AppFunc));
        }

        static async Task RunPipeline(object sender, EventArgs e)
        {
            var context = ((HttpApplication)sender).Context;
            var env = NewEnvironment(context);
            context.Items[EnvironmentKey] = env;
            await App.Value(env);
            var user = (IPrincipal)env["server.User"];
            if (user != context.User)
                context.User = user;
            if (!env.ContainsKey(PassedKey))
            {
                SendHeaders(context);
                context.ApplicationInstance.CompleteRequest();
            }
        }

        static IDictionary<string, object> NewEnvironment(HttpContext context)
        {
            var request = context.Request;
            var pathBase = request.ApplicationPath.TrimEnd('/');
            var headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            // The request headers are a copy, so middleware changes to them never reach
            // System.Web; Katana's dictionary wraps System.Web's headers.
            foreach (string name in request.Headers)
                headers[name] = request.Headers.GetValues(name);
            var callbacks = new List<Tuple<Action<object>, object>>();
            // owin.CallCancelled is a token that never fires, whereas Katana cancels it when the
            // client disconnects; response headers are only collected here and copied onto
            // System.Web's response in SendHeaders, whereas Katana's write straight through.
            var env = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["owin.Version"] = "1.0",
                ["owin.RequestMethod"] = request.HttpMethod,
                ["owin.RequestScheme"] = request.Url.Scheme,
                ["owin.RequestProtocol"] = request.ServerVariables["SERVER_PROTOCOL"],
                ["owin.RequestPathBase"] = pathBase,
                ["owin.RequestPath"] = request.Path.Substring(pathBase.Length),
                ["owin.RequestQueryString"] = request.Url.Query.TrimStart('?'),
                ["owin.RequestHeaders"] = headers,
                ["owin.RequestBody"] = request.InputStream,
                ["owin.CallCancelled"] = CancellationToken.None,
                ["owin.ResponseStatusCode"] = 200,
                ["owin.ResponseHeaders"] = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase),
                ["server.User"] = context.User,
                ["server.RemoteIpAddress"] = request.UserHostAddress,
                ["server.OnSendingHeaders"] = (Action<Action<object>, object>)((callback, state) => callbacks.Add(Tuple.Create(callback, state))),
                ["System.Web.HttpContextBase"] = new HttpContextWrapper(context),
                [CallbacksKey] = callbacks,
            };
            env["owin.ResponseBody"] = new ResponseStream(context);
            return env;
        }

        /// <summary>
        /// Once per request, before the first byte of the answer: runs the callbacks (last registered first,
        /// as Katana does) and copies the OWIN status and headers onto System.Web's response.
        /// </summary>
        static void SendHeaders(HttpContext context)
        {
            var env = context.Items[EnvironmentKey] as IDictionary<string, object>;
            if (env == null || env.ContainsKey(SentKey))
                return;
            env[SentKey] = true;
            var response = context.Response;
            if (env.ContainsKey(PassedKey))
                env["owin.ResponseStatusCode"] = response.StatusCode;
            var callbacks = (List<Tuple<Action<object>, object>>)env[CallbacksKey];
            for (int i = callbacks.Count - 1; i >= 0; i--)
                callbacks[i].Item1(callbacks[i].Item2);
            response.StatusCode = (int)env["owin.ResponseStatusCode"];
            foreach (var header in (IDictionary<string, string[]>)env["owin.ResponseHeaders"])
                foreach (var value in header.Value)
                    response.AppendHeader(header.Key, value);
        }

        /// <summary>
        /// The OWIN response body: System.Web's output, sending the headers before the first write.
        /// </summary>
        sealed class ResponseStream : Stream
        {
            readonly HttpContext _context;

            public ResponseStream(HttpContext context)
            {
                _context = context;
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                SendHeaders(_context);
                _context.Response.OutputStream.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                SendHeaders(_context);
                _context.Response.Flush();
            }

            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
