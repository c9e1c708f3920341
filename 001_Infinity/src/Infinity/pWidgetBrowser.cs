/*
 * Lists the widgets known to AWidgets, one row each, and reports a tapped widget's name through a
 * callback. Show only stores the callback. Load makes a fresh instance of every registered
 * plugin's type to read its name, title, version, description and icon file, adds a CWidgetItem
 * per plugin plus a spacer, and lays them out. A row loads its icon on a background thread the
 * first time it is drawn, and only one such load runs at a time across all rows. UnloadPage clears
 * the rows and frees the shared background, fonts and string formats, which the next CWidgetItem
 * constructor builds again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GapiDrawNet;

namespace Infinity
{
    public class pWidgetBrowser : APage
    {
        /// <summary>
        /// Receives the tapped row's Name, which is the plugin's Name rather than its displayed
        /// title.
        /// </summary>
        public delegate void Delegate(string Files);
        Delegate _fDelegate;

        private ASubPage sWidgetBrowser = new ASubPage();

        public pWidgetBrowser()
        {
            Name = "pWidgetBrowser";

            sWidgetBrowser.Name = "sWidgetBrowser";
            SubPages.Add(sWidgetBrowser);
        }

        /// <summary>
        /// Only stores the callback, replacing any earlier one; with null, taps do nothing.
        /// </summary>
        public void Show( Delegate fDelegate )
        {
            _fDelegate = fDelegate;
        }

        public override void Load()
        {
            if ( sWidgetBrowser.Loaded ) return;

            sWidgetBrowser.Movable.Clear( true );

            foreach ( APlugin P in AWidgets.Widgets )
            {
                Type T = P.GetType();
                // Activator.CreateInstance needs a public parameterless constructor on each plugin
                // type and throws if there is none. The new instance is used only to read its
                // display fields.
                APlugin NP = (APlugin)Activator.CreateInstance( T );
                CWidgetItem CWI = new CWidgetItem( NP.Name, NP.Title, NP.Version, NP.Description, NP.IconFilename );
                CWI.MouseUp += new MouseUpHandler( Widget_MouseUp );
                sWidgetBrowser.Movable.Add( CWI );
            }

            sWidgetBrowser.Movable.Add( new CSpacer() );

            // Set before Position, because Position does nothing while the subpage is not loaded.
            sWidgetBrowser.Loaded = true;

            Position();
        }

        private void Widget_MouseUp( object sender, System.Windows.Forms.MouseEventArgs e, bool Movable )
        {
            if ( _fDelegate != null )
                _fDelegate( ( (AControl)sender ).Name );
        }

        /// <summary>
        /// Lays out every call, since there is no Positioned flag. Rows start 8 below
        /// MovableRect.Top and stack by height, so 54-high rows sit at Top+8, Top+62, and so on.
        /// Each row is given the full screen width even in landscape, and the loop stops at the
        /// first empty slot in List.
        /// </summary>
        public override void Position()
        {
            if ( ! sWidgetBrowser.Loaded ) return;

            if ( AScale.IsLandscape )
                sWidgetBrowser.MovableRect = new System.Drawing.Rectangle( 0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight );
            else
                sWidgetBrowser.MovableRect = new System.Drawing.Rectangle( 0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44 );

            int YPosition = sWidgetBrowser.MovableRect.Top + 8;
            for ( int i = 0; i < sWidgetBrowser.Movable.List.Length; i++ )
            {
                AControl C = sWidgetBrowser.Movable.List[ i ];
                if ( C == null ) return;
                C.Top = YPosition;
                C.Left = 0;
                YPosition += C.Height;
                C.Width = AScale.FullWidth;
            }
        }

        /// <summary>
        /// Besides emptying the list, disposes the shared static resources and sets them to null.
        /// Each is null-checked in the CWidgetItem constructor, so the next row recreates them.
        /// </summary>
        public override void UnloadPage()
        {
            if ( sWidgetBrowser != null )
            {
                sWidgetBrowser.Movable.Clear();
                sWidgetBrowser.Loaded = false;
            }

            if ( CWidgetItem.IconBackground != null )
            {
                CWidgetItem.IconBackground.Dispose();
                CWidgetItem.IconBackground = null;
            }

            if ( CWidgetItem.TitleFont != null )
            {
                CWidgetItem.TitleFont.Dispose();
                CWidgetItem.TitleFont = null;
            }

            if ( CWidgetItem.NormalFont != null )
            {
                CWidgetItem.NormalFont.Dispose();
                CWidgetItem.NormalFont = null;
            }

            if ( CWidgetItem.sf != null )
            {
                CWidgetItem.sf.Dispose();
                CWidgetItem.sf = null;
            }

            if ( CWidgetItem.rsf != null )
            {
                CWidgetItem.rsf.Dispose();
                CWidgetItem.rsf = null;
            }
        }

        public class CWidgetItem : AControl
        {
            /// <summary>
            /// Shared by all rows and created by the first constructor that finds them null.
            /// </summary>
            public static GapiSurface IconBackground = null;

            public static Font TitleFont = null;
            public static Font NormalFont = null;
            public static StringFormat sf = null;
            public static StringFormat rsf = null;

            public string WidgetName;
            public string Version;
            public string Description;

            public string IconFilename;
            GapiRgbaSurface Icon;

            /// <summary>
            /// LoadThread and IsLoadThread allow one icon load at a time across all rows; a row
            /// drawn while a load is running tries again on a later draw. AlreadyTried limits each
            /// row to one attempt, even when no icon file loads.
            /// </summary>
            static System.Threading.Thread LoadThread;
            static bool IsLoadThread = false;
            bool AlreadyTried = false;

            public CWidgetItem( string _Name, string _Title, string _Version, string _Description, string _IconFilename )
            {
                // Name holds the plugin's name for the tap callback, while WidgetName holds the
                // title that is drawn.
                Name = _Name;
                WidgetName = _Title;
                Version = _Version;
                Description = _Description;
                IconFilename = _IconFilename;

                if ( IconBackground == null )
                {
                    using ( GapiRgbaSurface tBackground = ASkin.PNGFromFile( "widgetbrowser\\background" ) )
                    {
                        IconBackground = new GapiSurface( AScale.Scale( 54 ), AScale.Scale( 54 ) );
                        IconBackground.FillRect( ASkin.BGColor );

                        if ( tBackground != null )
                            IconBackground.AlphaBlt( tBackground );
                    }
                }
                if ( TitleFont == null )
                    TitleFont = new Font( "Tahoma", 10, FontStyle.Bold );

                if ( NormalFont == null )
                    NormalFont = new Font( "Tahoma", 9, FontStyle.Regular );

                if ( sf == null )
                {
                    sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Center;
                }

                if ( rsf == null )
                {
                    rsf = new StringFormat();
                    rsf.LineAlignment = StringAlignment.Center;
                    rsf.Alignment = StringAlignment.Far;
                }

                Width = AScale.FullWidth;
                Height = 54;
            }

            public override void Dispose()
            {
                if ( Icon != null )
                {
                    Icon.Dispose();
                    Icon = null;
                }
            }

            /// <summary>
            /// Runs on the background thread. It loads the icon, marks this row as tried, clears
            /// IsLoadThread so another row can start, and asks the owner to repaint. An exception
            /// from the repaint request is ignored.
            /// </summary>
            public void DoLoad()
            {
                if ( Icon == null )
                {
                    Icon = ASkin.PNGFromFile( IconFilename );
                }

                AlreadyTried = true;

                IsLoadThread = false;

                try
                {
                    Owner.DoInvalidate();
                }
                catch
                {
                }
            }

            public override void DrawGfx( GapiSurface Surface, Point TopLeft )
            {
                // Starts the icon load from drawing, so icons are read only for rows that actually
                // get drawn.
                if ( ( ! AlreadyTried ) && ( Icon == null ) && ( !IsLoadThread ) )
                {
                    IsLoadThread = true;
                    LoadThread = new System.Threading.Thread( DoLoad );
                    LoadThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                    LoadThread.Start();
                }

                if ( IconBackground != null )
                    Surface.BltFast( DLeft + TopLeft.X, DTop + TopLeft.Y, IconBackground );

                if ( Icon != null )
                {
                    // Scales the icon into the 50-square area inset 2 from the 54-square
                    // background.
                    GDRect RDest = new GDRect( DLeft + TopLeft.X + AScale.Scale( 2 ), DTop + TopLeft.Y + AScale.Scale( 2 ), DLeft + TopLeft.X + AScale.Scale( 52 ), DTop + TopLeft.Y + AScale.Scale( 52 ) );
                    Surface.AlphaBlt( ref RDest, Icon );
                }
            }

            public override void DrawText( Graphics Gfx, Point TopLeft )
            {
                // Title on the left and version on the right of an 18-high top line starting 55
                // in; the description fills the space below, from 20 down.
                Rectangle r = new Rectangle( DLeft + TopLeft.X + AScale.Scale( 55 ), DTop + TopLeft.Y + AScale.Scale( 2 ), DWidth - DLeft - TopLeft.X - AScale.Scale( 58 ), AScale.Scale( 18 ) );
                Gfx.DrawString( WidgetName, TitleFont, ASkin.ForeColor, r, sf );
                Gfx.DrawString( Version, NormalFont, ASkin.ForeColor, r, rsf );

                r = new Rectangle( DLeft + TopLeft.X + AScale.Scale( 55 ), DTop + TopLeft.Y + AScale.Scale( 20 ), DWidth - DLeft - TopLeft.X - AScale.Scale( 58 ), DHeight - AScale.Scale( 22 ) );
                Gfx.DrawString( Description, NormalFont, ASkin.ForeColor, r );
            }
        }
    }
}
