/*
 * Tracks phone, hardware and message-count state held in the device registry and keeps it in
 * public fields for other code to read. Start first reads each value once straight from the
 * registry, so the fields are filled before any change arrives, and then attaches handlers to the
 * RegistryState watchers. Each handler casts its sender back to the watcher, converts CurrentValue
 * by the same rule Start uses, and most of them raise a matching event afterwards. Dispose
 * detaches the handlers and disposes the watchers, and the fields hold whatever the last
 * notification wrote.
 */
using System;
using Microsoft.WindowsMobile.Status;
using Microsoft.Win32;

namespace Infinity
{
    public class AEvents : IDisposable
    {
        /// <summary>
        /// Carries a short tag naming which state changed: the ActiveSync handler passes "as" and
        /// the active-call handler passes "acc".
        /// </summary>
        public delegate void ChangedHandler(object sender, string description);
        public event InCallChangedHandler InCallChanged;
        public event ChangedEventHandler SMSChanged;
        public event ChangedEventHandler MMSChanged;
        public event ChangedEventHandler MissedCallsChanged;
        public event ChangedEventHandler EmailsChanged;
        public event ChangedEventHandler VolumeModeChanged;
        public event ChangedEventHandler BTChanged;
        
        // Returns inCall state, as well as whether or not the last call made/recv'd is still happening.
        public bool InCall { get { return ActiveCallCount || CallIDStatus == 2; } }

        // These are the states used
        private RegistryState ACCState = new RegistryState(@"HKEY_LOCAL_MACHINE\System\State\Phone", "Active Call Count", false);
        /// <summary>
        /// The watchers exist from construction, but their changes reach this class only once Start
        /// has attached the handlers below.
        /// </summary>
        private RegistryState PhoneRadioState = new RegistryState(@"HKEY_LOCAL_MACHINE\System\State\Phone", "Radio Ready State", false);
        private RegistryState ASState = new RegistryState(@"HKEY_LOCAL_MACHINE\System\State\Hardware", "Cradled", false);
        private RegistryState BTState = new RegistryState(@"HKEY_LOCAL_MACHINE\System\State\Hardware", "Bluetooth", false);
        private RegistryState WifiState = new RegistryState(@"HKEY_LOCAL_MACHINE\System\State\Hardware", "Wifi", false);
        private RegistryState SMSState = new RegistryState(@"HKEY_CURRENT_USER\System\State\Messages\sms\Unread", "Count", false);
        private RegistryState MMSState = new RegistryState(@"HKEY_CURRENT_USER\System\State\Messages\MMS\Unread", "Count", false);
        private RegistryState EMailState = new RegistryState(@"HKEY_CURRENT_USER\System\State\Messages\totalemail\Unread", "Count", false);
        private RegistryState PhoneState = new RegistryState(@"HKEY_CURRENT_USER\System\State\Phone", "Missed Call Count", false);
        private RegistryState VolumeModeState = new RegistryState(@"HKEY_CURRENT_USER\ControlPanel\Notifications\ShellOverrides", "Mode", false);

        /// <summary>
        /// General notification raised only by the ActiveSync and active-call handlers, with the
        /// tags "as" and "acc"; the other states use their own events.
        /// </summary>
        public event ChangedHandler Changed;
        /// <summary>
        /// A flag, not a count: it is true when the registry's active call count is above zero.
        /// </summary>
        private bool ActiveCallCount = false;
        /// <summary>
        /// InCall treats a value of 2 here as being in a call, even when ActiveCallCount is false.
        /// </summary>
        private int CallIDStatus = 0;
        public bool PhoneRadio = false;
        public bool ActiveSync = false;
        public bool Wifi = false;
        public bool BluetoothRadio = false;
        public int SMS = 0;
        public int MMS = 0;
        public int EMail = 0;
        public int MissedCalls = 0;
        public int VolumeMode = 0;

