/*
 * Provides the shared options page for program shortcut widgets. It holds a target path box with a
 * browse button, a title checkbox and title box, and an image path box with its own browse button.
 * Load builds the controls once, Position stacks them top to bottom, and Update copies one
 * widget's values into them. The right button writes the edits back to that widget and reloads its
 * icon, while the left button returns to the previous page without applying anything.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GapiDrawNet;

namespace Infinity {
    public class wProgramOptions : APage {
        public ASubPage swProgramOptions = new ASubPage();

        public wProgramOptions() {
            Name = "wProgramOptions";
            swProgramOptions.Name = "swProgramOptions";
            SubPages.Add(swProgramOptions);

            // The left button cancels and the right button confirms, matching LeftButton and
            // RightButton below.
            imgLeftButton = SharedGraphics.DockCancel;
            imgRightButton = SharedGraphics.DockOK;
        }

        /// <summary>
        /// Builds the controls once; Loaded guards repeated calls.
        /// </summary>
        public override void Load() {
            if (swProgramOptions.Loaded) return;

            lblPath = new CLabel();
            // Label texts come from Translations entries 0 to 2, which wProgram.LoadStatic fills,
            // so that must run before this method.
            lblPath.Text = Translations[0];
            txtPath = new CTextbox();
            btnPath = new CButton();
            btnPath.Image = ASkin.PNGFromFile(@"shared\browse");
            btnPath.ImagePressed = ASkin.PNGFromFile(@"shared\browse_p");
            btnPath.MouseUp += new MouseUpHandler(btnPath_MouseUp);

            chkTitle = new CCheckbox();
            chkTitle.Text = Translations[1];
            txtTitle = new CTextbox();

            lblImagePath = new CLabel();
            lblImagePath.Text = Translations[2];
            txtImagePath = new CTextbox();
            btnImagePath = new CButton();
            btnImagePath.Image = ASkin.PNGFromFile(@"shared\browse");
            btnImagePath.ImagePressed = ASkin.PNGFromFile(@"shared\browse_p");
            btnImagePath.MouseUp += new MouseUpHandler(btnImagePath_MouseUp);

            Spacer = new CSpacer();

            // Loaded is set before Position is called, because Position returns early while it is
            // false.
            swProgramOptions.Loaded = true;
            Position();
        }

        /// <summary>
        /// Must follow Load, since it writes into controls that Load creates. MouseMoveTopLeft is
        /// reset to the origin each time the page is bound to a widget.
        /// </summary>
        public void Update(wProgram _Owner) {
            Owner = _Owner;

            swProgramOptions.MouseMoveTopLeft = new Point(0, 0);

            txtPath.Text = Owner.Program;
            txtImagePath.Text = Owner.ImagePath;

            chkTitle.Checked = Owner.ShowTitle;
            txtTitle.Text = Owner.ProgramTitle;
        }

        #region User Input

        /// <summary>
        /// The image browser offers only png files, while the program browser below passes an empty
        /// filter list.
        /// </summary>
        private void btnImagePath_MouseUp(object sender, MouseEventArgs e, bool Movable) {
            pFilebrowser.Delegate d = new pFilebrowser.Delegate(ReturnImagePath);
            FileBrowser.Show(d, new string[] { "png" });
        }

        private void btnPath_MouseUp(object sender, MouseEventArgs e, bool Movable) {
            pFilebrowser.Delegate d = new pFilebrowser.Delegate(ReturnPath);
            FileBrowser.Show(d, new string[0]);
        }

        /// <summary>
        /// An empty selection or a file that does not exist leaves the box unchanged. Otherwise the
        /// path is filled in and the options page is shown again.
        /// </summary>
        private void ReturnImagePath(string[] Files, bool Changed) {
            if (Files.Length < 1 || !System.IO.File.Exists(Files[0])) 
                return;

            txtImagePath.Text = Files[0];

            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("wProgramOptions"), 0);
        }

        /// <summary>
        /// Picking a target also replaces the title with the file name minus its last extension, so
        /// notes.txt gives "notes". For a name with no dot, LastIndexOf returns -1 and Substring
        /// throws, so the catch leaves the whole file name, such as "Cards".
        /// </summary>
        private void ReturnPath(string[] Files, bool Changed) {
            if (Files.Length < 1) 
                return;
            txtPath.Text = Files[0];
            string title = "";
            try {
                title = Path.GetFileName(txtPath.Text);
                title = title.Substring(0, title.LastIndexOf("."));
            }
            catch { }
            txtTitle.Text = title;            
            AControl.Owner.ShowPage(InfinityForm.frmM.PageID("wProgramOptions"), 0);
        }

        #endregion

        #region Drawing
        /// <summary>
        /// Rebuilds the layout from scratch. Movable is cleared first so repeated calls do not add
        /// controls twice. Each row's Y comes from GetNextMovableY, so the order of the Add calls
        /// sets the order on screen. Landscape takes 60 pixels off the width, and portrait takes 44
        /// off the height.
        /// </summary>
        public override void Position() {
            if (!swProgramOptions.Loaded) return;

            swProgramOptions.Movable.Clear();

            if (AScale.IsLandscape) swProgramOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
            else swProgramOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
            int ctrlWidth = swProgramOptions.MovableRect.Width;

            lblPath.Rectangle = new Rectangle(7, swProgramOptions.GetNextMovableY + 7, ctrlWidth - 14, 25);
            swProgramOptions.Movable.Add(lblPath);

            // The box runs from 14 to ctrlWidth - 56, and the 45-wide browse button from ctrlWidth
            // - 52 to ctrlWidth - 7, leaving a 4-pixel gap. The button reuses txtPath.Top so both
            // share a row.
            txtPath.Rectangle = new Rectangle(14, swProgramOptions.GetNextMovableY, ctrlWidth - 70, 30);
            swProgramOptions.Movable.Add(txtPath);

            btnPath.Rectangle = new Rectangle(ctrlWidth - 52, txtPath.Top, 45, 30);
            swProgramOptions.Movable.Add(btnPath);

            chkTitle.Rectangle = new Rectangle(0, swProgramOptions.GetNextMovableY + 5, ctrlWidth, 44);
            swProgramOptions.Movable.Add(chkTitle);

            txtTitle.Rectangle = new Rectangle(14, swProgramOptions.GetNextMovableY, ctrlWidth - 28, 30);
            swProgramOptions.Movable.Add(txtTitle);

            lblImagePath.Rectangle = new Rectangle(7, swProgramOptions.GetNextMovableY, ctrlWidth - 14, 25);
            swProgramOptions.Movable.Add(lblImagePath);

            txtImagePath.Rectangle = new Rectangle(14, swProgramOptions.GetNextMovableY, ctrlWidth - 70, 30);
            swProgramOptions.Movable.Add(txtImagePath);

            btnImagePath.Rectangle = new Rectangle(ctrlWidth - 52, txtImagePath.Top, 45, 30);
            swProgramOptions.Movable.Add(btnImagePath);

            // A spacer 1 pixel wide and 30 high adds empty room below the last row.
            Spacer.Rectangle = new Rectangle(0, swProgramOptions.GetNextMovableY, 1, 30);
            swProgramOptions.Movable.Add(Spacer);
        }

        #endregion

        #region User Input
        public override void LeftButton() {
            AControl.Owner.ShowPage(InfinityForm.frmM.LastPage, true);
        }

        /// <summary>
        /// Applies the edits to the bound widget. An image path that does not exist is cleared, the
        /// title passes through the ProgramTitle setter and is trimmed there, and LoadIcon picks
        /// the new image. The program path is copied as typed. StoreSubpage runs only outside
        /// EditMode, after returning to the last page.
        /// </summary>
        public override void RightButton() {
            Owner.Program = txtPath.Text;
            if (File.Exists(txtImagePath.Text)) {
                Owner.ImagePath = txtImagePath.Text;
            } else {
                Owner.ImagePath = "";
            }
            Owner.ShowTitle = chkTitle.Checked;
            Owner.ProgramTitle = txtTitle.Text;
            Owner.LoadIcon();

            LeftButton();
            if (!APlugin.EditMode) InfinityForm.frmM.CurrentPage.StoreSubpage();
        }
        #endregion

        #region Variables
        private CLabel lblPath;
        private CLabel lblImagePath;
        private CTextbox txtPath;
        private CTextbox txtImagePath;
        private CTextbox txtTitle;
        private CCheckbox chkTitle;
        private CButton btnPath;
        private CButton btnImagePath;

        private CSpacer Spacer;

        /// <summary>
        /// The widget most recently passed to Update; RightButton writes into it.
        /// </summary>
        private wProgram Owner;

        /// <summary>
        /// Filled by wProgram.LoadStatic through LoadLanguage; Load reads entries 0 to 2.
        /// </summary>
        public static string[] Translations = new string[255];
        #endregion
    }
}
