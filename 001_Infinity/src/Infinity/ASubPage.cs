/*
 * Holds the controls of one sub-page in three lists and draws them. Sticky controls draw at their
 * own positions. Movable controls draw shifted by MouseMoveTopLeft and only inside MovableRect.
 * TopMost controls draw last. Drawing takes two passes: the GapiSurface pass draws graphics and
 * records IsInRect on each movable control, and the Graphics pass then draws text only for the
 * flagged controls, so it must follow the surface pass with the same offset. Positions are stored
 * unscaled, and the D-prefixed members return them passed through AScale.Scale. Each list is read
 * only up to its first null slot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class ASubPage : IDisposable
    {
        /// <summary>
        /// Offset added to every movable control when it is drawn. A negative Y means the content
        /// is shifted up, which Draw uses to skip rows that lie above.
        /// </summary>
        public Point MouseMoveTopLeft = new Point(0,0);
        public MyArrayList Movable = new MyArrayList();
        public MyArrayList Sticky = new MyArrayList();
        public MyArrayList TopMost = new MyArrayList();
        /// <summary>
        /// Row height used to skip rows that are scrolled off above. A value of zero or less
        /// disables the skip, so drawing starts at the first movable control.
        /// </summary>
        public int ItemHeight;
        public string Name = "";
        public bool Loaded = false;
        public bool Positioned = false;
        public Rectangle MovableRect = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Default area starts 26 units below the top and fills the rest of the full width and
        /// height.
        /// </summary>
        public Rectangle Rectangle = new Rectangle(0, 26, AScale.FullWidth, AScale.FullHeight - 26); 
        public Rectangle DMovableRect
        {
            get
            {
                return new Rectangle(AScale.Scale(MovableRect.Left),AScale.Scale(MovableRect.Top),AScale.Scale(MovableRect.Width),AScale.Scale(MovableRect.Height));
            }
        }

        public Rectangle DRectangle
        {
            get
            {
                return new Rectangle(AScale.Scale(Rectangle.Left), AScale.Scale(Rectangle.Top), AScale.Scale(Rectangle.Width), AScale.Scale(Rectangle.Height));
            }
        }

        /// <summary>
        /// Draws sticky controls that are visible and overlap the clip. The movable pass runs only
        /// when the clip also overlaps the scaled movable area.
        /// </summary>
        public virtual void Draw(GapiSurface Surface, Rectangle ClipRectangle)
        {
            if (this.Sticky.Count > 0)
            {
                for (int i = 0; i < this.Sticky.Count; i++)
                {
                    AControl Control = Sticky.List[i];
                    if (Control == null)
                    {
                        // A null slot marks the end of the used part of the list, so any later
                        // entries are ignored.
                        break;
                    }
                    if (Control.Visible ==true)
                    {
                        Rectangle r = Control.DRectangle;
                        if (r.IntersectsWith(ClipRectangle))
                        {
                            Control.DrawGfx(Surface,new Point(0,0));
                        }
                    }

                }
            }

            if (Movable.Count > 0 && ClipRectangle.IntersectsWith(DMovableRect))
            {
                int StartPos = 0;
                // Example: Y = -250 and ItemHeight = 50 give 5 * 1 - 2 = 3, so drawing starts two
                // rows before the first fully scrolled-off count. Integer division truncates, so Y
                // = -260 also gives 3. The result is clamped to 0..Length-1.
                if (ItemHeight > 0 && MouseMoveTopLeft.Y < 0)
                {
                    StartPos = (MouseMoveTopLeft.Y / ItemHeight)*-1 - 2;
                    if (StartPos < 0)
                    {
                        StartPos = 0;
                    }
                    if (StartPos > Movable.List.Length - 1)
                    {
                        StartPos = Movable.List.Length - 1;
                    }
                }
                for (int i = StartPos; i < Movable.List.Length; i++)
                {
                    AControl Control = Movable.List[i];
                    if (Control == null)
                    {
                        // Leaving the method here only ends the movable loop, because nothing else
                        // follows it.
                        return;
                    }
                    if (Control.Visible ==true)
                    {
                        bool Drawn = false;
                        // A control is drawn only if its bottom lies below the clip top and its
                        // shifted rectangle meets both the clip and the movable area. This keeps
                        // controls that are scrolled outside the widget area from being painted.
                        if (Control.DBottom + MouseMoveTopLeft.Y > ClipRectangle.Top)
                        {
                            Rectangle r = Control.SRectangle(MouseMoveTopLeft);
                            if (r.IntersectsWith(ClipRectangle))
                            {
                                if (Control.SRectangle(MouseMoveTopLeft).IntersectsWith(DMovableRect))
                                {
                                    Control.DrawGfx(Surface, MouseMoveTopLeft);
                                    // The Graphics pass relies on this flag to decide which
                                    // controls get their text drawn.
                                    Control.IsInRect = true;
                                    Drawn = true;
                                }
                            }
                        }

                        if (!Drawn)
                        {
                            // The pass stops at the first undrawn control whose top lies below the
                            // clip. On pDesktop and pLockscreen, and in edit mode, the loop keeps
                            // visiting every control instead.
                            if (Control.DTop + MouseMoveTopLeft.Y > ClipRectangle.Bottom && InfinityForm.frmM.CurrentPage.Name != "pDesktop" && InfinityForm.frmM.CurrentPage.Name != "pLockscreen" && !InfinityForm.frmM.CurrentPage.EditMode)
                            {
                                Control.IsInRect = false;
                                return;
                            }

                            Control.IsInRect = false;
                        }
                        // In plugin edit mode on the desktop, or on the lockscreen while it is
                        // being edited, each visible movable control gets a half-transparent tint.
                        // The tint is drawn even if the control itself was not drawn. It uses
                        // DeleteColor in delete mode and EditColor otherwise.
                        if (InfinityForm.frmM.CurrentPage.Name == "pDesktop" || (InfinityForm.frmM.CurrentPage.Name == "pLockscreen" && pLockscreen.EditMode))
                        {
                            if (APlugin.EditMode == true)
                            {
                                Color editcolor = ASkin.EditColor;
                                if (APlugin.DeleteMode == true)
                                {
                                    editcolor = ASkin.DeleteColor;
                                }
                                editcolor = editcolor.WithAlpha(128);
                                Surface.FillRect(Control.SRectangle(MouseMoveTopLeft), editcolor);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Text pass. It uses the same start-row skip as the surface pass but no intersection test.
        /// It trusts IsInRect from the preceding Draw(GapiSurface) call.
        /// </summary>
        public virtual void Draw(Graphics Gfx, Rectangle ClipRectangle)
        {
            if (this.Sticky.Count > 0)
            {
                for (int i = 0; i < this.Sticky.Count; i++)
                {
                    AControl Control = Sticky.List[i];
                    if (Control == null)
                    {
                        break;
                    }
                    if (Control.Visible == true)
                    {
                        if (Control.DRectangle.IntersectsWith(ClipRectangle))
                        {
                            Control.DrawText(Gfx, new Point(0, 0));
                        }
                    }
                }
            }

            if (Movable.Count > 0 && ClipRectangle.IntersectsWith(DMovableRect))
            {
                int StartPos = 0;
                if (ItemHeight > 0 && MouseMoveTopLeft.Y < 0)
                {
                    StartPos = (MouseMoveTopLeft.Y / ItemHeight) * -1 - 2;
                    if (StartPos < 0)
                    {
                        StartPos = 0;
                    }
                    if (StartPos > Movable.List.Length - 1)
                    {
                        StartPos = Movable.List.Length - 1;
                    }
                }
                for (int i = StartPos; i < Movable.List.Length; i++)
                {
                    AControl Control = Movable.List[i];
                    if (Control == null)
                    {
                        return;
                    }
                    if (Control.Visible == true)
                    {
                        if (Control.IsInRect == true)
                        {
                            Control.DrawText(Gfx, MouseMoveTopLeft);
                        }
                        else if (Control.DTop + MouseMoveTopLeft.Y > ClipRectangle.Bottom && InfinityForm.frmM.CurrentPage.Name != "pDesktop" && InfinityForm.frmM.CurrentPage.Name != "pLockscreen" && !InfinityForm.frmM.CurrentPage.EditMode)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs from the last entry to the first, so entry 0 is painted last and ends up on top.
        /// Null slots are skipped rather than ending the loop.
        /// </summary>
        public void DrawTopMost(GapiSurface Surface, Rectangle ClipRectangle)
        {
            if (TopMost.Count > 0)
            {
                for (int i = TopMost.Count-1; i >= 0 ; i--)
                {
                    AControl Control = TopMost.List[i];
                    if (Control != null && Control.Visible == true)
                    {
                        if (Control.DRectangle.IntersectsWith(ClipRectangle))
                        {
                            Control.DrawGfx(Surface, new Point(0, 0));
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Text counterpart of the TopMost graphics pass, in the same back-to-front order so the
        /// text layering matches.
        /// </summary>
        public void DrawTopMost(Graphics Gfx, Rectangle ClipRectangle)
        {
            if (TopMost.Count > 0)
            {
                for (int i = TopMost.Count - 1; i >= 0; i--)
				{
					AControl Control = TopMost.List[i];
                    if (Control != null && Control.Visible == true)
                    {
                        if (Control.DRectangle.IntersectsWith(ClipRectangle))
                        {
                            Control.DrawText(Gfx, new Point(0, 0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes each control up to the first null in every list, then clears the list. After
        /// this the sub-page holds no controls.
        /// </summary>
        public virtual void Dispose()
        {
            for (int i = 0; i < Movable.List.Length; i++)
            {
                AControl Control = Movable.List[i];
                if (Control == null)
                {
                    break;
                }
                Control.Dispose();
            }
            Movable.Clear(true);
            for (int i = 0; i < Sticky.Count; i++)
            {
                AControl Control = Sticky.List[i];
                if (Control == null)
                {
                    break;
                }
                Control.Dispose();
            }
            Sticky.Clear(true);
            for (int i = 0; i < TopMost.Count; i++)
            {
                AControl Control = TopMost.List[i];
                if (Control == null)
                {
                    break;
                }
                Control.Dispose();
            }
            TopMost.Clear(true);
        }

        /// <summary>
        /// Lowest bottom edge among the visible movable controls, in unscaled units. It starts from
        /// MovableRect.Top, so an empty list returns the top. Example: top 26 with visible bottoms
        /// 80 and 140 gives 140, and hidden controls are ignored.
        /// </summary>
        public int GetNextMovableY
        {
            get
            {
                int Next = MovableRect.Top;
                for (int i = 0; i < Movable.List.Length; i++)
                {
                    AControl Control = Movable.List[i];
                    if (Control == null)
                    {
                        break;
                    }
                    if (Control.Bottom>Next&&Control.Visible==true)
                    {
                        Next = Control.Bottom;
                    }

                }
                return Next;
            }
        }

        /// <summary>
        /// Same search on unscaled bottoms, with only the final result scaled.
        /// </summary>
        public int DGetNextMovableY
        {
            get
            {
                int Next = MovableRect.Top;
                for (int i = 0; i < Movable.List.Length; i++)
                {
                    AControl Control = Movable.List[i];
                    if (Control == null)
                    {
                        break;
                    }
                    if (Control.Bottom > Next && Control.Visible == true)
                    {
                        Next = Control.Bottom;
                    }

                }
                return AScale.Scale(Next);
            }
        }

        /// <summary>
        /// Like DGetNextMovableY, but the loop also stops when the following slot is null, so the
        /// last control in the list is left out of the search.
        /// </summary>
        public int DGetNextMovableY2
        {
            get
            {
                int Next = MovableRect.Top;
                for (int i = 0; i < Movable.List.Length; i++)
                {
                    AControl Control = Movable.List[i];
                    if (Control == null || Movable.List[i+1]==null)
                    {
                        break;
                    }
                    if (Control.Bottom > Next && Control.Visible == true)
                    {
                        Next = Control.Bottom;
                    }

                }
                return AScale.Scale(Next);
            }
        }
    }
}
