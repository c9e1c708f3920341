/*
 * A tappable checkbox drawn in two passes. DrawGfx blits one of two shared bitmaps, and DrawText
 * draws the label as lines stacked in equal bands. The first constructor builds both bitmaps by
 * alpha-blending skin PNGs onto the background color, then keeps them in static fields for every
 * later instance. A MouseUp toggles Checked when IsEnabled is set, and CheckedChanged fires only
 * on a real change. Setting Text refits the font and inserts line breaks, but only once Owner is
 * set, because measuring needs the owner's Graphics.
 */
using System;
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
	public class CCheckbox : AControl
	{
		/// <summary>
		/// Shared by all checkboxes and created lazily by the first constructor.
		/// </summary>
		public static GapiSurface ImgChecked = null;
		public static GapiSurface ImgNChecked = null;

		public event CheckedChangedHandler CheckedChanged = null;
		/// <summary>
		/// Static, so each new checkbox overwrites the brush used by all of them.
		/// </summary>
		private static Brush Color = ASkin.ForeColor;

		public CCheckbox()
		{
			fnt = new Font("Tahoma", 10, FontStyle.Regular);
			// Kept as the starting size for GetFontSize, so repeated refits start from the
			// original font instead of an already shrunk one.
			origFnt = (Font)fnt.Clone();
			
			Width = AScale.FullWidth;
			Height = 44;
			Left = 0;

			if (ImgChecked == null)
			{
				using (GapiRgbaSurface Srf = ASkin.PNGFromFile("controls\\checkbox_true"))
				{
					ImgChecked = new GapiSurface(AScale.Scale(36), AScale.Scale(36));
					// Filling with the background first bakes the PNG's transparency into an
					// opaque surface, which DrawGfx can then copy with a plain BltFast.
					ImgChecked.FillRect(ASkin.BGColor);
					GapiDrawNet.GDRect gdr = new GDRect(0, 0, AScale.Scale(36), AScale.Scale(36));
					ImgChecked.AlphaBlt(ref gdr, Srf);
				}
			}

			if (ImgNChecked == null)
			{
				using (GapiRgbaSurface Srf = ASkin.PNGFromFile("controls\\checkbox_false"))
				{
					ImgNChecked = new GapiSurface(AScale.Scale(36), AScale.Scale(36));
					ImgNChecked.FillRect(ASkin.BGColor);
					GapiDrawNet.GDRect gdr = new GDRect(0, 0, AScale.Scale(36), AScale.Scale(36));
					ImgNChecked.AlphaBlt(ref gdr, Srf);
				}
			}

			this.MouseUp += new MouseUpHandler(CCheckbox_MouseUp);
            Color = CustomColor.GetBrush("CCheckbox", ASkin.ForeColor);
		}

		void CCheckbox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			if (!IsEnabled) return;
			// Goes through the Checked setter so the change event fires.
			if (Checked) Checked = false;
			else Checked = true;
		}

		private void AChkBox_SizeChanged(object sender)
		{
			string s = Text.Replace("\n", " ");
			// Clearing Text and then setting it again reruns the wrap at the current size, after
			// line breaks have been flattened to spaces.
			Text = "";
			Text = s;
		}

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
				if (Owner == null)
				{
					return;
				}
				// The space excludes the 44 scaled pixels of the image column and 8 pixels of
				// vertical padding.
				fnt = SharedFunctions.GetFontSize(new Size(DWidth - AScale.Scale(44), DHeight - AScale.Scale(8)), text, origFnt);
				// "Lg" spans both an ascender and a descender, so its height is the height of one
				// line.
				int LineHeight = SharedFunctions.GetTextHeight(Owner.CreateGraphics(), "Lg", fnt, DWidth);
				// Wrapping runs only when the whole text is taller than one line.
				if (SharedFunctions.GetTextHeight(Owner.CreateGraphics(), text, fnt, DWidth - AScale.Scale(44)) > LineHeight)
				{
					string[] Words = text.Split(new char[] { ' ' });
					string Line = "";
					// Where the space before word i stands in text.
					int End = -1;
					// Greedy wrap. For "aa bb cc", End becomes 2 after "aa". If "aa bb" overflows,
					// the space at index 2 becomes '\n' and Line restarts at "bb". Swapping one
					// character for one keeps the later indices valid.
					for (int i = 0; i < Words.Length; i++)
					{
						string Candidate = "";
						if (i > 0)
						{
							Candidate = Line + string.Format(" {0}", Words[i]);
						}
						else
						{
							Candidate = Words[i];
						}
						if (SharedFunctions.GetTextHeight(Owner.CreateGraphics(), Candidate, fnt, DWidth - AScale.Scale(44)) > LineHeight)
						{
							// A first word that overflows on its own gets no break before it.
							if (i > 0)
								text = text.Remove(End, 1).Insert(End, "\n");
							Line = Words[i];
						}
						else
						{
							Line = Candidate;
						}
						End += 1 + Words[i].Length;
					}
				}
			}
		}

		private string text = "Checkbox";
		public bool IsChecked = false;
		public bool IsEnabled = true;

		public bool Checked
		{
			get
			{
				return IsChecked;
			}
			set
			{
				// Assigning the current value is a no-op and raises nothing.
				if (IsChecked != value)
				{
					IsChecked = value;
					if (CheckedChanged != null) CheckedChanged(this);
				}
			}
		}

		public override void DrawGfx(GapiSurface Surface, Point TopLeft)
		{
			if (IsChecked)
			{
				// The image sits 4 scaled pixels inside the control, shifted by TopLeft.
				if (ImgChecked != null) Surface.BltFast(DLeft + AScale.Scale(4) + TopLeft.X, DTop + AScale.Scale(4) + TopLeft.Y, ImgChecked);
			}
			else
			{
				if (ImgNChecked != null) Surface.BltFast(DLeft + AScale.Scale(4) + TopLeft.X, DTop + AScale.Scale(4) + TopLeft.Y, ImgNChecked);
			}
		}

		public override void DrawText(Graphics Gfx, Point TopLeft)
		{
			if (text == null) return;
			Rectangle rct = new Rectangle(DLeft + AScale.Scale(44) + TopLeft.X, DTop + AScale.Scale(4) + TopLeft.Y, DWidth - AScale.Scale(40) - AScale.Scale(4), DHeight - AScale.Scale(8));
			StringFormat navDrawFormat = new StringFormat();
			navDrawFormat.Alignment = StringAlignment.Near;
			navDrawFormat.LineAlignment = StringAlignment.Center;
			string[] strings = text.Split(new char[] { '\n' });
			// The height is split evenly among the lines using integer division, and each line is
			// centered vertically in its band.
			rct.Height /= strings.Length;
			int h = rct.Height;
			for (int i = 0; i < strings.Length; i++)
			{
				if (i > 0)
				{
					rct.Y += h;
				}
				Gfx.DrawString(strings[i], fnt, Color, rct, navDrawFormat);
			}
		}

		public Font fnt;
		private Font origFnt;

		public override void Dispose()
		{
		}
	}
};
