/*
 * Shows a 45-by-45 widget that draws an icon, a bubble with the number of missed calls and an
 * optional title strip, and opens the call log when tapped. LoadStatic reads the current count
 * from the phone state registry value and creates one RegistryState watcher. That watcher's
 * Changed handler updates the shared static count and repaints the owner only when the number
 * changes. Drawing happens in two passes: DrawGfx blits the bitmaps, then DrawText writes the
 * count and title over them. Load and Save keep per-instance position and ShowTitle under a
 * registry key for each location.
 */
namespace Infinity {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class wMissedCalls : APlugin {

		/// <summary>
		/// Shared by every instance and filled once by LoadLanguage; index 0 is the text under the
		/// widget, and 1 and 2 become Title and Description.
		/// </summary>
		private static String[] Translations = new String[4];

		//Zeichnen 
		static StringFormat sf = null;

		static Font Font = new Font("Tahoma", 9, FontStyle.Bold);
		static Brush Color = new SolidBrush(System.Drawing.Color.White);

		private static wMissedCallsOptions pOptions = null;
		public Boolean ShowTitle;

		/// <summary>
		/// Static, so one watcher serves every instance; a count of 0 hides both the bubble and the
		/// number.
		/// </summary>
		static int MissedCalls = 0;
		/// <summary>
		/// Keeps the Changed handler from being attached twice while the static state stays loaded.
		/// </summary>
		static bool InitDone = false;
		/// <summary>
		/// Measured once from Translations[0] plus Scale(8) of padding; 0 means not yet measured.
		/// </summary>
		static int ProgramTitleWidth = 0;
		static Font TitleFont = null;
		static Microsoft.WindowsMobile.Status.RegistryState CallsState = null;

		//Bitmaps
		static GapiDrawNet.GapiRgbaSurface Icon = null;
		static GapiDrawNet.GapiRgbaSurface Bubble = null;

		public wMissedCalls() {
			ShowTitle = true;

			// The array is static, so only the first instance created loads the language file.
			if (Translations[0] == null) {
				LoadLanguage("wMissedCalls", ref Translations);
			}

			Name = "wMissedCalls";
			Title = Translations[1];
			Description = Translations[2];
			Creator = "syvarel";
			Website = "www.syvarel.example";
			Version = "1.0";
			IconFilename = @"wMissedCalls\widget_icon";

			WidgetHasOptions = true;
			Width = 45;
			Height = 45;
		}

		public override void LoadStatic() {
			if (wMissedCallsOptions.Translations[0] == null) {
				LoadLanguage("wMissedCalls", ref wMissedCallsOptions.Translations);
			}

			if (Icon == null) {
				Icon = ASkin.PNGFromFile(@"wMissedCalls\icon");
			}

			if (Bubble == null) {
				Bubble = ASkin.PNGFromFile(@"wMissedCalls\bubble");
			}


			if (sf == null) {
				sf = new StringFormat();
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
			}

			// Reset first so that a missing registry key leaves the count at zero instead of an
			// older value.
			MissedCalls = 0;
			Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"System\State\Phone", false);
			if (oKey != null) {
				MissedCalls = (int)(oKey.GetValue("Missed Call Count", 0));
				oKey.Close();
			}


			// Created once and kept until DisposeStatic; its Changed event keeps MissedCalls in
			// step with the registry after this initial read.
			if (CallsState == null) {
				CallsState = new Microsoft.WindowsMobile.Status.RegistryState(@"HKEY_CURRENT_USER\System\State\Phone", "Missed Call Count", false);
			}

			if (!InitDone) {
				CallsState.Changed += new Microsoft.WindowsMobile.Status.ChangeEventHandler(CallsState_Changed);
				InitDone = true;
			}

			if (TitleFont == null) {
				TitleFont = new Font("Tahoma", 6, FontStyle.Regular);
			}

			// Measuring needs a Graphics from AControl.Owner, so the owner control must exist
			// before LoadStatic runs; a title 60 pixels wide gives a strip 60 plus Scale(8) wide.
			if (ProgramTitleWidth == 0) {
				Graphics g = AControl.Owner.CreateGraphics();
				int wid = (int)g.MeasureString(Translations[0], TitleFont).Width;
				g.Dispose();
				ProgramTitleWidth = wid + AScale.Scale(8);
			}
		}

		public override void DisposeStatic() {
			if (Icon != null) {
				Icon.Dispose();
				Icon = null;
			}
			if (Bubble != null) {
				Bubble.Dispose();
				Bubble = null;
			}

			if (sf != null) {
				sf.Dispose();
				sf = null;
			}
			if (TitleFont != null) {
				TitleFont.Dispose();
				TitleFont = null;
			}

			// Any exception while detaching, for example when CallsState is already null, is
			// swallowed so that disposal goes on.
			try {
				CallsState.Changed -= new Microsoft.WindowsMobile.Status.ChangeEventHandler(CallsState_Changed);
			} catch {
			}

			if (CallsState != null) {
				CallsState.Dispose();
				CallsState = null;
			}

			// Cleared so that the next LoadStatic attaches the handler to the newly created
			// watcher.
			InitDone = false;
		}

		void wMissedCalls_MouseUp(object sender, MouseEventArgs e, bool Movable) {
			CallLog.Show();
		}

