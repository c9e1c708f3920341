using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Infinity
{
    /// <summary>
    /// Raises PowerChanged on the thread that called Start when the device is switched off or
    /// on. A background thread reads the system's power notifications from a message queue.
    /// </summary>
    public class APowerManager
    {
        [DllImport("coredll.dll")]
        private static extern IntPtr CreateMsgQueue(string lpszName, IntPtr lpOptions);

        [DllImport("coredll.dll")]
        private static extern int CloseMsgQueue(IntPtr hMsgQ);

        [DllImport("coredll.dll")]
        private static extern IntPtr RequestPowerNotifications(IntPtr hMsgQ, uint Flags);

        [DllImport("coredll.dll")]
        private static extern int StopPowerNotifications(IntPtr h);

        [DllImport("coredll.dll")]
        private static extern int ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, uint cbBufferSize, out uint lpNumberOfBytesRead, uint dwTimeout, out uint pdwFlags);

        private const uint PBT_TRANSITION = 0x00000001;
        private const uint POWER_NOTIFY_ALL = 0xFFFFFFFF;
        private const uint POWER_STATE_ON = 0x00010000;
        private const uint POWER_STATE_OFF = 0x00020000;
        private const uint POWER_STATE_SUSPEND = 0x00200000;

        public event PowerChangedHandler PowerChanged;

        private IntPtr Queue = IntPtr.Zero;
        private IntPtr Notifications = IntPtr.Zero;
        private Thread Reader;
        private bool Running;
        private SynchronizationContext Context;

        public void Start()
        {
            if (Running) return;
            Context = SynchronizationContext.Current ?? new SynchronizationContext();
            Queue = CreateMsgQueue(null, IntPtr.Zero);
            Notifications = RequestPowerNotifications(Queue, POWER_NOTIFY_ALL);
            Running = true;
            Reader = new Thread(new ThreadStart(ReadPowerMessages));
            Reader.IsBackground = true;
            Reader.Start();
        }

        public void Stop()
        {
            if (!Running) return;
            Running = false;
            Reader.Join();
            StopPowerNotifications(Notifications);
            CloseMsgQueue(Queue);
        }

        /// <summary>
        /// POWER_BROADCAST: Message, Flags and Length as 32-bit values, then the state's name.
        /// </summary>
        private void ReadPowerMessages()
        {
            byte[] Buffer = new byte[80];
            while (Running)
            {
                uint Read, Flags;
                if (ReadMsgQueue(Queue, Buffer, (uint)Buffer.Length, out Read, 250, out Flags) == 0 || Read < 12)
                    continue;
                if (BitConverter.ToUInt32(Buffer, 0) != PBT_TRANSITION)
                    continue;
                uint State = BitConverter.ToUInt32(Buffer, 4);
                bool TurnedOff = (State & (POWER_STATE_OFF | POWER_STATE_SUSPEND)) != 0;
                if ((State & (POWER_STATE_ON | POWER_STATE_OFF | POWER_STATE_SUSPEND)) != 0)
                    Context.Post(delegate { if (PowerChanged != null) PowerChanged(this, TurnedOff); }, null);
            }
        }
    }
}
