/*
 * Draws a skinned text box frame on a GapiDraw surface and places a borderless Windows Forms
 * TextBox over it, which does the actual editing. Edits in that control copy its text into _Text
 * and raise this control's TextChanged. Focus changes come from MouseUp and the Focused setter,
 * which notify the Owner's handlers wired in the constructor. DrawGfx moves the edit control and
 * draws the frame on each pass, while DrawText paints the text, masked when PasswortChar is set,
 * only while unfocused. The four frame images and the colours are static, so all instances share
 * them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GapiDrawNet;
using System.Runtime.CompilerServices;

namespace Infinity
{
	/// <summary>
	/// Skinned text box control that places an edit control over its drawn frame.
	/// </summary>
	public class CTextbox : Infinity.AControl
	{
		/// <summary>
		/// Static and reassigned by every constructor, so the most recently created text box sets
		/// the fill colour for all of them.
		/// </summary>
		private static Color BackgroundColor = System.Drawing.Color.White;
		private static Color ForegroundColor = System.Drawing.Color.Black;
		private bool _MultiLine;

		/// <summary>
		/// Determines whether this object is multilined
		/// </summary>
		public bool MultiLine
		{
			get
			{
				return _MultiLine;
			}
			set
			{
				// The field is always stored, but the edit control's Multiline is only touched
				// when it differs.
				_MultiLine = value;
				// Only Change the TextBox's multiline it's allready been created
				if(TextBox != null)
					if(TextBox.Multiline != _MultiLine)
						TextBox.Multiline = _MultiLine;
			}
		}

		/// <summary>
		/// Text string
		/// </summary>
        public string _Text = "";
        public bool focused = false;
		/// <summary>
		/// SolidBrush instance
		/// </summary>
		static Brush Color = Infinity.ASkin.ForeColor;
		static Brush ColorUnselected = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, 100, 100));
		/// <summary>
		/// Font instance
		/// </summary>
		public Font Font = new Font("Tahoma", 9f, FontStyle.Regular);

		/// <summary>
		/// A non-blank string masks the drawn text; a whitespace-only value counts as none because
		/// DrawText trims it first.
		/// </summary>
		public string PasswortChar = "";
		/// <summary>
		/// -1 means no cursor position; the Focused setter resets it to -1 when focus is lost.
		/// </summary>
		public int CursorPos = -1;

        private bool movable = false;

        /// <summary>
        /// When its width or height is below 1, the edit control follows the control's own DLeft,
        /// DTop, DWidth and DHeight instead.
        /// </summary>
        public Rectangle TextBoxRect = new Rectangle();
		public TextBox TextBox;

		private GotFocusHandler gotFocusHandler;
		private LostFocusHandler lostFocusHandler;
		private TextChangedHandler textChangedHandler;

		/// <summary>
		/// Creates the text box and its edit control
		/// </summary>
		public CTextbox()
		{
			// Create the private edit control
			TextBox = new TextBox();
			TextBox.Font = Font;
			TextBox.Location = new Point(DLeft, DTop);
			TextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			TextBox.Size = new System.Drawing.Size(DWidth, DHeight);
			TextBox.BackColor = System.Drawing.Color.Magenta;
			
			TextBox.TextChanged += new System.EventHandler(this.TextBox_TextChanged);

			this.MouseUp += new MouseUpHandler(this.CTextbox_MouseUp);

			// The frame images are static and loaded only while still null, so the first instance
			// loads them for all later ones.
			if (Oben == null)
				Oben = ASkin.PNGFromFile(@"controls\txt_t");
			if (Unten == null)
				Unten = ASkin.PNGFromFile(@"controls\txt_b");
			if (Links == null)
				Links = ASkin.PNGFromFile(@"controls\txt_l");
			if (Rechts == null)
				Rechts = ASkin.PNGFromFile(@"controls\txt_r");

			// Routes this box's focus changes and mouse-down to the Owner's handlers. Multicast
			// delegates run in the order they were added, and these are added before any caller
			// can subscribe, so the Owner is notified first.
			gotFocusHandler += new GotFocusHandler(Infinity.AControl.Owner.CTextbox_GotFocus);
			lostFocusHandler += new LostFocusHandler(Infinity.AControl.Owner.CTextbox_LostFocus);

			MouseDown += new MouseDownHandler(Infinity.AControl.Owner.CTextbox_MouseDown);

			// The colour lookups under the CTextbox keys fall back to the skin defaults. The
			// static brush is overwritten per instance, just like BackgroundColor.
			Color = CustomColor.GetBrush("CTextbox", ASkin.ForeColor);
			TextBox.ForeColor = CustomColor.GetColor("CTextbox", ASkin.ColorForeColor);

			// Set colors
			BackgroundColor = CustomColor.GetColor("CTextboxBackground", ASkin.ColorForeColor2);
			TextBox.BackColor = BackgroundColor;

			// Reposition and resize the TextBox control
			SizeChanged += new SizeChangedHandler(CTextbox_Resized);
			PositionChanged += new PositionChangedHandler(CTextbox_Resized);
		}

		void TextBox_TextChanged(object sender, EventArgs e)
		{
			// Update the AControl Text property and call the TextChanged Event 
			this._Text = TextBox.Text;
			if (textChangedHandler != null)
				textChangedHandler(this);
		}

		void CTextbox_Resized(object sender)
		{
            if (this.TextBoxRect.Width < 1 || this.TextBoxRect.Height < 1)
            {
                // Centres the edit control vertically. For example, DTop 20, DHeight 30 and an
                // edit height of 16 give a top of 20 + 15 - 8 = 27.
                this.TextBox.Location = new Point(this.DLeft, this.DTop + this.DHeight / 2 - this.TextBox.Height / 2);
                this.TextBox.Size = new System.Drawing.Size(this.DWidth, this.DHeight);
            }
            else
            {
                this.TextBox.Location = new Point(this.TextBoxRect.Left, this.TextBoxRect.Top + this.TextBoxRect.Height / 2 - this.TextBox.Height / 2);
                this.TextBox.Size = new System.Drawing.Size(this.TextBoxRect.Width, this.TextBoxRect.Height);
            }
		}

        public virtual void CTextbox_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            this.movable = Movable;

            // Goes through the property rather than the field, so the got-focus handlers run.
            this.Focused = true;
        }

		/// <summary>
		/// Dispose method
		/// </summary>
		public override void Dispose()
		{
			TextBox.Dispose();
			Font.Dispose();
		}


		/// <summary>
		/// Draws the frame of the text box on a surface
		/// </summary>
		/// <param name="Surface">GapiSurface</param>
		public override void DrawGfx(GapiSurface Surface, Point TopLeft)
		{
            if (this.TextBoxRect.Width < 1 || this.TextBoxRect.Height < 1)
            {
                // Repeated on every draw with TopLeft added, so the edit control tracks the
                // frame's position on screen. Unlike CTextbox_Resized, this branch leaves the size
                // unchanged.
                this.TextBox.Location = new Point(this.DLeft + TopLeft.X, this.DTop + TopLeft.Y + this.DHeight / 2 - this.TextBox.Height / 2);
            }
            else
            {
                this.TextBox.Location = new Point(this.TextBoxRect.Left + TopLeft.X, this.TextBoxRect.Top + TopLeft.Y + this.TextBoxRect.Height / 2 - this.TextBox.Height / 2);
                this.TextBox.Size = new System.Drawing.Size(this.TextBoxRect.Width, this.TextBoxRect.Height);
            }

			if (Oben != null && Unten != null && Rechts != null && Links != null)
			{
				// The inner area is inset by Scale(4) at the top and bottom. If Scale returned its
				// argument, DTop 20 and DHeight 30 would give a box from y 24 to y 46.
				Rectangle Box = new Rectangle(DLeft + TopLeft.X, DTop + AScale.Scale(4) + TopLeft.Y, DWidth, DHeight - AScale.Scale(8));
				
				Surface.FillRect(Box, BackgroundColor);

				// The side images are 4 scaled pixels wide and reach 2 past the box's top and
				// bottom, which covers the corners. The top strip sits just above the box, and the
				// bottom strip overlaps the box by 1.
				GDRect LeftRect = new GDRect(Box.Left - AScale.Scale(4), Box.Top - AScale.Scale(2), Box.Left, Box.Bottom + AScale.Scale(2));
				Surface.AlphaBlt(ref LeftRect, Links);

				GDRect TopRect = new GDRect(Box.Left, Box.Top - AScale.Scale(2), Box.Right, Box.Top);
				Surface.AlphaBlt(ref TopRect, Oben);

				GDRect BottomRect = new GDRect(Box.Left, Box.Bottom - AScale.Scale(1), Box.Right, Box.Bottom + AScale.Scale(2));
				Surface.AlphaBlt(ref BottomRect, Unten);
		
				GDRect RightRect = new GDRect(Box.Right, Box.Top - AScale.Scale(2), Box.Right + AScale.Scale(4), Box.Bottom + AScale.Scale(2));
				Surface.AlphaBlt(ref RightRect, Rechts);
			}
		}


		/// <summary>
		/// Draws text on a gfx object 
		/// </summary>
		/// <param name="Gfx">Graphics</param>
		public override void DrawText(Graphics Gfx, Point TopLeft)
		{
			// Returns at once while focused, so nothing is painted here in that state.
			if (this.Focused)
				return;

			StringFormat F = new StringFormat();
			F.Alignment = StringAlignment.Near;
			F.LineAlignment = StringAlignment.Center;
			// The text area is inset by 2 scaled pixels on the left and right and by 6 at the top
			// and bottom.
			Rectangle Rect = new Rectangle(DLeft + AScale.Scale(2) + TopLeft.X, DTop + AScale.Scale(6) + TopLeft.Y, DWidth - AScale.Scale(4), DHeight - AScale.Scale(12));

			Brush Br = ColorUnselected;
			if (this.focused)
				Br = Color;

			// Masking repeats the whole PasswortChar string once per character, so "abc" with "*"
			// draws "***".
			if (this.PasswortChar.Trim().Length < 1)
				Gfx.DrawString(this._Text, Font, Br, Rect, F);
			else
			{
				string PText = "";
				for (int i = 0; i < this._Text.Length; i++)
				{
					PText += this.PasswortChar;
				}
				Gfx.DrawString(PText, Font, Br, Rect, F);
			}

			if (Focused)
			{
				if (this.CursorPos > this._Text.Length || this.CursorPos < 0)
					this.CursorPos = this._Text.Length;
				if (this.CursorPos == 0)
				{
					Gfx.DrawLine(new Pen(ForegroundColor), DLeft + AScale.Scale(2) + TopLeft.X, DTop + AScale.Scale(7) + TopLeft.Y, DLeft + AScale.Scale(2) + TopLeft.X, DTop + AScale.Scale(7) + TopLeft.Y + (DHeight - AScale.Scale(13)));
					return;
				}
				try
				{
					string BeforeCursor = "";
					if (this.PasswortChar.Trim().Length < 1)
						BeforeCursor = this._Text.Substring(0, CursorPos);
					else
					{
						for (int i = 0; i < CursorPos; i++)
							BeforeCursor += PasswortChar;
					}
					int Left = (int)Gfx.MeasureString(BeforeCursor, Font).Width;
					Gfx.DrawLine(new Pen(ForegroundColor), DLeft + AScale.Scale(2) + Left + TopLeft.X, DTop + AScale.Scale(7) + TopLeft.Y, DLeft + AScale.Scale(2) + Left + TopLeft.X, DTop + AScale.Scale(7) + TopLeft.Y + (DHeight - AScale.Scale(13)));
				}
				catch
				{
				}
			}
		}

		public static GapiRgbaSurface Oben;
		public static GapiRgbaSurface Links;
		public static GapiRgbaSurface Rechts;
		public static GapiRgbaSurface Unten;


		/// <summary>
		/// Gets or Sets the Text String
		/// </summary>
		public string Text
		{
			get
			{
				return this._Text;
			}
			set
			{
                // Assigning TextBox.Text raises the edit control's TextChanged when the value
                // differs. That runs TextBox_TextChanged, which raises TextChanged once before the
                // call below raises it again.
                this._Text = value;
                if (TextBox != null)
                    this.TextBox.Text = value;
                if (textChangedHandler != null)
                    textChangedHandler(this);
			}
		}


		public bool Focused
		{
			get
			{
				return this.focused;
			}
			set
			{
				// Focus loss is handled only when a lost-focus handler exists; in that case
				// TextChanged is raised and CursorPos is reset. The handlers run before the field
				// changes, so they still see the old value.
				if (this.focused == true && value == false && lostFocusHandler != null)
				{
					lostFocusHandler(this);

                    if (textChangedHandler != null)
                        textChangedHandler(this);

					this.CursorPos = -1;
				}
				else if (value == true && gotFocusHandler != null)
				{
					// Got-focus fires on every assignment of true, even when the box is already
					// focused.
					gotFocusHandler(this);
				}
				this.focused = value;
			}
		}

		#region Events
		/// <summary>
		/// An event which can be triggered when the control gets Focus
		/// </summary>
		public event GotFocusHandler GotFocus
		{
			// Synchronized locks on the instance, so adding and removing handlers is serialised
			// per text box.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.gotFocusHandler += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.gotFocusHandler -= value;
			}
		}


		/// <summary>
		/// An event which can be triggerewd when the control gets unfocused
		/// </summary>
		public event LostFocusHandler LostFocus
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.lostFocusHandler += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.lostFocusHandler -= value;
			}
		}
		public event TextChangedHandler TextChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.textChangedHandler += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.textChangedHandler -= value;
			}
		}
		#endregion Events
	}
}
