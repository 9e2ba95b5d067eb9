// Stands in for WPF's System.Windows.Visibility (net10.0 build of the core only): the values the
// core's models set on output settings; values are WPF's. Also for names the core's files import
// and use nothing of: System.Windows.Point and Size (using aliases in ThisApp.cs) and the namespace
// System.Windows.Controls (ThisApp.cs, DeviceBlockSgsm.cs, ThisAppSupportedDevices.cs) and System.Windows.Documents
// (ThisAppSupportedDevices.cs). System.Windows.Threading comes with the Dispatcher in Application.cs.
namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Collapsed = 2
    }

    public struct Point { }

    public struct Size { }
}

namespace System.Windows.Controls { }

namespace System.Windows.Documents { }
