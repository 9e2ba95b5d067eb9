// Stand-in for an alarm panel (device): its bootloader on the RS-232 port, which takes a program (sbin) by
// XMODEM-CRC as MirevelDeviceConnect.XmodemWrite sends it. The port is a pseudo-terminal (Linux): the
// configurator opens its slave end (/dev/pts/N) as a COM port through System.IO.Ports; the stand-in works
// the master end. Asks for the transfer with 'C' each second; block 1 is the header (recipient address, size
// LE32); a recipient that is not there, or fewer bytes than the header says, cancels (CAN CAN); the program
// received is written to the --sbin file.
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PanelStandIn;

class Bootloader
{
    const byte SOH = 0x01, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18;
    const int O_RDWR = 2, O_NOCTTY = 0x100, TCIFLUSH = 0, TCSANOW = 0;

    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int tcflush(int fd, int queue);

    readonly Func<byte, bool> _isAddress; // is a device at this RS-485 address (0 - the panel)
    readonly string _sbinFile;
    readonly FileStream _master;
    readonly int _slave; // held open, so the line stays up between the configurator's sessions
    readonly BlockingCollection<byte> _in = new BlockingCollection<byte>();

    public string PortName { get; }

    public Bootloader(Func<byte, bool> isAddress, string sbinFile)
    {
        _isAddress = isAddress;
        _sbinFile = sbinFile;
        int master = posix_openpt(O_RDWR | O_NOCTTY);
        if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            throw new IOException("pseudo-terminal: error " + Marshal.GetLastWin32Error());
        PortName = Marshal.PtrToStringAnsi(ptsname(master));
        _slave = open(PortName, O_RDWR | O_NOCTTY);
        var termios = new byte[256]; // struct termios, opaque here
        tcgetattr(_slave, termios);
        cfmakeraw(termios);
        tcsetattr(_slave, TCSANOW, termios);
        _master = new FileStream(new SafeFileHandle(master, true), FileAccess.ReadWrite, 1);
    }

    public void Run()
    {
        new Thread(() =>
        {
            var b = new byte[256];
            for (int n; (n = _master.Read(b, 0, b.Length)) > 0;)
                for (int i = 0; i < n; i++) _in.Add(b[i]);
        }) { IsBackground = true }.Start();

        while (true)
            Receive();
    }

    // One transfer, from the first 'C' to the answer to EOT (or a cancel).
    void Receive()
    {
        byte expected = 1;
        int size = -1;
        var image = new MemoryStream();
        while (true)
        {
            if (!_in.TryTake(out byte b, 1000))
            {
                if (size < 0)
                {
                    tcflush(_slave, TCIFLUSH); // 'C's nobody read
                    Send('C');
                }
                else Send(NAK);
                continue;
            }
            if (b == EOT && size >= 0)
            {
                if (image.Length < size) { Send(CAN, CAN); return; }
                File.WriteAllBytes(_sbinFile, image.ToArray().AsSpan(0, size).ToArray());
                Send(ACK);
                return;
            }
            if (b != SOH) continue;

            var block = new byte[2 + 128 + 2];
            int got = 0;
            while (got < block.Length && _in.TryTake(out block[got], 1000)) got++;
            ushort crc = (ushort)(block[130] << 8 | block[131]);
            if (got < block.Length || (byte)(block[0] ^ block[1]) != 0xFF || crc != Connection.Crc16(block.AsSpan(2, 128), 0))
            {
                Send(NAK);
                continue;
            }
            if (block[0] == (byte)(expected - 1)) { Send(ACK); continue; } // our ACK was lost: the same block again
            if (block[0] != expected) { Send(CAN, CAN); return; }
            if (size < 0)
            {
                if (!_isAddress(block[2])) { Send(CAN, CAN); return; }
                size = BitConverter.ToInt32(block, 3);
            }
            else image.Write(block, 2, 128);
            expected++;
            Send(ACK);
        }
    }

    void Send(params byte[] bytes)
    {
        _master.Write(bytes);
        _master.Flush();
    }

    void Send(char c) => Send((byte)c);
}
