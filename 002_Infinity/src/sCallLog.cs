/*
 * A softkey that shows the call log when pressed; its image is loaded on demand and released on
 * dispose.
 */
using System;

namespace Infinity
{
    public class sCallLog : ASoftkey
    {
        public sCallLog()
        {
            this.Name = "sCallLog";
            this.Title = "Call log";
            this.Description = "Opens the call log";
        }

        public override void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
                // Clearing the field lets a later Load read the image again.
                Image = null;
            }
        }

        public override void Load()
        {
            // Only loads while no image is held, so repeated calls keep one copy.
            if (Image == null)
            {
                Image = ASkin.PNGFromFile("sCallLog");
            }
        }

        public override void Action()
        {
            CallLog.Show();
        }
    }
}
