// Stand-in for Microsoft.Owin.Security.Cookies (not served here): cookie sign-in in the OWIN pipeline.
// AuthenticationManager.SignIn puts the identity into a cookie as a ticket protected by the host's data
// protection (MachineKey under System.Web); SignOut deletes it; a 401 answer becomes a redirect to the
// login page. A ticket that fails to unprotect or has expired signs nobody in.
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "Cookies";

        public PathString LoginPath { get; set; }
    }

    class CookieAuthenticationMiddleware : OwinMiddleware
    {
        static readonly TimeSpan ExpireTimeSpan = TimeSpan.FromDays(14);

        readonly CookieAuthenticationOptions _options;
        readonly IDataProtector _protector;
        readonly string _cookieName;

        public CookieAuthenticationMiddleware(OwinMiddleware next, CookieAuthenticationOptions options, IDataProtector protector)
            : base(next)
        {
            _options = options;
            _protector = protector;
            _cookieName = ".AspNet." + options.AuthenticationType;
        }

        public override Task Invoke(IOwinContext context)
        {
            var identity = ReadTicket(context.Request.Cookies[_cookieName]);
            if (identity != null)
                context.Request.User = new ClaimsPrincipal(identity);
            context.Response.OnSendingHeaders(state => ApplyResponse((IOwinContext)state), context);
            return Next.Invoke(context);
        }

        void ApplyResponse(IOwinContext context)
        {
            var grant = context.Authentication.AuthenticationResponseGrant;
            var revoke = context.Authentication.AuthenticationResponseRevoke;
            // Never marks the cookie Secure, whereas the real default, SameAsRequest, does so on
            // HTTPS requests.
            var options = new CookieOptions { HttpOnly = true, Path = "/" };
            if (grant != null && grant.Identity.AuthenticationType == _options.AuthenticationType)
            {
                // Fixed 14-day lifetime with no renewal; the real middleware defaults to sliding
                // expiration, reissuing the cookie once half of that time has passed.
                var expires = DateTime.UtcNow + ExpireTimeSpan;
                if (grant.Properties.IsPersistent)
                    options.Expires = expires;
                context.Response.Cookies.Append(_cookieName, WriteTicket(grant.Identity, expires), options);
            }
            else if (revoke != null && (revoke.AuthenticationTypes.Length == 0 || revoke.AuthenticationTypes.Contains(_options.AuthenticationType)))
            {
                context.Response.Cookies.Delete(_cookieName, options);
            }

            // Every 401 becomes a redirect, Ajax requests included; the real middleware answers
            // those with an X-Responded-JSON header instead, and it also redirects a sign-in made
            // on the login path to its ReturnUrl, which this stub does not.
            if (context.Response.StatusCode == 401 && _options.LoginPath.HasValue)
            {
                var returnUrl = context.Request.PathBase + context.Request.Path + context.Request.QueryString;
                context.Response.Redirect(context.Request.PathBase + _options.LoginPath + "?ReturnUrl=" + Uri.EscapeDataString(returnUrl));
            }
        }

        string WriteTicket(ClaimsIdentity identity, DateTime expiresUtc)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(expiresUtc.Ticks);
                w.Write(identity.AuthenticationType);
                w.Write(identity.NameClaimType);
                w.Write(identity.RoleClaimType);
                w.Write(identity.Claims.Count());
                foreach (var claim in identity.Claims)
                {
                    w.Write(claim.Type);
                    w.Write(claim.Value);
                    w.Write(claim.ValueType);
                    w.Write(claim.Issuer);
                }
            }
            return Convert.ToBase64String(_protector.Protect(stream.ToArray())).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        ClaimsIdentity ReadTicket(string cookie)
        {
            if (string.IsNullOrEmpty(cookie))
                return null;
            byte[] data;
            try
            {
                var text = cookie.Replace('-', '+').Replace('_', '/');
                data = _protector.Unprotect(Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=')));
            }
            catch (Exception)
            {
                return null;
            }
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                if (new DateTime(r.ReadInt64(), DateTimeKind.Utc) < DateTime.UtcNow)
                    return null;
                var identity = new ClaimsIdentity(r.ReadString(), r.ReadString(), r.ReadString());
                for (int n = r.ReadInt32(); n > 0; n--)
                    identity.AddClaim(new Claim(r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString()));
                return identity;
            }
        }
    }
}

namespace Owin
{
    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            var protector = app.GetDataProtectionProvider().Create(typeof(CookieAuthenticationMiddleware).FullName, options.AuthenticationType, "v1");
            return app.Use(typeof(CookieAuthenticationMiddleware), options, protector);
        }
    }
}
