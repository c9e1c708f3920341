/*
 * Provides the options page for the missed-calls widget, with one checkbox for ShowTitle. The
 * widget calls Load and then Update: Load builds the checkbox once and lays it out through
 * Position, and Update binds the page to that widget and copies its setting. RightButton writes
 * the choice back and returns to the previous page, and UnloadPage drops the controls so that the
 * next Load builds them again.
 */
namespace Infinity {
	using System;
	using System.Drawing;

	public class wMissedCallsOptions : APage {

		/// <summary>
		/// Filled by wMissedCalls.LoadStatic; index 3 labels the checkbox.
		/// </summary>
		public static String[] Translations = new String[255];

		public ASubPage swMissedCallsOptions = new ASubPage();

		private CCheckbox chkTitle;

		private wMissedCalls Owner;

		public wMissedCallsOptions() {
			Name = "wMissedCallsOptions";
			swMissedCallsOptions.Name = "swMissedCallsOptions";
			SubPages.Add(swMissedCallsOptions);

			imgLeftButton = SharedGraphics.DockCancel;
			imgRightButton = SharedGraphics.DockOK;
		}

		public override void Load() {
			// Load runs only once until UnloadPage; Update needs chkTitle, so Load must come
			// first.
			if (swMissedCallsOptions.Loaded) {
				return;
			}

			this.chkTitle = new CCheckbox();
			this.chkTitle.Text = Translations[3];

			swMissedCallsOptions.Loaded = true;

			Position();
		}


		public void Update(wMissedCalls _Owner) {
			Owner = _Owner;

			swMissedCallsOptions.MouseMoveTopLeft = new Point(0, 0);

			chkTitle.Checked = Owner.ShowTitle;
		}

		public override void Position() {
			if (!swMissedCallsOptions.Loaded) {
				return;
			}

			swMissedCallsOptions.Movable.Clear();

			// Landscape takes 60 pixels off the width and portrait takes 44 off the height, both
			// below the taskbar.
			if (AScale.IsLandscape) {
				swMissedCallsOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
			} else {
				swMissedCallsOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);
			}

			int ctrlWidth;
			ctrlWidth = swMissedCallsOptions.MovableRect.Width;

			// ----

			{ //pos group
				// Placed 7 pixels below the next free row; the spacer added after it marks the end
				// of the content.
				this.chkTitle.Top = swMissedCallsOptions.GetNextMovableY + 7;
				this.chkTitle.Width = ctrlWidth;
				swMissedCallsOptions.Movable.Add(this.chkTitle);
			}
			swMissedCallsOptions.Movable.Add(new CSpacer(swMissedCallsOptions.GetNextMovableY));
		}

		public override void LeftButton() {
			AControl.Owner.ShowPage(InfinityForm.frmM.LastPage, true);
		}

		public override void RightButton() {
			// Writes the choice to the bound widget, then, outside edit mode, asks the current
			// page to store its subpage.
			Owner.ShowTitle = chkTitle.Checked;

			LeftButton();
			if (!APlugin.EditMode) {
				InfinityForm.frmM.CurrentPage.StoreSubpage();
			}
		}


		/// <summary>
		/// Resets Loaded so that the next Load recreates chkTitle; until then, Update would find it
		/// null.
		/// </summary>
		public override void UnloadPage() {
			if (this.swMissedCallsOptions != null) {
				this.swMissedCallsOptions.Movable.Clear(true);
			}
			this.swMissedCallsOptions.Loaded = false;
			this.chkTitle = null;
		}
	}
}
