using System;
using System.Windows.Forms;

namespace Infinity
{
    /// <summary>
    /// Keeps the hardware-key hook (AHook) of the main form. The hook is installed on the form's
    /// thread, so its procedure runs there; Enabled removes and restores it, for example during
    /// a call, and Running = false removes it for good.
    /// </summary>
    public class AHookThread
    {
        private AHook Hook = new AHook();
        private Form Owner;
        private bool _Enabled;
        private bool _Running = true;

        public AHookThread(Form owner)
        {
            Owner = owner;
            Enabled = true;
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled == value || !_Running) return;
                _Enabled = value;
                MethodInvoker Apply = delegate { if (_Enabled) Hook.Start(); else Hook.Stop(); };
                if (Owner.InvokeRequired)
                    Owner.Invoke(Apply);
                else
                    Apply();
            }
        }

        public bool Running
        {
            get { return _Running; }
            set
            {
                if (!value)
                    Enabled = false;
                _Running = value;
            }
        }
    }
}
