/*
 * Shows a grid of program and shortcut paths that are stored as ordered values under a "startmenu"
 * registry key, and lets the user launch, reorder, add and remove them. Load reads and sorts the
 * stored paths into CStartmenuItem controls, and Position lays those controls out in rows.
 * CacheStartmenu then calls each item's DoLoad to build its icon, and can pre-render the icon and
 * caption into one cached surface. A long tap toggles a shared edit mode in which taps do not
 * launch, dragging reorders the items, and Save rewrites the registry. The right button starts a
 * file-browser flow whose callbacks are told apart by the StartmenuMode counter.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using GapiDrawNet;

namespace Infinity
{
	/// <summary>
	/// Start-menu page that owns the single sub-page sStartmenu, whose Movable list holds the items
	/// in display and save order; most loops here treat the first null slot of that list as its
	/// end.
	/// </summary>
	public class pStartmenu:APage
	{
		/// <summary>
		/// One launchable entry, drawn as a shared button background with the program's icon
		/// centred on it and the name underneath. Its icon is built only when DoLoad runs.
		/// </summary>
		internal class CStartmenuItem : AControl
		{
			/// <summary>
			/// Shared by all items: true while one item is being dragged, so DrawGfx dims every
			/// item except the dragged one.
			/// </summary>
			public static bool DragMode = false;
			/// <summary>
			/// Shared by all items: when true, tapping an item does not launch it, and DrawGfx
			/// tints the button area.
			/// </summary>
			public static bool EditMode = false;
			static Font Font = new Font("Tahoma", 8, FontStyle.Regular);
			public bool IsDragged = false;
			public bool IsFolder = false;
			/// <summary>
			/// When caching is enabled, Cached is a DWidth by DHeight surface that already holds
			/// the button, the icon and the name. CachedReady is set only after that surface is
			/// fully drawn.
			/// </summary>
			public GapiSurface Cached = null;
			public bool CachedReady = false;
			static GapiSurface NoIcon = null;
			public static GapiSurface Button = null;
			public GapiSurface Icon = null;
			public GapiRgbaSurface AlphaIcon = null;
			static bool IsLoadThread = false;

			Thread LoadThread;

			public int IWidth = 0;

			/// <summary>
			/// For a path ending in .lnk, returns the last folder plus the file name without
			/// ".lnk". For example, "\Windows\Start Menu\Games\Solitaire.lnk" gives
			/// "Games\Solitaire". If the substring search throws, it falls back to Name.
			/// </summary>
			string RegistryName
			{
				get
				{
					if (Program.ToLower().EndsWith(".lnk"))
					{
						try
						{
							string Temp = Program.Substring(Program.LastIndexOf("\\", 
								Program.LastIndexOf("\\") - 1) + 1);
							Temp = Temp.Replace(".lnk", "");
							return Temp;
						}
						catch
						{ 
							return Name;
						}
					}
					else
						return Name;
				}
			}

			/// <summary>
			/// Builds this item's graphics, and is safe to call repeatedly because of the two early
			/// returns. With caching on, it returns once Cached is ready. With caching off, it
			/// returns once either icon exists.
			/// </summary>
			public void DoLoad()
			{
				if (Variables.Startmenu_Cache && Cached != null && CachedReady == true)
					return;

				if (Variables.Startmenu_Cache == false && (AlphaIcon != null || Icon != null))
					return;

				// First choice of icon is a PNG whose path is in the "Icon" value of the shell
				// StartInfo key for this shortcut. The key is tried under RegistryName first, then
				// under Name.
				if (AlphaIcon == null)
				{
					RegistryKey Reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Security\\Shell\\StartInfo\\Start\\" + RegistryName + ".lnk", false);

					if (Reg == null)
						Reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Security\\Shell\\StartInfo\\Start\\" + Name + ".lnk", false);

					if (Reg != null)
					{
						string Temp = (string)Reg.GetValue("Icon", "");
						if (File.Exists(Temp))
						{
							try
							{
								AlphaIcon = ASkin.PNGFromFile(Temp);
							}
							catch
							{
								AlphaIcon = null;
							}
						}
						Reg.Close();
					}
				}

				if (Variables.Startmenu_Cache)
				{
					// Composes the icon onto a copy of the button, inside a Scale(45) square
					// centred on it. At scale 1 with a 54-pixel button, the square runs from
					// 27-22=5 to 27+22=49. The alpha PNG is then released because only the
					// composed Icon is kept.
					if (AlphaIcon != null)
					{
						Icon = new GapiSurface(Button.Width, Button.Height);
						Icon.BltFast(0, 0, Button);
						GDRect Rect = new GDRect(Button.Width / 2 - (AScale.Scale(45) / 2), Button.Height / 2 - (AScale.Scale(45) / 2),
							Button.Width / 2 + (AScale.Scale(45) / 2), Button.Height / 2 + (AScale.Scale(45) / 2));
						Icon.AlphaBlt(ref Rect, AlphaIcon);

						AlphaIcon.Dispose();
						AlphaIcon = null;
					}
					else
					{
						// Falls back to the program's own icon, blitted with source colour keying.
						// If no icon can be read, a copy of the shared NoIcon surface is used
						// instead.
						using (GapiSurface TempIcon = ASkin.IconFromFile(Program))
						{
							Icon = new GapiSurface(Button.Width, Button.Height);
							if (TempIcon != null)
							{
								Icon.BltFast(0, 0, Button);
								BltFX FX = new BltFX();
								Icon.Blt(new GDRect(Button.Width / 2 - (AScale.Scale(45) / 2), Button.Height / 2 - (AScale.Scale(45) / 2),
									Button.Width / 2 + (AScale.Scale(45) / 2), Button.Height / 2 + (AScale.Scale(45) / 2)), TempIcon,
									new GDRect(0, 0, TempIcon.Width, TempIcon.Height), BltOptions.KeySource, ref FX);
							}
							else
							{
								Icon.BltFast(0, 0, NoIcon);
							}
						}
					}
				}
				else
					if (AlphaIcon == null)
					{
						Icon = ASkin.IconFromFile(Program);
						if (Icon == null)
						{
							Icon = ASkin.PNG8FromFile(@"filebrowser\noicon");
						}
					}

				// Renders the composed icon at the top centre and the name below the 54-pixel
				// button area into Cached. It then disposes Icon, so that with caching only Cached
				// stays alive.
				if (Variables.Startmenu_Cache)
				{
					CachedReady = false;
					if (Cached != null)
					{
						Cached.Dispose();
						Cached = null;
					}
					// DWidth and DHeight must already be valid here, so items are positioned
					// before CacheStartmenu calls DoLoad.
					Cached = new GapiSurface(DWidth, DHeight);
					Cached.FillRect(ASkin.BGColor);
					Cached.BltFast(DWidth / 2 - Icon.Width / 2, 0, Icon);

					IntPtr DC = Cached.GetDC();
					using (Graphics Gfx = Graphics.FromHdc(DC))
					{
						Rectangle Rect = new Rectangle(AScale.Scale(5), AScale.Scale(54), DWidth - AScale.Scale(10), DHeight - AScale.Scale(54));
						StringFormat SF = new StringFormat();
						SF.Alignment = StringAlignment.Center;
						SF.LineAlignment = StringAlignment.Near;

						Gfx.DrawString(Name, Font, ASkin.ForeColor, Rect, SF);

					}
					Cached.ReleaseDC(DC);

					if (Icon != null)
					{
						Icon.Dispose();
						Icon = null;
					}

					CachedReady = true;
				}
				IsLoadThread = false;
				// Errors from the repaint request are swallowed, so a missing or closing owner
				// does not break the load loop.
				try { Owner.DoInvalidate(); }
				catch { }
			}

			public string Program = "";

			/// <summary>
			/// IWidth is still 0 here, so it is always set to Scale(45). The first item constructed
			/// also builds the static Button and NoIcon surfaces that all items share.
			/// </summary>
			public CStartmenuItem()
			{
				if (IWidth < 1)
					IWidth = AScale.Scale(45);

				if (Button == null)
				{
					using (GapiRgbaSurface Temp = ASkin.PNGFromFile(@"startmenu\button"))
					{
						// The button is Scale(54) square, filled with the background colour first
						// so the alpha-blended PNG lands on the skin's colour.
						Button = new GapiSurface(AScale.Scale(54), AScale.Scale(54));
						Button.FillRect(ASkin.BGColor);
						GDRect Rect = new GDRect(0, 0, AScale.Scale(54), AScale.Scale(54));
						if (Temp != null)
							Button.AlphaBlt(ref Rect, Temp);
					}
				}
				if (NoIcon == null)
				{
					using (GapiSurface Temp = ASkin.PNG8FromFile(@"filebrowser\noicon"))
					{
						NoIcon = new GapiSurface(Button.Width, Button.Height);
						if (Button != null)
							NoIcon.BltFast(0, 0, Button);
						if (Temp != null && Button != null)
							NoIcon.BltFast(Button.Width / 2 - AScale.Scale(45) / 2, Button.Height / 2 - AScale.Scale(45) / 2, Temp);
					}
				}

				// These sizes are not scaled, and Position uses them directly to compute the
				// column count, for example 240 / 80 = 3 columns.
				Width = 80;
				Height = 86;
			}

			/// <summary>
			/// Stores the path and derives the display name from the file name with ".lnk" removed.
			/// IsFolder is true only when the path is an existing directory.
			/// </summary>
			public void Load(string s)
			{
				if (Directory.Exists(s))
					IsFolder = true;
				else
					IsFolder = false;
				Program = s;
				Name = Path.GetFileName(s).Replace(".lnk", "");
			}

			/// <summary>
			/// Frees only this item's own surfaces; the static Button and NoIcon are shared by all
			/// items and left alone.
			/// </summary>
			public override void Dispose()
			{
				if (Icon != null)
				{
					Icon.Dispose();
					Icon = null;
				}

				if (AlphaIcon != null)
				{
					AlphaIcon.Dispose();
					AlphaIcon = null;
				}

				if (Cached != null)
				{
					Cached.Dispose();
					Cached = null;
				}

			}

			/// <summary>
			/// Blits Cached when it is ready. Otherwise it draws the button centred horizontally,
			/// then the alpha icon, the keyed icon or NoIcon, in that order of preference, inside
			/// the same Scale(45) square DoLoad uses.
			/// </summary>
			public override void DrawGfx(GapiSurface Surface, Point TopLeft)
			{
				if (Cached != null && CachedReady)
					Surface.BltFast(DLeft + TopLeft.X,
									DTop + TopLeft.Y, Cached);
				else
				{
					if (AlphaIcon != null)
					{
						Surface.BltFast(DLeft + DWidth / 2 - Button.Width / 2 + TopLeft.X,
										DTop + TopLeft.Y, Button);

						GDRect Rect = new GDRect(DLeft + TopLeft.X + DWidth / 2 - (AScale.Scale(45) / 2), DTop + TopLeft.Y + Button.Height / 2 - (AScale.Scale(45) / 2),
							DLeft + TopLeft.X + DWidth / 2 + (AScale.Scale(45) / 2), DTop + TopLeft.Y + Button.Height / 2 + (AScale.Scale(45) / 2));
						Surface.AlphaBlt(ref Rect, AlphaIcon);
					}
					else
						if (Icon != null)
						{
							Surface.BltFast(DLeft + DWidth / 2 - Button.Width / 2 + TopLeft.X,
											DTop + TopLeft.Y, Button);

							BltFX FX = new BltFX();
							Surface.Blt(new GDRect(DLeft + TopLeft.X + DWidth / 2 - (AScale.Scale(45) / 2), DTop + TopLeft.Y + Button.Height / 2 - (AScale.Scale(45) / 2),
								DLeft + TopLeft.X + DWidth / 2 + (AScale.Scale(45) / 2), DTop + TopLeft.Y + Button.Height / 2 + (AScale.Scale(45) / 2)),
								Icon, new GDRect(0, 0, Icon.Width, Icon.Height), BltOptions.KeySource, ref FX);
						}
						else
							if (NoIcon != null)
								Surface.BltFast(DLeft + DWidth / 2 - NoIcon.Width / 2 + TopLeft.X,
												DTop + TopLeft.Y, NoIcon);
				}

				// Overlays the button area with half-transparent EditColor in edit mode. While a
				// drag is in progress it instead dims every item except the dragged one with
				// half-transparent background colour.
				if (EditMode && !DragMode)
				{
					Color Color = ASkin.EditColor;
					Color = Color.WithAlpha (128);
					Surface.FillRect(new Rectangle(DLeft + DWidth / 2 - Button.Width / 2 + TopLeft.X,
												DTop + TopLeft.Y, Button.Width, Button.Height), Color);
				}
				else
					if (DragMode && !IsDragged)
					{
						Color Color = ASkin.BGColor;
						Color = Color.WithAlpha (128);
						Surface.FillRect(new Rectangle(DLeft + DWidth / 2 - Button.Width / 2 + TopLeft.X,
												DTop + TopLeft.Y, Button.Width, Button.Height), Color);
					}
			}

			/// <summary>
			/// The cached surface already contains the name, so text is drawn here only when no
			/// cache is ready. It goes in the same rectangle, below the 54-pixel button and inset 5
			/// pixels on each side.
			/// </summary>
			public override void DrawText(Graphics Gfx, Point TopLeft)
			{
				if (Cached != null && CachedReady == true)
					return;

				Rectangle Rect = new Rectangle(DLeft + TopLeft.X + AScale.Scale(5), DTop + AScale.Scale(54) + TopLeft.Y, DWidth - AScale.Scale(10), DBottom - DTop - AScale.Scale(54));
				StringFormat SF = new StringFormat();
				SF.Alignment = StringAlignment.Center;
				SF.LineAlignment = StringAlignment.Near;

				Gfx.DrawString(Name, Font, ASkin.ForeColor, Rect, SF);

			}
		}

		/// <summary>
		/// Set to false just before a program is launched from this page.
		/// </summary>
		public static bool IsActive = false;

		static GapiRgbaSurface DockLeftAdd;

		static pOptions pOptions;

		int _StartmenuMode = 0;
		/// <summary>
		/// Counts the steps of the file-browser flow: 0 idle, 1 after a browse returns or the
		/// selection dialogue opens, 2 when the selection returns. Out-of-range values wrap, so -1
		/// becomes 2 and 3 becomes 0.
		/// </summary>
		int StartmenuMode
		{
			get
			{
				return _StartmenuMode;
			}
			set
			{
				_StartmenuMode = value;
				if (_StartmenuMode < 0)
					StartmenuMode = 2;
				if (StartmenuMode > 2)
					StartmenuMode = 0;
			}
		}

		public ASubPage sStartmenu = new ASubPage();

		public pStartmenu()
		{
			Name = "pStartmenu";

			sStartmenu.Name = "sStartmenu";

			SubPages.Add(sStartmenu);

			imgRightButton = ASkin.PNGFromFile(@"startmenu\dock_right");
			imgLeftButton = ASkin.PNGFromFile(@"startmenu\dock_left");

			if (DockLeftAdd == null)
			{
				DockLeftAdd = ASkin.PNGFromFile(@"startmenu\dock_left_add");
			}
		}

		/// <summary>
		/// Toggles the shared item edit mode and mirrors it into the page's own EditMode.
		/// </summary>
		public override void LongTap()
		{
			pStartmenu.CStartmenuItem.EditMode = !pStartmenu.CStartmenuItem.EditMode;
			this.EditMode = pStartmenu.CStartmenuItem.EditMode;
			Owner.DoInvalidate();
		}

		/// <summary>
		/// Removes items whose path no longer passes File.Exists, then re-lays out the grid only if
		/// something was removed.
		/// </summary>
		public void Check()
		{
            if (sStartmenu.Movable.Count > 0)
			{
				ArrayList Remove = new ArrayList();
				for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
				{
					AControl C = sStartmenu.Movable.List[j];
					if (C == null)
						break;
					if (C is pStartmenu.CStartmenuItem)
					{
						if (!File.Exists(((pStartmenu.CStartmenuItem)C).Program))
							Remove.Add(C);
					}
				}

				if (Remove.Count > 0)
				{
					foreach (AControl C in Remove)
					{
						sStartmenu.Movable.Remove(C);
					}
					Remove.Clear();
					Position();
				}
			}
		}

		/// <summary>
		/// Runs once until sStartmenu.Loaded is reset. It disposes any existing controls, then
		/// rebuilds the list from the stored paths and skips paths whose files are gone.
		/// </summary>
		public override void Load()
		{
			if (sStartmenu.Loaded)
				return;

			for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
			{
				AControl C = sStartmenu.Movable.List[j];
				if (C != null)
					C.Dispose();
			}
			sStartmenu.Movable.Clear(true);

			RegistryKey Reg = Functions.RegKeyRead().OpenSubKey("startmenu");
			if (Reg != null)
			{
				ArrayList Items = new ArrayList();
				foreach (string S in Reg.GetValueNames())
				{
					Items.Add(S);
				}
				// Value names are sorted as strings. Because Save writes zero-padded names such as
				// "009" and "010", the sort restores the saved order.
				Items.Sort();

				foreach (string S in Items)
				{
					string FileName = (string)Reg.GetValue(S);

					if (File.Exists(FileName))
					{
						CStartmenuItem Item = new CStartmenuItem();
						Item.Load(FileName);
						Item.MouseUp += new MouseUpHandler(CStartmenuItem_MouseUp);

						sStartmenu.Movable.Add(Item);
					}
				}

				Reg.Close();
			}

			sStartmenu.Loaded = true;

			Position();
		}

		/// <summary>
		/// The landscape layout leaves 60 pixels on the right, and the portrait layout leaves 34
		/// pixels at the bottom. Items then flow left to right and wrap into rows.
		/// </summary>
		public override void Position()
		{
			if (!sStartmenu.Loaded)
				return;

			if (AScale.IsLandscape)
				sStartmenu.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, 
					AScale.FullHeight - ASkin.TaskbarHeight);
			else
				sStartmenu.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, 
					AScale.FullHeight - ASkin.TaskbarHeight - 34);

			int iCount = 0;
			int iTop = sStartmenu.MovableRect.Top + 8;
			for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
			{
				AControl C = sStartmenu.Movable.List[j];
				if (C == null)
					return;
				// Example: with a 240-wide rect and 80-wide items, there are 3 columns. Items 0, 1
				// and 2 get Left 0, 80 and 160, and the row moves down after every third item. A
				// CSpacer is pushed 86 pixels lower and never advances the row.
				int Columns =  (int)((double)sStartmenu.MovableRect.Width / C.Width);
				C.Top = iTop;
				C.Left = (iCount % Columns) * C.Width;
				iCount++;
				if (C is CSpacer)
					C.Top += 86;
				else if (iCount % Columns == 0)
				{
					iTop += C.Height;
				}
			}
		}

		/// <summary>
		/// Deletes every existing value under "startmenu" (creating the key if needed) and writes
		/// one value per item in list order. The value name is the index formatted "000", so item
		/// 12 is stored as "012".
		/// </summary>
		public void Save()
		{
			RegistryKey Reg = Functions.RegKeyStore();

			if (Reg != null)
			{
				RegistryKey MenuKey = Reg.OpenSubKey("startmenu", true);
				if (MenuKey == null)
				{
					MenuKey = Reg.CreateSubKey("startmenu");
					Reg.Flush();
				}

				foreach (string S in MenuKey.GetValueNames())
				{
                    MenuKey.DeleteValue(S, false);
				}

				MenuKey.Flush();

				for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
				{
					AControl C = sStartmenu.Movable.List[j];
					if (C == null || !(C is pStartmenu.CStartmenuItem))
						break;
					MenuKey.SetValue(j.ToString("000"), ((CStartmenuItem)C).Program);
					MenuKey.Flush();
				}

				MenuKey.Flush();
				MenuKey.Close();
				Reg.Close();
			}
		}

		/// <summary>
		/// Creates the options page and adds it to the form only on first use; every press reloads
		/// it and shows it.
		/// </summary>
		public override void LeftButton()
		{
			if (pOptions == null)
			{
				pOptions = new pOptions();
				InfinityForm.frmM.Pages.Add(pOptions);
			}
			pOptions.Load();
			Owner.ShowPage(InfinityForm.frmM.PageID("pOptions"), 0);
		}

		/// <summary>
		/// Resets the flow to mode 0, so the file browser's return increments it to 1 (browse and
		/// launch). The second callback, ChangeList, switches to the selection dialogue instead.
		/// </summary>
		public override void RightButton()
		{
			StartmenuMode = 0;
			pStartmenu.CStartmenuItem.EditMode = false;
			this.EditMode = false;
			FileBrowser.Show(new pFilebrowser.Delegate(ReturnFileBrowser), false, null,
				SharedGraphics.DockBack, DockLeftAdd,
				new pFilebrowser.Delegate(ChangeList), 
				new string[] { });
		}

		/// <summary>
		/// Starts a drag only for start-menu items, and only after the pointer moves at least
		/// Scale(10) in either direction. For example, DiffX -12 and DiffY 3 at scale 1 starts one.
		/// The dragged item is moved to the end of the list.
		/// </summary>
		public override bool DragNDrop(int DiffX, int DiffY, bool IsDragged, AControl DraggedControl)
		{
			if (DraggedControl == null)
				return false;

			if (!(DraggedControl is pStartmenu.CStartmenuItem))
				return false;

			if (IsDragged)
				return true;

			if (DiffX < 0)
				DiffX *= -1;
			if (DiffY < 0)
				DiffY *= -1;
			if (DiffX >= AScale.Scale(10) || DiffY >= AScale.Scale(10))
			{
				pStartmenu.CStartmenuItem.DragMode = true;
				((pStartmenu.CStartmenuItem)DraggedControl).IsDragged = true;
				sStartmenu.Movable.Remove(DraggedControl, false);
				sStartmenu.Movable.Add(DraggedControl);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Finishes a drag by reinserting the item before the first other item that is in the same
		/// row and not left of it by more than Scale(15), or that starts in a lower row. If none
		/// matches, it stays at the end. The new order is saved at once.
		/// </summary>
		public override void DragNDropOver(AControl DroppedControl)
		{
			if (DroppedControl == null)
				return;
			if (!(DroppedControl is pStartmenu.CStartmenuItem))
				return;
			if (!((pStartmenu.CStartmenuItem)DroppedControl).IsDragged)
				return;
			((pStartmenu.CStartmenuItem)DroppedControl).IsDragged = false;
			pStartmenu.CStartmenuItem.DragMode = false;

			for (int j = 0; j < sStartmenu.Movable.Count; j++)
			{
				AControl C = sStartmenu.Movable.List[j];
				if (C == null || C is CSpacer)
					break;
				if (C != DroppedControl)
				{
					// The row test uses the dropped item's vertical middle. For example, a drop at
					// Top 120 with Height 86 gives 163, which matches an item spanning 100 to 186
					// whose Left + 15 is not less than the drop's Left.
					if (C.Left + AScale.Scale(15) >= DroppedControl.Left
						&& C.Top <= DroppedControl.Top + DroppedControl.Height / 2
						&& C.Bottom >= DroppedControl.Top + DroppedControl.Height / 2)
					{
						sStartmenu.Movable.Remove(DroppedControl, false);
						sStartmenu.Movable.InsertAt(j, DroppedControl);
						break;
					}
					else
						if (C.Top >= DroppedControl.Top + DroppedControl.Height / 2)
						{
							sStartmenu.Movable.Remove(DroppedControl, false);
							sStartmenu.Movable.InsertAt(j, DroppedControl);
							break;
						}

				}
			}

			Save();

			// Re-lays out the grid in the new order using the same column arithmetic as Position,
			// but without any spacer offset.
			int iCount = 0;
			int iTop = sStartmenu.MovableRect.Top + 8;
			for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
			{
				AControl C = sStartmenu.Movable.List[j];
				if (C == null)
					break;
				int Columns = (int)((double)sStartmenu.MovableRect.Width / C.Width);
				C.Top = iTop;
				C.Left = (iCount % Columns) * C.Width;
				iCount++;
				if (iCount % Columns == 0)
				{
					iTop += C.Height;
				}
			}

			Owner.DoInvalidate();
		}

		/// <summary>
		/// First checks whether any item still lacks its graphics, and returns without showing the
		/// loading bar if none does. Otherwise it calls DoLoad on every item, whose own checks skip
		/// finished ones, and steps the bar once per item.
		/// </summary>
		public void CacheStartmenu()
		{
			if (sStartmenu.Movable.Count > 0)
			{
				bool Load = false;
				for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
				{
					AControl C = sStartmenu.Movable.List[j];
					if (C == null)
						break;

					if (!(C is pStartmenu.CStartmenuItem))
						break;
					if (Variables.Startmenu_Cache)
					{
						if (((pStartmenu.CStartmenuItem)C).CachedReady && ((pStartmenu.CStartmenuItem)C).Cached != null)
							continue;
						else
						{
							Load = true;
							break;
						}
					}
					else
						if (((pStartmenu.CStartmenuItem)C).AlphaIcon == null && ((pStartmenu.CStartmenuItem)C).Icon == null)
						{
							Load = true;
							break;
						}
				}

				if (!Load)
					return;

				Owner.ShowLoadingBar(sStartmenu.Movable.Count);

				for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
				{
					AControl C = sStartmenu.Movable.List[j];
					if (C == null)
						break;
					if (!(C is pStartmenu.CStartmenuItem))
						break;
					((CStartmenuItem)C).DoLoad();

					InfinityForm.LoadingBar.Value += 1;
				}
				InfinityForm.LoadingBar.Visible = false;
			}
		}

		/// <summary>
		/// Outside edit mode, a tap launches the item's path and switches to the desktop if the
		/// start menu is still the current page. Launch errors are swallowed.
		/// </summary>
		void CStartmenuItem_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			CStartmenuItem Item = (CStartmenuItem)sender;

			if (!pStartmenu.CStartmenuItem.EditMode)
			{
				try
				{
					pStartmenu.IsActive = false;
					SharedFunctions.Launch(Item.Program, "");
					if (InfinityForm.frmM.CurrentPage.Name == "pStartmenu")
						Owner.ShowPage(InfinityForm.frmM.PageID("pDesktop"), false);
				}
				catch { }
			}
		}

		/// <summary>
		/// Sets mode 1 and opens the file browser with the current item paths, so its return,
		/// counted by ReturnFileBrowser, lands in mode 2.
		/// </summary>
		public void ShowSelectionDialogue()
		{
			StartmenuMode = 1;
			ArrayList Files = new ArrayList();
			for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
			{
				AControl C = sStartmenu.Movable.List[j];
				if (C == null || !(C is pStartmenu.CStartmenuItem))
					break;
				Files.Add(((CStartmenuItem)C).Program);
			}
			FileBrowser.Show(new pFilebrowser.Delegate(ReturnFileBrowser), true, Files,
				SharedGraphics.DockOK, SharedGraphics.DockCancel,
				new pFilebrowser.Delegate(ReturnFileBrowser),
				new string[] { });
		}

		/// <summary>
		/// Ignores its arguments; it only moves the flow from browsing to the selection dialogue.
		/// </summary>
		public void ChangeList(string[] Files, bool Changed)
		{
			ShowSelectionDialogue();
		}

		/// <summary>
		/// The mode is incremented first, so the result depends on how the browser was opened. Mode
		/// 1 (opened from RightButton) launches a single chosen file. Mode 2 (opened from the
		/// selection dialogue) makes the list match the chosen paths.
		/// </summary>
		public void ReturnFileBrowser(string[] Files, bool Changed)
		{
			StartmenuMode++;

			if (StartmenuMode == 1)
			{
				// An empty result cancels the browse: the icons are rebuilt if needed, the start
				// menu is shown again and the flow returns to idle.
				if (Files.Length < 1)
				{
					CacheStartmenu();
					Owner.ShowPage(InfinityForm.frmM.PageID("pStartmenu"), 0);
					StartmenuMode = 0;
					return;
				}

				try
				{

					if (Files.Length == 1)
					{
						pStartmenu.IsActive = false;
						SharedFunctions.Launch(Files[0], "");
						if (InfinityForm.frmM.CurrentPage.Name == "pFilebrowser")
							Owner.ShowPage(InfinityForm.frmM.PageID("pDesktop"), false);
					}
				}
				catch { }
			}
			else
				if (StartmenuMode == 2)
				{
					if (Changed)
					{
						foreach (string S in Files)
						{
							// Only paths not yet in the list are added.
							bool Exists = false;
							for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
							{
								AControl C = sStartmenu.Movable.List[j];
								if (C == null)
									break;
								if (!(C is pStartmenu.CStartmenuItem))
									break;
								if (((pStartmenu.CStartmenuItem)C).Program == S)
								{
									Exists = true;
									break;
								}
							}

							if (!Exists)
							{
								CStartmenuItem Item = new CStartmenuItem();
								Item.Load(S);
								Item.MouseUp += new MouseUpHandler(CStartmenuItem_MouseUp);
								sStartmenu.Movable.Add(Item);
							}
						}

						// Removes every item whose path is not among the selected files, so the
						// list ends up matching the selection.
						for (int j = sStartmenu.Movable.List.Length - 1; j >= 0; j--)
						{
							AControl C = sStartmenu.Movable.List[j];
							if (C != null && C is pStartmenu.CStartmenuItem)
							{
								bool DoRemove = true;
								foreach (string S in Files)
								{
									if (((pStartmenu.CStartmenuItem)C).Program == S)
									{
										DoRemove = false;
										break;
									}
								}
								if (DoRemove)
									sStartmenu.Movable.Remove(C);
							}
						}

						int iCount = 0;
						int iTop = sStartmenu.MovableRect.Top + 8;
						for (int j = 0; j < sStartmenu.Movable.List.Length; j++)
						{
							AControl C = sStartmenu.Movable.List[j];
							if (C == null)
								break;
							int Columns = (int)((double)sStartmenu.MovableRect.Width / C.Width);
							C.Top = iTop;
							if (C is CSpacer)
								C.Top += 86;
							C.Left = (iCount % Columns) * C.Width;
							iCount++;
							if (iCount % Columns == 0)
							{
								iTop += C.Height;
							}

						}
					}
					// The icons are built before the page is shown. Save is then called on the
					// page that is now current, and the mode is reset to idle.
					CacheStartmenu();

					Owner.ShowPage(InfinityForm.frmM.PageID("pStartmenu"), 0);

					((pStartmenu)InfinityForm.frmM.CurrentPage).Save();

					StartmenuMode = 0;					
				}
		}

	}
}
