/*
 * Rebuilds the shared list of widget plugins from the DLLs in the widgets folder under the startup
 * path, disposing the previous ones first so a reload replaces rather than appends.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Reflection;


namespace Infinity
{
    public class AWidgets
    {
        public static ArrayList Widgets = new ArrayList();

        public static void LoadWidgets()
        {
            foreach (APlugin ap in Widgets)
            {
                ap.Dispose();
            }
            Widgets.Clear();

            ArrayList ALDlls = new ArrayList();
            try
            {
                // If the folder cannot be listed, the catch leaves no DLLs to load.
                foreach (string s in Directory.GetFiles(Variables.StartupPath + "\\widgets", "*.dll"))
                {
                    ALDlls.Add(s);
                }
            }
            catch { }

            foreach (string s in ALDlls)
            {
                APlugin ac = null;
                try
                {
                    Assembly a = Assembly.LoadFrom(s);
                    string name = Path.GetFileNameWithoutExtension(s);
                    // The expected type name is Infinity plus the file name without extension;
                    // GetType returns null when it is absent, so CreateInstance throws and the
                    // catch drops that DLL, as it also does for load errors or a type that is not
                    // an APlugin.
                    Type t = a.GetType("Infinity." + name);
                    ac = (APlugin)Activator.CreateInstance(t);
                }
                catch { ac = null; }
                if (ac != null)
                {
                    Widgets.Add(ac);
                }
            }
        }
    }
}
