using System;

namespace SolteRex
{
    /// <summary>
    /// Соединение с прибором по одному из каналов (DeviceConnectTyp).
    /// </summary>
    public class MirevelDeviceConnect
    {
        /// <summary>
        /// A channel text that names a channel (the text of a DeviceConnectTyp) comes back as it is;
        /// any other text, e.g. from an older settings file, gives the USB channel.
        /// </summary>
        public static string CheckChannelNamesValid(string name)
        {
            foreach (DeviceConnectTyp typ in Enum.GetValues(typeof(DeviceConnectTyp)))
            {
                if (typ != DeviceConnectTyp.None && typ.ToText() == name)
                    return name;
            }
            return DeviceConnectTyp.USB.ToText();
        }
    }
}
