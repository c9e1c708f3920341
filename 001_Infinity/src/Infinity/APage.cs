/*
 * Manages a page made of an ordered list of subpages, one of them current, plus topmost controls
 * drawn above them. Setting CurSPage runs the subclass hooks in a fixed order: uncache the old
 * subpage, switch the index, clear slide offsets, position, cache the new subpage, raise
 * SubPageChanged, then invalidate the pages area. Each hook call swallows its exceptions. Drawing
 * renders the current subpage and, while it is slid sideways, the neighbour being revealed.
 * Subclasses fill in the empty virtual hooks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using GapiDrawNet;

namespace Infinity {
	public class APage : IDisposable {
		private SubPageChangedHandler _SubPageChanged;
		/// <summary>
		/// Add and remove are synchronized on the instance, so concurrent subscribers don't lose
		/// handlers.
		/// </summary>
		public event SubPageChangedHandler SubPageChanged {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				_SubPageChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				_SubPageChanged -= value;
			}
		}

		public static InfinityForm Owner { get { return AControl.Owner; } }
		public SPArrayList SubPages = new SPArrayList();
		public string Name = "";
		public bool ShowPageIndicator = true;
		public bool AllowSlide = true;
		public MyArrayList TopMost = new MyArrayList();
		private int _CurSPage;

		public bool EditMode;
		public int CurSPage {
			get { return _CurSPage; }
			set {
				// UnCacheSubpage runs before the index changes so it still acts on the outgoing
				// subpage, and CacheSubpage runs after so it acts on the incoming one.
				try {
					UnCacheSubpage();
				} catch { }
				_CurSPage = value;

				// Clears every horizontal slide offset so no subpage stays half-dragged after the
				// switch. The loop stops at the first null entry.
				for ( int i = 0; i < SubPages.Count; i++ ) {
					ASubPage sp = SubPages.List[i];
					if ( sp == null )
						break;
					else {
						sp.MouseMoveTopLeft.X = 0;
					}
				}
				try {
					Position();
				} catch { }
				try {
					CacheSubpage();
				} catch { }
				if ( _SubPageChanged != null )
					_SubPageChanged();
				// The redraw is requested only once InfinityForm.Pages exists, and any failure is
				// ignored.
				if ( InfinityForm.Pages != null ) {
					try{AControl.Owner.Invalidate(InfinityForm.Pages.DRectangle);}catch{}
				}
			}
		}

		/// <summary>
		/// No bounds check: CurSPage must index a valid entry.
		/// </summary>
		public ASubPage CurrentSubpage {
			get { return SubPages.List[CurSPage]; }
			set {
				SubPages.List[CurSPage] = value;
				// A subpage assigned here starts unslid at offset 0.
				SubPages.List[_CurSPage].MouseMoveTopLeft.X = 0;
			}
		}
		/// <summary>
		/// Linear search by name that stops at the first null entry. SubPageID works the same way
		/// and returns -1 when nothing matches.
		/// </summary>
		public bool Contains( string nm ) {
			for ( int i = 0; i < SubPages.Count; i++ ) {
				ASubPage s = SubPages.List[i];
				if ( s == null )
					break;
				else
					if ( s.Name == nm )
						return true;
			}
			return false;
		}
		public int SubPageID( string Name ) {
			for ( int i = 0; i < SubPages.Count; i++ ) {
				ASubPage s = SubPages.List[i];
				if ( s == null )
					break;
				else
					if ( s.Name == Name )
						return i;
			}
			return -1;
		}
		public GapiRgbaSurface imgLeftButton;
		public GapiRgbaSurface imgRightButton;
		public void Draw ( GapiSurface Surface, Rectangle ClipRectangle ) {
			// When the current subpage is dragged right, for example to X = 40, the previous one
			// is placed at 40 - DFullWidth, so it sits just to its left.
			if ( CurrentSubpage.MouseMoveTopLeft.X > 0 && CurSPage > 0 ) {
				SubPages.List[CurSPage - 1].MouseMoveTopLeft.X = CurrentSubpage.MouseMoveTopLeft.X - AScale.DFullWidth;
				SubPages.List[CurSPage - 1].Draw ( Surface, ClipRectangle );
			}
			CurrentSubpage.Draw ( Surface, ClipRectangle );
			// Once the current subpage's right edge is left of FullWidth, the next one is placed
			// at X + DFullWidth.
			if ( CurrentSubpage.MouseMoveTopLeft.X + CurrentSubpage.Rectangle.Width < AScale.FullWidth && CurSPage < SubPages.Count - 1 ) {
				SubPages.List[CurSPage + 1].MouseMoveTopLeft.X = CurrentSubpage.MouseMoveTopLeft.X + AScale.DFullWidth;
				SubPages.List[CurSPage + 1].Draw ( Surface, ClipRectangle );
			}
			if ( TopMost.Count > 0 ) {
				for ( int i = 0; i < TopMost.Count; i++ ) {
					AControl s = TopMost.List[i];
					// A null topmost entry ends the whole Draw.
					if ( s == null )
						return;
					if ( s.Visible ) {
						if ( s.DRectangle.IntersectsWith ( ClipRectangle ) )
							s.DrawGfx ( Surface, new Point ( 0, 0 ) );
					}
				}
			}
		}
		/// <summary>
		/// Unlike the surface overload, neighbours are drawn at their existing offsets, and topmost
		/// text is drawn even for invisible controls.
		/// </summary>
		public void Draw ( Graphics Gfx, Rectangle ClipRectangle ) {
			if ( CurrentSubpage.MouseMoveTopLeft.X > 0 && CurSPage > 0 ) {
				SubPages.List[CurSPage - 1].Draw ( Gfx, ClipRectangle );
			}
			CurrentSubpage.Draw ( Gfx, ClipRectangle );
			if ( CurrentSubpage.MouseMoveTopLeft.X + CurrentSubpage.Rectangle.Width < AScale.FullWidth && CurSPage < SubPages.Count - 1 ) {
				SubPages.List[CurSPage + 1].Draw ( Gfx, ClipRectangle );
			}
			if ( TopMost.Count > 0 ) {
				for ( int i = 0; i < TopMost.Count; i++ ) {
					AControl s = TopMost.List[i];
					if ( s == null )
						return;
					if ( s.DRectangle.IntersectsWith ( ClipRectangle ) )
						s.DrawText ( Gfx, new Point ( 0, 0 ) );
				}
			}
		}

		/// <summary>
		/// Disposes topmost controls and then subpages, each loop stopping at its first null entry,
		/// and then empties both lists.
		/// </summary>
		public virtual void Dispose () {
			for ( int i = 0; i < TopMost.Count; i++ ) {
				AControl s = TopMost.List[i];
				if ( s == null )
					break;
				s.Dispose ();
			}
			TopMost.Clear ( true );

			for ( int i = 0; i < SubPages.Count; i++ ) {
				ASubPage s = SubPages.List[i];
				if ( s == null )
					break;
				s.Dispose ();
			}
			SubPages.Clear ();
		}

		public virtual void CacheSubpage () {
		}
		public virtual void UnCacheSubpage () {

		}
		public virtual void UnloadPage () {
		}
		/// <summary>
		/// By default the arrow buttons show a message box. Subclasses override them to give real
		/// actions.
		/// </summary>
		public virtual void LeftButton () {
			MessageBox.Show ( "No function" );
		}
		public virtual void RightButton () {
			MessageBox.Show ( "No function" );
		}
		public virtual void Load () {
		}
		public virtual void Position () {
		}
		public virtual void LongTap () { }
		public virtual void StoreSubpage () { }
		public virtual bool DragNDrop ( int DiffX, int DiffY, bool IsDragged, AControl DraggedControl ) { return false; }
		public virtual void DragNDropOver ( AControl DroppedControl ) { }
	}//End APage
}