		/// <summary>
		/// Reads the new count from the sender and falls back to 0 if the cast fails; a change from
		/// 2 to 3 repaints, while 3 to 3 does not.
		/// </summary>
		void CallsState_Changed(object sender, Microsoft.WindowsMobile.Status.ChangeEventArgs args) {
			int oldCalls = MissedCalls;
			try {
				Microsoft.WindowsMobile.Status.RegistryState rs = (Microsoft.WindowsMobile.Status.RegistryState)sender;
				MissedCalls = (int)(rs.CurrentValue);
			} catch {
				MissedCalls = 0;
			}
			if (MissedCalls != oldCalls) {
				AControl.Owner.DoInvalidate();
			}
		}

		public override void Dispose() {
		}

		/// <summary>
		/// ShowTitle is stored as the text of a Boolean and parsed back; missing values keep the
		/// current ones. Load also attaches the tap handler.
		/// </summary>
		public override void Load(String Location) {
			Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\" + Location, false);
			if (oKey != null) {
				this.BasePositionString = (String)oKey.GetValue("Position", this.BasePositionString);
				this.ShowTitle = Convert.ToBoolean((String)oKey.GetValue("ShowTitle", this.ShowTitle.ToString()));
				oKey.Close();
			}

			this.MouseUp += new MouseUpHandler(wMissedCalls_MouseUp);
		}

		public override void Save(String Location) {
			// OpenSubKey does not create the key, so nothing is written when the location key does
			// not exist.
			Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\syvarel\Infinity\" + Location, true);
			if (oKey != null) {
				oKey.SetValue("Type", Name);
				oKey.SetValue("Position", this.BasePositionString);

				oKey.SetValue("ShowTitle", this.ShowTitle.ToString());

				oKey.Flush();
				oKey.Close();
			}
		}

		public override void DrawGfx(GapiDrawNet.GapiSurface Surface, Point TopLeft) {
			GapiDrawNet.GDRect box = SGDRect(TopLeft);

			if (Icon != null) {
				Surface.AlphaBlt(ref box, Icon);
			}

			if (MissedCalls > 0 && Bubble != null) {
				// The bubble is a 20-by-20 scaled square, 18 across and 17 down inside the widget,
				// which puts it in the lower right of the icon.
				box = new GapiDrawNet.GDRect(this.DLeft + AScale.Scale(18) + TopLeft.X, this.DTop + AScale.Scale(17) + TopLeft.Y, this.DLeft + AScale.Scale(38) + TopLeft.X, this.DTop + AScale.Scale(37) + TopLeft.Y);
				Surface.AlphaBlt(ref box, Bubble);
			}

			if (ShowTitle) {
				// The strip hangs below the widget, centred on its width, built from 7-pixel end
				// caps and a middle piece, all 14 pixels tall; with DWidth 45 and
				// ProgramTitleWidth 68 it starts at 22 - 34 = -12 from DLeft.
				box = new GapiDrawNet.GDRect(this.DLeft + TopLeft.X + (this.DWidth / 2 - ProgramTitleWidth / 2), this.DBottom + TopLeft.Y, this.DLeft + TopLeft.X + (this.DWidth / 2 - ProgramTitleWidth / 2) + AScale.Scale(7), this.DBottom + TopLeft.Y + AScale.Scale(14));
				if (SharedGraphics.TitleLeft != null) {
					Surface.AlphaBlt(ref box, SharedGraphics.TitleLeft);
				}

				box = new GapiDrawNet.GDRect(this.DLeft - AScale.Scale(7) + TopLeft.X + (this.DWidth / 2 + ProgramTitleWidth / 2), this.DBottom + TopLeft.Y, this.DLeft + TopLeft.X + (this.DWidth / 2 + ProgramTitleWidth / 2), this.DBottom + TopLeft.Y + AScale.Scale(14));
				if (SharedGraphics.TitleRight != null) {
					Surface.AlphaBlt(ref box, SharedGraphics.TitleRight);
				}

				box = new GapiDrawNet.GDRect(this.DLeft + TopLeft.X + (this.DWidth / 2 - ProgramTitleWidth / 2) + AScale.Scale(7), this.DBottom + TopLeft.Y, this.DLeft + TopLeft.X + (this.DWidth / 2 + ProgramTitleWidth / 2) - AScale.Scale(7), this.DBottom + TopLeft.Y + AScale.Scale(14));
				if (SharedGraphics.TitleMid != null) {
					Surface.AlphaBlt(ref box, SharedGraphics.TitleMid);
				}
			}
		}

		public override void DrawText(Graphics Gfx, Point TopLeft) {
			if (MissedCalls > 0) {
				// Same 20-by-20 box as the bubble, one pixel higher, so that sf centres the number
				// on it.
				Rectangle box = new Rectangle(this.DLeft + AScale.Scale(18) + TopLeft.X, this.DTop + AScale.Scale(16) + TopLeft.Y, AScale.Scale(20), AScale.Scale(20));
				Gfx.DrawString(MissedCalls.ToString(), Font, Color, box, sf);
			}

			if (ShowTitle) { 
				// Uses the same span as the strip drawn in DrawGfx, so the centred title falls
				// inside it.
				Rectangle box = new Rectangle(this.DLeft + TopLeft.X + (this.DWidth / 2 - ProgramTitleWidth / 2), this.DBottom + TopLeft.Y, ProgramTitleWidth, AScale.Scale(14));
				Gfx.DrawString(Translations[0], TitleFont, Color, box, sf);
			}
		}

		public override void ShowOptions() {
			// The page is created and added to the form once, then reused; Update binds it to this
			// instance before it is shown.
			if (pOptions == null) {
				pOptions = new wMissedCallsOptions();
				InfinityForm.frmM.Pages.Add(pOptions);
			}

			pOptions.Load();
			pOptions.Update(this);
			AControl.Owner.ShowPage(InfinityForm.frmM.PageID("wMissedCallsOptions"), 0);
		}
	}
}
