// Stand-in for Microsoft.Owin.Security.dll's data protection (not served here): the provider the host
// puts in the builder's "security.DataProtectionProvider" property, as Katana reads it, and the DPAPI
// provider that SignalR falls back on when a host has none.
using System;
using System.Security.Cryptography;
using System.Text;
using Owin;

namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);

        byte[] Unprotect(byte[] protectedData);
    }

    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }

    public static class AppBuilderExtensions
    {
        /// <summary>
        /// The host's provider: a function of the purposes giving (protect, unprotect); null when the host has none.
        /// </summary>
        public static IDataProtectionProvider GetDataProtectionProvider(this IAppBuilder app)
        {
            object value;
            var create = app.Properties.TryGetValue("security.DataProtectionProvider", out value)
                ? value as Func<string[], Tuple<Func<byte[], byte[]>, Func<byte[], byte[]>>>
                : null;
            return create == null ? null : new CallProvider(create);
        }

        class CallProvider : IDataProtectionProvider
        {
            readonly Func<string[], Tuple<Func<byte[], byte[]>, Func<byte[], byte[]>>> _create;

            public CallProvider(Func<string[], Tuple<Func<byte[], byte[]>, Func<byte[], byte[]>>> create)
            {
                _create = create;
            }

            public IDataProtector Create(params string[] purposes)
            {
                return new CallProtector(_create(purposes));
            }
        }

        class CallProtector : IDataProtector
        {
            readonly Tuple<Func<byte[], byte[]>, Func<byte[], byte[]>> _calls;

            public CallProtector(Tuple<Func<byte[], byte[]>, Func<byte[], byte[]>> calls)
            {
                _calls = calls;
            }

            public byte[] Protect(byte[] userData) => _calls.Item1(userData);

            public byte[] Unprotect(byte[] protectedData) => _calls.Item2(protectedData);
        }
    }

    /// <summary>
    /// Protection by the operating system's user key (ProtectedData), entropy from the application name and purposes
    /// </summary>
    public class DpapiDataProtectionProvider : IDataProtectionProvider
    {
        readonly string _appName;

        public DpapiDataProtectionProvider(string appName)
        {
            _appName = appName;
        }

        public IDataProtector Create(params string[] purposes)
        {
            return new DpapiDataProtector(Encoding.UTF8.GetBytes(_appName + "." + string.Join(".", purposes)));
        }

        class DpapiDataProtector : IDataProtector
        {
            readonly byte[] _entropy;

            public DpapiDataProtector(byte[] entropy)
            {
                _entropy = entropy;
            }

            public byte[] Protect(byte[] userData) => ProtectedData.Protect(userData, _entropy, DataProtectionScope.CurrentUser);

            public byte[] Unprotect(byte[] protectedData) => ProtectedData.Unprotect(protectedData, _entropy, DataProtectionScope.CurrentUser);
        }
    }
}
