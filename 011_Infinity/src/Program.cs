using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using GapiDrawNet;
using Microsoft.WindowsCE.Forms;
using System.Drawing;

namespace Infinity
{
    static class Program
    {
        [MTAThread]
        static void Main()
        {
            //Get the system volumes
            AVolume.InitRinger = AVolume.GetRingVolume();
            if(AVolume.InitRinger < 1) AVolume.InitRinger = 3;
            AVolume.InitSystem = AVolume.GetVolume();
            if(AVolume.InitSystem < 1) AVolume.InitSystem = 9;
            
            AVolume.InitVolumeMode = AVolume.GetVolumeMode();
            Functions.LoadOptions();
            Functions.LoadLanguage("english");
            if (Variables.Language != "english")
                Functions.LoadLanguage(Variables.Language);
            Rectangle r = Screen.PrimaryScreen.Bounds;
            Variables.TaskbarHeight = r.Height - Screen.PrimaryScreen.WorkingArea.Height;
            Functions.HideTaskbar(Variables.TaskbarHeight);

            try
            {
                AScale.SetRatio();
                AScale.SetLandscape();
                // X has no device taskbar and its work area leaves (next to) none, so the
                // overlay taskbar takes the device's height.
                if (Variables.TaskbarHeight < AScale.Scale(18))
                    Variables.TaskbarHeight = AScale.Scale(ASkin.TaskbarHeight);
                AWidgets.LoadWidgets();
                
                Application.Run(new frmMain());
                
                Functions.ShowTaskbar(Variables.TaskbarHeight);
            }
            catch (Exception e)
            {
                Functions.ShowTaskbar(Variables.TaskbarHeight);
                StreamWriter sw = new StreamWriter(Variables.StartupPath + "\\bug.txt", false);
                sw.Write("Version: " + Variables.Version + "\r\n");
                if (e.Message != null) sw.Write(e.Message + "\r\n");
                if (e.InnerException != null && e.InnerException.Message != null) sw.Write(e.InnerException.Message + "\r\n");
                if (e.StackTrace != null) sw.Write(e.StackTrace);
                sw.Close();
                Process.Start(Variables.StartupPath + "\\InfinityBug.exe", "");
            }

        }
    }
}
