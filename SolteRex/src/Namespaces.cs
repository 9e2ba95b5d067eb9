// Пространства имён, которые подключают файлы программы (using), но ничего из них не берут.
// Пространство имён существует в сборке, только если в нём есть тип, поэтому в каждом - метка.

namespace SLibX { internal static class NamespaceMark { } }
namespace SLib.Network.Dom { internal static class NamespaceMark { } }
namespace SLib.Miraj.Mirevel { internal static class NamespaceMark { } }
namespace org.s_lib.wpf { internal static class NamespaceMark { } }
namespace SolteRex.MirevelDevice { internal static class NamespaceMark { } }
namespace SolteRex.MirevelDevice.Params { internal static class NamespaceMark { } }
namespace SolteRex.Hid.Mirevel { internal static class NamespaceMark { } }
namespace Controls { internal static class NamespaceMark { } }
namespace TelroLio { internal static class NamespaceMark { } }
