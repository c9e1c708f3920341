/*
 * Draws the dock bar behind the current page, choosing a translucent or solid skin image and the
 * horizontal or vertical variant by its shape. It then draws the page's left and right softkey
 * images at positions taken from the skin. The images are static, so every instance shares them
 * and the constructor loads only those not yet loaded.
 */
using System.Drawing;
using GapiDrawNet;

namespace Infinity {
	public class CDock : AControl {
		public const bool SolidTaskbar = true;

		public CDock() {
			Name = "CDock";

			if (Background == null) {
				Background = ASkin.PNGFromFile(@"main\dock");
			}
			if (SolidBackground == null) {
				SolidBackground = ASkin.PNGFromFile(@"main\dock_solid");
			}
			// A taskbar height of 18 selects the "_s_" variants of the vertical images.
			if (ASkin.TaskbarHeight == 18) {
				if (Background_L == null) {
					Background_L = ASkin.PNGFromFile(@"main\dock_s_l");
				}
				if (SolidBackground_L == null) {
					SolidBackground_L = ASkin.PNGFromFile(@"main\dock_s_solid_l");
				}
			} else {
				if (Background_L == null) {
					Background_L = ASkin.PNGFromFile(@"main\dock_l");
				}
				if (SolidBackground_L == null) {
					SolidBackground_L = ASkin.PNGFromFile(@"main\dock_solid_l");
				}
			}
		}

		public override void DrawGfx(GapiSurface Surface, Point TopLeft) {
			// Translucent images are used on the desktop and on the lockscreen in edit mode; every
			// other page, including the lockscreen outside edit mode, gets the solid ones.
			APage CurPage = InfinityForm.frmM.CurrentPage;

			//Background
			if (Background != null && (CurPage.Name == "pDesktop" || (CurPage.Name == "pLockscreen" && pLockscreen.EditMode))) {
				GDRect Rect = GDRect;
				// A dock at least as wide as it is tall is horizontal; otherwise the _L images are
				// used.
				if (Width >= Height) {
					Surface.AlphaBlt(ref Rect, Background);
				}
				else {
					Surface.AlphaBlt(ref Rect, Background_L);
				}
			} else if (SolidBackground != null && CurPage.Name != "pDesktop") {
				GDRect Rect = GDRect;
				if (Width >= Height) {
					Surface.AlphaBlt(ref Rect, SolidBackground);
				} else {
					Surface.AlphaBlt(ref Rect, SolidBackground_L);
				}
			}

			//Кнопки
			//Левая
			if (CurPage.imgLeftButton != null) {
				if (Width >= Height) {
					// Each button is a 45 by 45 square in unscaled skin units, placed from the
					// skin point and scaled as a whole.
					GDRect Rect = new GDRect(
						DLeft + AScale.Scale(ASkin.LeftSoftkey.X), DTop + AScale.Scale(ASkin.LeftSoftkey.Y),
						DLeft + AScale.Scale(ASkin.LeftSoftkey.X + 45), DTop + AScale.Scale(ASkin.LeftSoftkey.Y + 45)
					);
					Surface.AlphaBlt(ref Rect, CurPage.imgLeftButton);
				} else {
					// In the vertical dock the X offset is counted leftward from the right edge,
					// so X = 50 gives a square from DRight - Scale(50) to DRight - Scale(5).
					GDRect Rect = new GDRect(
						DRight - AScale.Scale(ASkin.TopSoftkey.X), DTop + AScale.Scale(ASkin.TopSoftkey.Y),
						DRight - AScale.Scale(ASkin.TopSoftkey.X - 45), DTop + AScale.Scale(ASkin.TopSoftkey.Y + 45)
					);
					Surface.AlphaBlt(ref Rect, CurPage.imgLeftButton);
				}
			}

			//Правая
			if (CurPage.imgRightButton != null) {
				if (Width >= Height) {
					GDRect Rect = new GDRect(
						DRight - AScale.Scale(ASkin.RightSoftkey.X), DTop + AScale.Scale(ASkin.RightSoftkey.Y),
						DRight - AScale.Scale(ASkin.RightSoftkey.X - 45), DTop + AScale.Scale(ASkin.RightSoftkey.Y + 45)
					);
					Surface.AlphaBlt(ref Rect, CurPage.imgRightButton);
				} else {
					// Both offsets here are counted back from the bottom-right corner, which
					// anchors the button to the foot of the vertical dock.
					GDRect Rect = new GDRect(
						DRight - AScale.Scale(ASkin.BottomSoftkey.X), DBottom - AScale.Scale(ASkin.BottomSoftkey.Y),
						DRight - AScale.Scale(ASkin.BottomSoftkey.X - 45), DBottom - AScale.Scale(ASkin.BottomSoftkey.Y - 45)
					);
					Surface.AlphaBlt(ref Rect, CurPage.imgRightButton);
				}
			}
		}

		/// <summary>
		/// The dock draws no text.
		/// </summary>
		public override void DrawText(Graphics Gfx, Point TopLeft) {
		}

		public override void Dispose() {
			if (Background != null) {
				Background.Dispose();
				Background = null;
			}
		}

		private static GapiRgbaSurface Background;
		private static GapiRgbaSurface SolidBackground;
		private static GapiRgbaSurface Background_L;
		private static GapiRgbaSurface SolidBackground_L;
	}
}
