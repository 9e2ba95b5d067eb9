/*
 * Holds a named USB device's public, mutable status fields; each starts disconnected and unseen,
 * with counter 0, limit 5 and no error.
 */
namespace SolteRex
{
	public class UsbDeviceInfo
	{
		public string Name;
		
		public bool IsConnected = false;
		public int DecimationCounter = 0;
		public int DecimationCounterMax = 5;
		public bool HaveSeenBefore = false;
		public string RepeatingError = "";

		public UsbDeviceInfo (string name)
		{
			this.Name = name;
		}
		public override string ToString ()
		{
			return Name;
		}
	}
}
