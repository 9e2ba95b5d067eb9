/*
 * Bundles a connection, a serial number and an online state into one record whose constructor
 * copies its three arguments into settable properties.
 */
namespace SolteRex
{
    public class MirevelDeviceNotInList
    {
        public MirevelDeviceConnect Connect { get; set; }
        public uint Serial { get; set; }
        public MirevelOnline Online { get; set; }
        public MirevelDeviceNotInList(MirevelDeviceConnect connect, uint serial, MirevelOnline online)
        {
            Connect = connect;
            Serial = serial;
            Online = online;
        }
    }
}
