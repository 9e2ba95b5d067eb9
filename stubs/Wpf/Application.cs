// Stands in for WPF's System.Windows.Application (net10.0 build of the core only, so the core runs
// without WPF): Application.Current.FindResource looks the key up in the program's own Russian
// dictionary (TelroLio/src/TelroLio/Languages/lang.ru-RU.xaml, embedded by the core's csproj) and,
// as WPF does, throws ResourceReferenceKeyNotFoundException for a missing key;
// Application.Current.Dispatcher.Invoke runs the call on the calling thread.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; } = new Application();

        public Dispatcher Dispatcher { get; } = new Dispatcher();

        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        private Application()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("lang.ru-RU.xaml"))
            {
                foreach (var e in XDocument.Load(stream).Root.Elements())
                {
                    // XAML сжимает пробелы в тексте, если не указано xml:space="preserve".
                    bool preserve = (string)e.AncestorsAndSelf().Attributes(XNamespace.Xml + "space").FirstOrDefault() == "preserve";
                    _strings[(string)e.Attribute(x + "Key")] = preserve ? e.Value : Regex.Replace(e.Value, @"\s+", " ").Trim();
                }
            }
        }

        public object FindResource(object resourceKey)
        {
            if (_strings.TryGetValue(resourceKey as string ?? "", out string value)) return value;
            throw new ResourceReferenceKeyNotFoundException("'" + resourceKey + "' resource not found.", resourceKey);
        }
    }

    public class ResourceReferenceKeyNotFoundException : InvalidOperationException
    {
        public object Key { get; }

        public ResourceReferenceKeyNotFoundException(string message, object resourceKey) : base(message)
        {
            Key = resourceKey;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        public void Invoke(Action callback)
        {
            callback();
        }
    }
}