        /// <summary>
        /// Removes the handlers that Start attached and releases the registry notifications.
        /// Removing a handler that was never added does nothing, so this may run before Start.
        /// </summary>
        public void Dispose()
        {
            ACCState.Changed -= new ChangeEventHandler(this.ACCState_Changed);
            PhoneRadioState.Changed -= new ChangeEventHandler(this.PhoneRadioState_Changed);
            ASState.Changed -= new ChangeEventHandler(this.ASState_Changed);
            WifiState.Changed -= new ChangeEventHandler(this.WifiState_Changed);
            BTState.Changed -= new ChangeEventHandler(this.BTState_Changed);
            VolumeModeState.Changed -= new ChangeEventHandler(this.VolumeModeState_Changed);
            SMSState.Changed -= new ChangeEventHandler(this.SMSState_Changed);
            MMSState.Changed -= new ChangeEventHandler(this.MMSState_Changed);
            EMailState.Changed -= new ChangeEventHandler(this.EMailState_Changed);
            PhoneState.Changed -= new ChangeEventHandler(this.PhoneState_Changed);
            ACCState.Dispose();
            PhoneRadioState.Dispose();
            ASState.Dispose();
            WifiState.Dispose();
            BTState.Dispose();
            VolumeModeState.Dispose();
            SMSState.Dispose();
            MMSState.Dispose();
            EMailState.Dispose();
            PhoneState.Dispose();
        }

        /// <summary>
        /// Reads the current values before attaching the handlers, so the fields are correct even
        /// if no change ever arrives. A missing key leaves that field at its default. Each GetValue
        /// default is an int so the (int) cast also holds when the value is absent.
        /// </summary>
        public void Start()
        {
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"System\State\Phone", false);
            if (regkey != null)
            {
                // Any nonzero ready state counts as ready; only 0 reads as false.
                PhoneRadio = ((int)regkey.GetValue("Radio Ready State", 0) == 0 ? false : true);
                regkey.Close();
            }
            regkey = Registry.LocalMachine.OpenSubKey(@"System\State\Hardware", false);
            if (regkey != null)
            {
                // Only an exact 1 means cradled; every other value gives false.
                ActiveSync = ((int)regkey.GetValue("Cradled", 0) == 1 ? true : false);
                int kvInt = (int)regkey.GetValue("Wifi", 0);
                // Values of 1 or less and the value 5 read as off, so 0 and 5 give false and 2
                // gives true. WifiState_Changed applies the same rule and the two must stay in
                // step.
                Wifi = (kvInt <= 1 || kvInt == 5 ? false : true);
                // A missing value defaults to 8, which reads as off; any value other than 8 reads
                // as on.
                BluetoothRadio = ((int)regkey.GetValue("Bluetooth", 8) == 8 ? false : true);
                regkey.Close();
            }
            regkey = Registry.CurrentUser.OpenSubKey(@"System\State\Messages\sms\Unread", false);
            if (regkey != null)
            {
                SMS = (int)regkey.GetValue("Count", 0);
                regkey.Close();
            }
            regkey = Registry.CurrentUser.OpenSubKey(@"System\State\Messages\MMS\Unread", false);
            if (regkey != null)
            {
                MMS = (int)regkey.GetValue("Count", 0);
                regkey.Close();
            }
            regkey = Registry.CurrentUser.OpenSubKey(@"System\State\Messages\totalemail\Unread", false);
            if (regkey != null)
            {
                EMail = (int)regkey.GetValue("Count", 0);
                regkey.Close();
            }
            regkey = Registry.CurrentUser.OpenSubKey(@"System\State\Phone", false);
            if (regkey != null)
            {
                MissedCalls = (int)regkey.GetValue("Missed Call Count", 0);
                regkey.Close();
            }
            regkey = Registry.CurrentUser.OpenSubKey(@"ControlPanel\Notifications\ShellOverrides", false);
            if (regkey != null)
            {
                VolumeMode = (int)regkey.GetValue("Mode", 0);
                regkey.Close();
            }
            
