/*
 * Supplies the device types this application offers for standalone use, chosen once by the UI
 * culture. It also holds plain data classes for a progress report and for RS-232, modem and TCP
 * connection settings. A static constructor fills a private list the first time the class is used.
 * In the "ru-RU" branch, a few types are added only when a matching .ini file is present. GetAlone
 * then keeps only the entries that MirevelDeviceModelConst.GetAloneDevices also reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using TelroLio;
using System.Xml.Serialization;

namespace SolteRex
{
    /// <summary>
    /// Pairs a progress value with a message text; both fields are public and can still be changed
    /// after construction.
    /// </summary>
    public class WriteSbinStatus
    {
        public double Progress;
        public string Message;

        public WriteSbinStatus(double progress, string message)
        {
            Progress = progress;
            Message = message;
        }
    }

    public class ThisAppSupportedDevices
    {
        /// <summary>
        /// Filled only by the static constructor and read by GetAlone; its order sets the order of
        /// GetAlone's result.
        /// </summary>
        private static List<MirevelDeviceTyp> _listSupportedAlone;

        /// <summary>
        /// Runs once per application domain, so .ini files added or removed later are not seen
        /// until the next start.
        /// </summary>
        static ThisAppSupportedDevices()
        {
            _listSupportedAlone = new List<MirevelDeviceTyp>();
            
            // An exact match on the culture name, so a neutral "ru" or any other Russian region
            // takes the shorter else branch.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "ru-RU")
            {
                // The file is looked up as Program.DirName, a backslash, the type's GetDesc text
                // and ".ini"; if it is absent, the type is left out.
                if (File.Exists(Program.DirName + "\\" + MirevelDevices.GetDesc(MirevelDeviceTyp.AXD_1M5) + ".ini")) _listSupportedAlone.Add(MirevelDeviceTyp.AXD_1M5);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_3G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_2M);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_9S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_4S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_22G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5SIM);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_8G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_19G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_19S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_7S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_23G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_9G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_TH2);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_USM3x);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_USM4x);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_11S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_21G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_25G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_MAX);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_3S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_7G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_9SPRO);
                if (File.Exists(Program.DirName + "\\" + MirevelDevices.GetDesc(MirevelDeviceTyp.AXD_1M)  + ".ini")) _listSupportedAlone.Add(MirevelDeviceTyp.AXD_1M);
                if (File.Exists(Program.DirName + "\\" + MirevelDevices.GetDesc(MirevelDeviceTyp.AXD_3SS) + ".ini")) _listSupportedAlone.Add(MirevelDeviceTyp.AXD_3SS);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_1X1);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_2I3);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_2X);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_2X1);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_2X2);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_3X);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_4X);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_4X1);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5X1);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5M);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5X);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5X2);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5X3);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5X4);
                if (File.Exists(Program.DirName + "\\" + MirevelDevices.GetDesc(MirevelDeviceTyp.AXD_5XC) + ".ini")) _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5XC);
            }
            else
            {
                // Every other culture gets this fixed set of ten types, with no file checks.
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_2M);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_5S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_9S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_22G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_19G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_19S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_23G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_7S);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_25G);
                _listSupportedAlone.Add(MirevelDeviceTyp.AXD_MAX);
            }
        }

        /// <summary>
        /// Returns a new list on each call, so callers may change it without affecting the stored
        /// list. For example, if the stored list is [AXD_2M, AXD_5S] and GetAloneDevices returns
        /// [AXD_5S, AXD_9S], the result is [AXD_5S]. An empty result is possible when nothing
        /// matches.
        /// </summary>
        public static List<MirevelDeviceTyp> GetAlone()
        {
            List<MirevelDeviceTyp> listEQ = new List<MirevelDeviceTyp>();
            List<MirevelDeviceTyp> lstAloneDevices = MirevelDeviceModelConst.GetAloneDevices();

            foreach (MirevelDeviceTyp deviceTyp in _listSupportedAlone)
            {
                if (lstAloneDevices.Contains(deviceTyp))
                {
                    listEQ.Add(deviceTyp);
                }
            }

            return listEQ;
        }
    }

    /// <summary>
    /// Port and baud rate are kept as text; nothing here parses or checks them.
    /// </summary>
    public class Rs232Connect
    {
        public string Port;
        public string Baudrate;
    }

    public class ModemConnect
    {
        public string Port;
        public string Baudrate;
        /// <summary>
        /// Sent as given; this class does not check its format.
        /// </summary>
        public string InitString;
    }

    public class TcpConnect
    {
        public string Address;
        public string Port;
    }

}
