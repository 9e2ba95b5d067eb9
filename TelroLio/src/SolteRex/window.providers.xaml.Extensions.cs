using System.Windows.Input;

namespace SolteRex
{
    /// <summary>
    /// custom commands of Providers Control 
    /// </summary>
    public static class ProvidersControlCustomCommands
    {
        /// <summary>
        /// DoItemDel
        /// </summary>
        public static RoutedCommand DoItemDel = new RoutedCommand();
    }
}
