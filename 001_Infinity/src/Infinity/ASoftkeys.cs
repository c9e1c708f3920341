/*
 * Keeps the process-wide list of softkey plugins and rebuilds it from the DLLs in the softkeys
 * folder under the startup path. Each reload first disposes and drops the previous instances, so
 * reloading replaces rather than appends.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace Infinity
{
    public class ASoftkeys
    {
        public static ArrayList Softkeys = new ArrayList();

        public static void LoadSoftkeys()
        {
            foreach (ASoftkey ask in Softkeys)
            {
                ask.Dispose();
            }
            Softkeys.Clear();

            ArrayList ALDlls = new ArrayList();
            try
            {
                // A missing or unreadable folder is swallowed here, leaving the list empty.
                foreach (string s in Directory.GetFiles(Variables.StartupPath + "\\softkeys", "*.dll"))
                {
                    ALDlls.Add(s);
                }
            }
            catch { }

            foreach (string s in ALDlls)
            {
                ASoftkey ask = null;
                try
                {
                    Assembly a = Assembly.LoadFrom(s);
                    string name = Path.GetFileNameWithoutExtension(s);
                    // Each DLL must define a type named after its file, e.g. softkeys\Clock.dll
                    // must contain Infinity.Clock with a parameterless constructor; a DLL that
                    // fails to load, lacks that type or whose type is not an ASoftkey is skipped
                    // silently.
                    Type t = a.GetType("Infinity." + name);
                    ask = (ASoftkey)Activator.CreateInstance(t);
                }
                catch { ask = null; }
                if (ask != null)
                {
                    Softkeys.Add(ask);
                }
            }
        }

    }
}
