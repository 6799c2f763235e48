// Stand-in for CommStudio.Connections, the commercial serial port library the form was written against:
// only the members EvmTestForm calls. On this machine port COMn is the device file or link named COMn in
// the working folder (the EVM stand-in makes it); it is opened as a file, because Mono's SerialPort cannot
// open a pseudo-terminal. Baud rate, parity and the like are kept but mean nothing to a pseudo-terminal.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CommStudio.Connections
{
    public enum Parity { None, Odd, Even, Mark, Space }

    public enum CommStopBits { One, OnePointFive, Two }

    public class SerialOptions
    {
        public readonly string PortName;
        public readonly int BaudRate;
        public readonly Parity Parity;
        public readonly int DataBits;
        public readonly CommStopBits StopBits;
        public readonly bool[] Switches;

        public SerialOptions(string portName, int baudRate, Parity parity, int dataBits, CommStopBits stopBits, params bool[] switches)
        {
            PortName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
            Switches = switches;
        }
    }

    public abstract class Connection : Component
    {
        public delegate void DataAvailableEventHandler(object sender, EventArgs e);
    }

    public class SerialConnection : Connection
    {
        private const short POLLIN = 1;
        private const int POLL_TIMEOUT_MS = 50;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int poll(ref PollFd fds, UIntPtr nfds, int timeout);

        private FileStream m_Stream;
        private Thread m_Reader;
        private volatile bool m_Reading;
        private readonly Queue<byte> m_Received = new Queue<byte>();

        public SerialConnection(IContainer container)
        {
            container.Add(this);
        }

        public bool Break { get; set; }
        public int DataAvailableThreshold { get; set; }
        public Encoding Encoding { get; set; }
        public SerialOptions Options { get; set; }
        public ISynchronizeInvoke SynchronizingObject { get; set; }
        public event DataAvailableEventHandler DataAvailable;

        public bool IsOpen
        {
            get { return m_Stream != null; }
        }

        public int Available
        {
            get { lock (m_Received) return m_Received.Count; }
        }

        public void Open()
        {
            // Throws FileNotFoundException (an IOException) when there is no such port.
            m_Stream = new FileStream(Options.PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            m_Reading = true;
            m_Reader = new Thread(ReadPort);
            m_Reader.IsBackground = true;
            m_Reader.Start();
        }

        public void Close()
        {
            m_Reading = false;
            m_Reader.Join();
            m_Stream.Close();
            m_Stream = null;
            lock (m_Received) m_Received.Clear();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (m_Received)
            {
                int read = Math.Min(count, m_Received.Count);
                for (int i = 0; i < read; i++)
                    buffer[offset + i] = m_Received.Dequeue();
                return read;
            }
        }

        private void ReadPort()
        {
            byte[] chunk = new byte[4096];
            PollFd pollFd = new PollFd();
            pollFd.Fd = m_Stream.SafeFileHandle.DangerousGetHandle().ToInt32();
            pollFd.Events = POLLIN;
            while (m_Reading)
            {
                // Waits a little at a time, so that Close never waits long for this thread.
                pollFd.Revents = 0;
                if (poll(ref pollFd, (UIntPtr)1, POLL_TIMEOUT_MS) <= 0)
                    continue;
                int count;
                try
                {
                    count = m_Stream.Read(chunk, 0, chunk.Length);
                }
                catch (IOException)
                {
                    count = 0; // the other end went away
                }
                if (count <= 0)
                    break;
                lock (m_Received)
                {
                    for (int i = 0; i < count; i++)
                        m_Received.Enqueue(chunk[i]);
                }
                if (Available >= DataAvailableThreshold)
                    OnDataAvailable();
            }
        }

        private void OnDataAvailable()
        {
            DataAvailableEventHandler handler = DataAvailable;
            if (handler == null)
                return;
            if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
                SynchronizingObject.BeginInvoke(handler, new object[] { this, EventArgs.Empty });
            else
                handler(this, EventArgs.Empty);
        }
    }
}
