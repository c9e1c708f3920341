// Stand-in for Microsoft.WindowsMobile.Status (the device's state notifications): RegistryState
// polls a value of the (Mono) registry and raises Changed on the UI thread when it changes.
using System;
using Microsoft.Win32;

namespace Microsoft.WindowsMobile.Status
{
    public class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; private set; }
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class RegistryState : IDisposable
    {
        readonly RegistryKey root;
        readonly string key, valueName;
        object last;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public event ChangeEventHandler Changed;

        public RegistryState(string key, string valueName, bool unused)
        {
            int slash = key.IndexOf('\\');
            string hive = key.Substring(0, slash).ToUpperInvariant();
            root = hive == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine : hive == "HKEY_CLASSES_ROOT" ? Registry.ClassesRoot : Registry.CurrentUser;
            this.key = key.Substring(slash + 1);
            this.valueName = valueName;
            last = CurrentValue;
            timer.Interval = 500;
            timer.Tick += delegate { Poll(); };
            timer.Enabled = true;
        }

        public object CurrentValue
        {
            get
            {
                using (RegistryKey k = root.OpenSubKey(key, false))
                    return k == null ? null : k.GetValue(valueName);
            }
        }

        void Poll()
        {
            object now = CurrentValue;
            if (now == null || Same(now, last)) return;
            last = now;
            if (Changed != null) Changed(this, new ChangeEventArgs(now));
        }

        static bool Same(object a, object b)
        {
            if (b == null) return false;
            byte[] x = a as byte[], y = b as byte[];
            if (x != null && y != null) return Convert.ToBase64String(x) == Convert.ToBase64String(y);
            return a.Equals(b);
        }

        public void Dispose() { timer.Dispose(); }
    }
}
