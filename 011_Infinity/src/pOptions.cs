/*
 * Options page with three subpages: general settings with softkeys, theme and wallpaper, and lock
 * screen. Load creates or refreshes the controls from Variables and the language table, and
 * Position stacks them into each subpage. RightButton copies the choices back into Variables,
 * swaps softkeys and wallpapers when they changed, saves, and returns to the desktop. The controls
 * are fields that outlive UnloadPage, so a later Load reuses the same instances and only resets
 * their contents. RightButton reads the controls without null checks, so it needs a prior Load.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GapiDrawNet;
using System.IO;

namespace Infinity
{
	public class pOptions : APage
	{
		ASubPage sOptions = new ASubPage();
		ASubPage sTheme = new ASubPage();
		ASubPage sLock = new ASubPage();
		
		CCheckbox chkSMS_UseTMail, chkStartmenu_Cache, chkAnimations;
		CLabel lblLeftSoftkey, lblRightSoftkey, lblExit;
		CDropDown drpLeftSoftkey, drpRightSoftkey;
		
		CLabel lblTheme, lblWallpaper, lblWallpaperImage, lblWallpaperMode;
		CIconButton btnTheme;
		CDropDown drpWallpaperImage, drpWallpaperMode;
		
		CLabel lblLock, lblLockedImage, lblLockedImageMode;
		CCheckbox chkAutoLock;
		CIconButton btnLock;
		CDropDown drpLockedImage, drpLockedWallpaperMode;
		
        /// <summary>
        /// This field is static, so one theme page is created and registered for all pOptions
        /// instances; later clicks only reload it.
        /// </summary>
        static pTheme ThemePage = null;

		public pOptions()
		{
			this.Name = "pOptions";
			
			sOptions.Name = "sOptions";
			SubPages.Add(sOptions);

			sTheme.Name = "sTheme";
			SubPages.Add(sTheme);

			sLock.Name = "sLock";
			SubPages.Add(sLock);
			
			this.imgLeftButton = SharedGraphics.DockCancel;
			this.imgRightButton = SharedGraphics.DockOK;
		}
		
		/// <summary>
		/// Empties each subpage's control list and marks it unloaded, so the next Load passes its
		/// guard and rebuilds the contents. The control fields themselves stay set.
		/// </summary>
		public override void UnloadPage()
		{
			if (sOptions != null)
			{
				sOptions.Movable.Clear(true);
				sOptions.Loaded = false;
			}
			if (sTheme != null)
			{
				sTheme.Movable.Clear(true);
				sTheme.Loaded = false;
			}
			if (sLock != null)
			{
				sLock.Movable.Clear(true);
				sLock.Loaded = false;
			}
		}
		
		public override void Load()
		{
			// sOptions.Loaded alone guards all three subpages, because Load sets all three flags
			// in the same pass.
			if (sOptions.Loaded)
				return;

			if (chkAnimations == null)
				chkAnimations = new CCheckbox();
			chkAnimations.Text = Variables.Languages[79];
			chkAnimations.Checked = Variables.Animations;
			
			if (chkSMS_UseTMail == null)
				chkSMS_UseTMail = new CCheckbox();
			chkSMS_UseTMail.Text = Variables.Languages[65];
			chkSMS_UseTMail.Checked = Variables.SMS_UseTMail;

			if (chkStartmenu_Cache == null)
				chkStartmenu_Cache = new CCheckbox();
			chkStartmenu_Cache.Text = Variables.Languages[66];
			chkStartmenu_Cache.Checked = Variables.Startmenu_Cache;

			if (lblLeftSoftkey == null)
				lblLeftSoftkey = new CLabel();
			lblLeftSoftkey.Text = Variables.Languages[22];
			
			if (drpLeftSoftkey == null)
				drpLeftSoftkey = new CDropDown();

			// c counts items as they are added, and di keeps the index of the one whose name
			// matches the saved softkey. With no match, di stays 0 and the first entry is
			// selected.
			int c = 0, di = 0;
			foreach (ASoftkey psoft in ASoftkeys.Softkeys)
			{
				if (psoft.Name == Variables.LeftSoftkey)
					di = c;
				// This list is not cleared here: a repeated Load follows UnloadPage, whose
				// Dispose of the drop-down emptied it.
				drpLeftSoftkey.Items.Add(new CDropDown.CDropDownItem(psoft.Name, psoft.Title));
				c++;
			}
			drpLeftSoftkey.SelectedIndex = di;
			
			if (lblRightSoftkey == null)
				lblRightSoftkey = new CLabel();
			lblRightSoftkey.Text = Variables.Languages[23];
			
			if (drpRightSoftkey == null)
				drpRightSoftkey = new CDropDown();

			c = 0; di = 0;
			foreach (ASoftkey psoft in ASoftkeys.Softkeys)
			{
				if (psoft.Name == Variables.RightSoftkey)
					di = c;
				drpRightSoftkey.Items.Add(new CDropDown.CDropDownItem(psoft.Name, psoft.Title));
				c++;
			}
			drpRightSoftkey.SelectedIndex = di;
			
			if (lblExit == null)
				lblExit = new CLabel();
			lblExit.Text = Variables.Languages[24];
			lblExit.Font = new Font("Tahoma", 11f, FontStyle.Bold);
			lblExit.VAlign = TextVAlignment.Middle;
			lblExit.HAlign = TextHAlignment.Center;
			// Handlers are attached on every Load that gets past the guard, so each is taken off
			// first: after an UnloadPage the controls come back with their handlers.
			lblExit.MouseUp -= lblExit_MouseUp;
			lblExit.MouseUp += lblExit_MouseUp;
			
			sOptions.Loaded = true;


			if (lblTheme == null)
            {
				lblTheme = new CLabel();
				lblTheme.Font = new Font("Tahoma", 10f, FontStyle.Bold);
			}
			lblTheme.Text = Variables.Languages[26];

			if (btnTheme == null)
				btnTheme = new CIconButton();
			if (btnTheme.Icon == null)
				btnTheme.Icon = ASkin.PNGFromFile("options\\theme");
			btnTheme.Text = Variables.Languages[27];
			btnTheme.MouseUp -= btnTheme_MouseUp;
			btnTheme.MouseUp += btnTheme_MouseUp;
			
			if (lblWallpaper == null)
            {
				lblWallpaper = new CLabel();
				lblWallpaper.Font = new Font("Tahoma", 10f, FontStyle.Bold);
			}
			lblWallpaper.Text = Variables.Languages[28];
			
			if (lblWallpaperImage == null)
				lblWallpaperImage = new CLabel();
			lblWallpaperImage.Text = Variables.Languages[29];
			
			if (drpWallpaperImage == null)
				drpWallpaperImage = new CDropDown();
			// The list is cleared so that it reflects the folder's current files on each Load.
			drpWallpaperImage.Items.Clear();
			c = 0; di = 0;
			// Each item stores the full path as its value and the file name as its text. Paths are
			// compared through GetFullPath, so the saved wallpaper is matched even if its path is
			// written differently.
			foreach (string picFile in Directory.GetFiles(Variables.StartupPath + "\\wallpaper"))
            {
				if (Path.GetFullPath(picFile) == Path.GetFullPath(Variables.Wallpaper))
					di = c;
				drpWallpaperImage.Items.Add(new CDropDown.CDropDownItem(picFile, Path.GetFileName(picFile)));
				c++;
			}
			drpWallpaperImage.SelectedIndex = di;
			
			if (lblWallpaperMode == null)
				lblWallpaperMode = new CLabel();
			lblWallpaperMode.Text = Variables.Languages[30];
			
			if (drpWallpaperMode == null)
				drpWallpaperMode = new CDropDown();
			drpWallpaperMode.Items.Clear();
			drpWallpaperMode.Items.Add(new CDropDown.CDropDownItem("", Variables.Languages[32]));
			drpWallpaperMode.Items.Add(new CDropDown.CDropDownItem("", Variables.Languages[33]));
			drpWallpaperMode.Items.Add(new CDropDown.CDropDownItem("", Variables.Languages[34]));
			drpWallpaperMode.Items.Add(new CDropDown.CDropDownItem("", Variables.Languages[35]));
			// Modes are added in enum order, so the enum value is the index: value 0 selects
			// Languages[32] and value 3 selects Languages[35].
			drpWallpaperMode.SelectedIndex = (int)Variables.WallpaperOption;

			sTheme.Loaded = true;


			if (lblLock == null)
            {
				lblLock = new CLabel();
				lblLock.Font = new Font("Tahoma", 10f, FontStyle.Bold);
			}
			lblLock.Text = Variables.Languages[67];
			
			if (chkAutoLock == null)
				chkAutoLock = new CCheckbox();
			chkAutoLock.Text = Variables.Languages[69];
			chkAutoLock.Checked = Variables.AutoLock;
			
			if (btnLock == null)
				btnLock = new CIconButton();
			if (btnLock.Icon == null)
				btnLock.Icon = ASkin.PNGFromFile("options\\lock");
			btnLock.Text = Variables.Languages[68];
			btnLock.MouseUp -= btnLock_MouseUp;
			btnLock.MouseUp += btnLock_MouseUp;
			
			if (lblLockedImage == null)
				lblLockedImage = new CLabel();
			lblLockedImage.Text = Variables.Languages[31];

			if (drpLockedImage == null)
				drpLockedImage = new CDropDown();
			drpLockedImage.Items.Clear();
			c = 0; di = 0;
			foreach (string picFile in Directory.GetFiles(Variables.StartupPath + "\\wallpaper"))
            {
				if (Path.GetFullPath(picFile) == Path.GetFullPath(Variables.WallpaperLock))
					di = c;
				drpLockedImage.Items.Add(new CDropDown.CDropDownItem(picFile, Path.GetFileName(picFile)));
				c++;
			}
			drpLockedImage.SelectedIndex = di;

			if (lblLockedImageMode == null)
				lblLockedImageMode = new CLabel();
			lblLockedImageMode.Text = Variables.Languages[30];
			
			if (drpLockedWallpaperMode == null)
				drpLockedWallpaperMode = new CDropDown();
			drpLockedWallpaperMode.Items.Clear();
			drpLockedWallpaperMode.Items.Add(new CDropDown.CDropDownItem("", Variables.Languages[33]));
			drpLockedWallpaperMode.Items.Add(new CDropDown.CDropDownItem("", Variables.Languages[34]));
			drpLockedWallpaperMode.Items.Add(new CDropDown.CDropDownItem("", Variables.Languages[35]));
			// This list lacks the first mode, so every index is shifted by one. A
			// LockedWallpaperOption of 2 selects index 1 (Languages[34]), and RightButton adds the
			// 1 back when saving.
			drpLockedWallpaperMode.SelectedIndex = (int)Variables.LockedWallpaperOption-1;

			sLock.Loaded = true;
			
			// Position runs last because it returns early while sOptions is not yet marked loaded.
			Position();
		}

        private void btnLock_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
			Lockscreen.Edit();
        }

        private void btnTheme_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
			// The theme page is created and added to the page list on the first click only; every
			// click reloads it before showing it.
			if (ThemePage == null)
			{
				ThemePage = new pTheme();
				InfinityForm.frmM.Pages.Add(ThemePage);
			}
			ThemePage.Load();
			AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pTheme"));
        }

        private void lblExit_MouseUp(object sender, MouseEventArgs e, bool Movable)
		{
			// The flag is set before Close is called, so it is already true while the form closes.
			InfinityForm.IsClosing = true;
			Owner.Close();
		}

		public override void Position()
		{
			if (!sOptions.Loaded)
				return;

			// In landscape the subpages are 60 pixels narrower and take the full height below the
			// taskbar; with FullWidth 640 they are 580 wide. In portrait they take the full width
			// but are 44 pixels shorter.
			if (AScale.IsLandscape)
            {
				sOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
				sTheme.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
				sLock.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
			}
			else
            {
				sOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
				sTheme.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
				sLock.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
			}
			
			
			// Clearing first lets Position run again and rebuild each list instead of appending
			// the controls a second time.
			sOptions.Movable.Clear();

			// Each control's Y comes from GetNextMovableY after the previous Add, so the order of
			// the Add calls sets the vertical order. The +5 leaves a gap before a new group.
			chkAnimations.Rectangle = new Rectangle(0, sOptions.GetNextMovableY + 5, AScale.FullWidth, 44);
			sOptions.Movable.Add(chkAnimations);

			chkSMS_UseTMail.Rectangle = new Rectangle(0, sOptions.GetNextMovableY, AScale.FullWidth, 44);
			sOptions.Movable.Add(chkSMS_UseTMail);

			chkStartmenu_Cache.Rectangle = new Rectangle(0, sOptions.GetNextMovableY, AScale.FullWidth, 44);
			sOptions.Movable.Add(chkStartmenu_Cache);
			
			// Labels are inset 7 pixels on each side and drop-downs 21. With FullWidth 240, a
			// label is 226 wide and a drop-down 198.
			lblLeftSoftkey.Rectangle = new Rectangle(7, sOptions.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sOptions.Movable.Add(lblLeftSoftkey);

			drpLeftSoftkey.Rectangle = new Rectangle(21, sOptions.GetNextMovableY, AScale.FullWidth - 42, 30);
			sOptions.Movable.Add(drpLeftSoftkey);
			
			lblRightSoftkey.Rectangle = new Rectangle(7, sOptions.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sOptions.Movable.Add(lblRightSoftkey);
			
			drpRightSoftkey.Rectangle = new Rectangle(21, sOptions.GetNextMovableY, AScale.FullWidth - 42, 30);
			sOptions.Movable.Add(drpRightSoftkey);
			
			// The extra 30 pixels set the exit label apart from the softkey settings above it.
			lblExit.Rectangle = new Rectangle(0, sOptions.GetNextMovableY + 30, AScale.FullWidth, 30);
			sOptions.Movable.Add(lblExit);
			
			sOptions.Movable.Add(new CSpacer(sOptions.GetNextMovableY));

			sOptions.Positioned = true;


			sTheme.Movable.Clear();

			lblTheme.Rectangle = new Rectangle(7, sTheme.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sTheme.Movable.Add(lblTheme);

			// The 240-wide button is centred: with FullWidth 480, X is 120 and the button spans to
			// 360.
			btnTheme.Rectangle = new Rectangle(AScale.FullWidth/2 - 120, sTheme.GetNextMovableY + 5, 240, 50);
			sTheme.Movable.Add(btnTheme);

			lblWallpaper.Rectangle = new Rectangle(7, sTheme.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sTheme.Movable.Add(lblWallpaper);
			
			lblWallpaperImage.Rectangle = new Rectangle(7, sTheme.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sTheme.Movable.Add(lblWallpaperImage);
			
			drpWallpaperImage.Rectangle = new Rectangle(21, sTheme.GetNextMovableY, AScale.FullWidth - 42, 30);
			sTheme.Movable.Add(drpWallpaperImage);
			
			lblWallpaperMode.Rectangle = new Rectangle(7, sTheme.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sTheme.Movable.Add(lblWallpaperMode);
			
			drpWallpaperMode.Rectangle = new Rectangle(21, sTheme.GetNextMovableY, AScale.FullWidth - 42, 30);
			sTheme.Movable.Add(drpWallpaperMode);

			sTheme.Movable.Add(new CSpacer(sTheme.GetNextMovableY));

			sTheme.Positioned = true;


			sLock.Movable.Clear();

			lblLock.Rectangle = new Rectangle(7, sLock.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sLock.Movable.Add(lblLock);
			
			chkAutoLock.Rectangle = new Rectangle(0, sLock.GetNextMovableY, AScale.FullWidth, 44);
			sLock.Movable.Add(chkAutoLock);
			
			btnLock.Rectangle = new Rectangle(AScale.FullWidth/2 - 120, sLock.GetNextMovableY + 5, 240, 50);
			sLock.Movable.Add(btnLock);
			
			lblLockedImage.Rectangle = new Rectangle(7, sLock.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sLock.Movable.Add(lblLockedImage);
			
			drpLockedImage.Rectangle = new Rectangle(21, sLock.GetNextMovableY, AScale.FullWidth - 42, 30);
			sLock.Movable.Add(drpLockedImage);

			lblLockedImageMode.Rectangle = new Rectangle(7, sLock.GetNextMovableY + 5, AScale.FullWidth - 14, 25);
			sLock.Movable.Add(lblLockedImageMode);
			
			drpLockedWallpaperMode.Rectangle = new Rectangle(21, sLock.GetNextMovableY, AScale.FullWidth - 42, 30);
			sLock.Movable.Add(drpLockedWallpaperMode);

			sLock.Movable.Add(new CSpacer(sLock.GetNextMovableY));

			sLock.Positioned = true;
		}

		public override void RightButton()
		{
			// Checkbox values are copied directly; softkeys and wallpapers are only rebuilt when
			// their selection differs from the stored value.
			Variables.Animations = chkAnimations.Checked;

			Variables.SMS_UseTMail = chkSMS_UseTMail.Checked;
			Variables.Startmenu_Cache = chkStartmenu_Cache.Checked;
			
			// The old left softkey is disposed unless its name is now chosen for the right key,
			// since that same object will then serve as the right softkey. Example: left A and
			// right B swapped to left B and right A. A is the new right, so it is kept; in the
			// right branch B is the new left, so it is kept too.
			if (drpLeftSoftkey.SelectedItem != Variables.LeftSoftkey)
            {
				if (Variables.LeftSoftkey != drpRightSoftkey.SelectedItem)
					if (frmMain.pDesktop.softLeft != null)
						frmMain.pDesktop.softLeft.Dispose();
				Variables.LeftSoftkey = drpLeftSoftkey.SelectedItem;
				// The chosen softkey is found by name and loaded, and its image becomes both the
				// normal and the current left button image. The break stops at the first match.
				foreach (ASoftkey psoft in ASoftkeys.Softkeys)
                {
					if (psoft.Name == Variables.LeftSoftkey)
                    {
						frmMain.pDesktop.softLeft = psoft;
						psoft.Load();
						if (frmMain.pDesktop.softLeft != null)
							frmMain.pDesktop.imgLeftNormal = frmMain.pDesktop.softLeft.Image;
						frmMain.pDesktop.imgLeftButton = frmMain.pDesktop.imgLeftNormal;
						break;
					}
				}
			}
			// The right softkey follows the same steps as the left one above, with the roles of
			// the two drop-downs reversed.
			if (drpRightSoftkey.SelectedItem != Variables.RightSoftkey)
            {
				if (Variables.RightSoftkey != drpLeftSoftkey.SelectedItem)
					if (frmMain.pDesktop.softRight != null)
						frmMain.pDesktop.softRight.Dispose();
				Variables.RightSoftkey = drpRightSoftkey.SelectedItem;
				foreach (ASoftkey psoft in ASoftkeys.Softkeys)
                {
					if (psoft.Name == Variables.RightSoftkey)
                    {
						frmMain.pDesktop.softRight = psoft;
						psoft.Load();
						if (frmMain.pDesktop.softRight != null)
							frmMain.pDesktop.imgRightNormal = frmMain.pDesktop.softRight.Image;
						frmMain.pDesktop.imgRightButton = frmMain.pDesktop.imgRightNormal;
						break;
					}
				}
			}

			bool doReload = false;
			// A mode change forces a reload even when the same image stays selected, because
			// InitWallpaper builds the wallpaper with the mode.
			if ((int)Variables.WallpaperOption != drpWallpaperMode.SelectedIndex)
            {
				Variables.WallpaperOption = (WallpaperMode)drpWallpaperMode.SelectedIndex;
				doReload = true;
			}
			if (doReload || drpWallpaperImage.SelectedItem != Variables.Wallpaper)
            {
				Variables.Wallpaper = drpWallpaperImage.SelectedItem;
				// The old wallpaper is disposed and nulled before its replacement is built.
				if (frmMain.Wallpaper != null)
                {
					frmMain.Wallpaper.Dispose();
					frmMain.Wallpaper = null;
				}
				frmMain.Wallpaper = ASkin.InitWallpaper(Variables.Wallpaper, false, Variables.WallpaperOption);
			}

			doReload = false;
			// The +1 undoes the index offset applied in Load: index 0 stores mode value 1.
			if ((int)Variables.LockedWallpaperOption != drpLockedWallpaperMode.SelectedIndex+1)
			{
				Variables.LockedWallpaperOption = (WallpaperMode)(drpLockedWallpaperMode.SelectedIndex+1);
				doReload = true;
			}
			if (doReload || drpLockedImage.SelectedItem != Variables.WallpaperLock)
			{
				Variables.WallpaperLock = drpLockedImage.SelectedItem;
				if (frmMain.WallpaperLock != null)
				{
					frmMain.WallpaperLock.Dispose();
					frmMain.WallpaperLock = null;
				}
				frmMain.WallpaperLock = ASkin.InitWallpaper(Variables.WallpaperLock, false, Variables.LockedWallpaperOption);
			}

			Variables.AutoLock = chkAutoLock.Checked;

			// Options are saved only after every Variables field above has been updated.
			// LeftButton then returns to the desktop page.
			Functions.SaveOptions();

			LeftButton();
		}

		public override void LeftButton()
		{
			// Leaves without touching Variables, so Cancel discards any edits; the controls keep
			// them until the next Load resets them.
			AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pDesktop"));
		}
	}
}