            // Hook into all the events we are interested in.
            ACCState.Changed += new ChangeEventHandler(this.ACCState_Changed);
            // Every handler attached here is removed again in Dispose, so a new watcher added here
            // needs a matching removal there.
            PhoneRadioState.Changed += new ChangeEventHandler(this.PhoneRadioState_Changed);
            ASState.Changed += new ChangeEventHandler(this.ASState_Changed);
            WifiState.Changed += new ChangeEventHandler(this.WifiState_Changed);
            BTState.Changed += new ChangeEventHandler(this.BTState_Changed);
            VolumeModeState.Changed += new ChangeEventHandler(this.VolumeModeState_Changed);
            SMSState.Changed += new ChangeEventHandler(this.SMSState_Changed);
            MMSState.Changed += new ChangeEventHandler(this.MMSState_Changed);
            EMailState.Changed += new ChangeEventHandler(this.EMailState_Changed);
            PhoneState.Changed += new ChangeEventHandler(this.PhoneState_Changed);
        }

        /// <summary>
        /// Stores the raw mode number without mapping it, then raises VolumeModeChanged.
        /// </summary>
        private void VolumeModeState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            VolumeMode = (int)r.CurrentValue;
            if (this.VolumeModeChanged != null) this.VolumeModeChanged(this);
        }
        private void ASState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            // Same rule as Start: only a value of exactly 1 sets ActiveSync.
            ActiveSync = ((int)r.CurrentValue == 1 ? true : false);
            if (this.Changed != null) this.Changed(this,"as");
        }
        /// <summary>
        /// Updates only the Wifi field and raises no event, so consumers read the field when they
        /// need it.
        /// </summary>
        private void WifiState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            int kvInt = (int)r.CurrentValue;
            Wifi = (kvInt <= 1 || kvInt == 5 ? false : true);
        }
        /// <summary>
        /// Same rule as Start: 8 is off and anything else is on; BTChanged is then raised.
        /// </summary>
        private void BTState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            BluetoothRadio = ((int)r.CurrentValue == 8 ? false : true);
            if (this.BTChanged != null) this.BTChanged(this);
        }

        /// <summary>
        /// InCall is read before the update so InCallChanged fires only on a real transition, while
        /// Changed with "acc" fires on every notification. For example, a count going from 1 to 2
        /// keeps InCall true, so only Changed is raised. A null sender or a value that cannot be
        /// read as an int is treated as no active call.
        /// </summary>
        private void ACCState_Changed(object sender, ChangeEventArgs args)
        {
            bool oldInCall = this.InCall;
            if (sender != null)
            {
                try
                {
                    RegistryState r = (RegistryState)sender;
                    ActiveCallCount = ((int)r.CurrentValue > 0);
                }
                catch
                {
                    ActiveCallCount = false;
                }
            }
            else
            {
                ActiveCallCount = false;
            }
            if (this.InCall != oldInCall && this.InCallChanged != null) this.InCallChanged();
            if (this.Changed != null) this.Changed(this,"acc");
        }

        /// <summary>
        /// Any failure to read the value sets PhoneRadio to false; no event is raised for this
        /// state.
        /// </summary>
        private void PhoneRadioState_Changed(object sender, ChangeEventArgs args)
        {
            try
            {
                RegistryState r = (RegistryState)sender;
                PhoneRadio = ((int)r.CurrentValue == 0 ? false : true);
            }
            catch
            {
                PhoneRadio = false;
            }
        }

        /// <summary>
        /// Stores the raw missed call count and raises MissedCallsChanged; the email, MMS and SMS
        /// handlers below follow the same pattern with their own counts and events.
        /// </summary>
        private void PhoneState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            MissedCalls = (int)r.CurrentValue;
            if (this.MissedCallsChanged != null) this.MissedCallsChanged(this);
        }
        private void EMailState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            EMail = (int)r.CurrentValue;
            if (this.EmailsChanged != null) this.EmailsChanged(this);
        }
        private void MMSState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            MMS = (int)r.CurrentValue;
            if (this.MMSChanged != null) this.MMSChanged(this);
        }
        private void SMSState_Changed(object sender, ChangeEventArgs args)
        {
            RegistryState r = (RegistryState)sender;
            SMS = (int)r.CurrentValue;
            if (this.SMSChanged != null) this.SMSChanged(this);
        }

    }
}
