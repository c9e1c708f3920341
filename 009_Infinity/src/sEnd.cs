/*
 * A softkey that exits Infinity: Load reads its image once, Dispose frees it, and Action raises
 * the closing flag and then closes the owner form.
 */
using System;
using System.Windows.Forms;
using GapiDrawNet;

namespace Infinity
{
    /// <summary>
    /// Softkey to exit Infinity
    /// </summary>
    public class sEnd : ASoftkey
    {
        public sEnd()
        {
            Name = "sEnd";
            Title = "Exit";
            Description = "Softkey to exit Infinity";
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
            if (Image == null)
            {
                Image = ASkin.PNGFromFile("sEnd");
            }
        }

        public override void Action()
        {
            // Set before Close, so the flag is already true while the form closes.
            InfinityForm.IsClosing = true;
            AControl.Owner.Close();
        }
    }
}
