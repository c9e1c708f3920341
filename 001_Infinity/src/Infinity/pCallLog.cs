/*
 * Shows a scrolling list of phone call-log entries on a page with a single subpage. Show fetches
 * the log, sorts it, wraps each entry in a CCallLogEntry row with a shared tap handler, and adds a
 * spacer row at the end. It then starts a background thread that closes matching notifications and
 * resets the missed-call count. Load builds the list when it is empty, lays it out, and renders
 * every row ahead of time into that row's own surface. Tapping a row opens the first contact whose
 * name or number matches it; if none matches, it opens a new contact built from the entry. Row
 * skin images are static and shared by all rows, while each row keeps its own pre-rendered
 * surface.
 */
using System;
using System.Collections.Generic;
using GapiDrawNet;

namespace Infinity
{
    public class pCallLog : APage
    {
        /// <summary>
        /// The only subpage. Its Movable list holds the entry rows followed by the spacer, and its
        /// Loaded and Positioned flags let Load and Position return early once they have done their
        /// work.
        /// </summary>
        ASubPage sCallLog = new ASubPage();

        public pCallLog()
        {
            Name = "pCallLog";
            ShowPageIndicator = false;
            AllowSlide = false;

            sCallLog.Name = "sCallLog";
            // In landscape the list is 60 pixels narrower than the screen; in portrait it is 44
            // pixels shorter. Position recomputes the same rectangle.
            if ( AScale.IsLandscape )
                sCallLog.MovableRect = new System.Drawing.Rectangle( 0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight );
            else
                sCallLog.MovableRect = new System.Drawing.Rectangle( 0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44 );

            sCallLog.ItemHeight = AScale.Scale( 45 );
            SubPages.Add( sCallLog );
        }

        /// <summary>
        /// Empties the row list and clears Loaded, so the next Load finds an empty list and calls
        /// Show to rebuild it.
        /// </summary>
        public override void UnloadPage()
        {
            if ( sCallLog != null )
            {
                if ( sCallLog.Movable.Count > 0 )
                    sCallLog.Movable.Clear( true );
                sCallLog.Loaded = false;
            }
        }

        /// <summary>
        /// Rebuilds the rows from scratch. Load calls this only when the list is empty, so repeated
        /// loads keep the old rows until UnloadPage clears them.
        /// </summary>
        public void Show()
        {
            sCallLog.Loaded = false;
            sCallLog.Movable.Clear( true );
            System.Collections.ArrayList Log = ACallLog.GetLog( 25 );
            // ArrayList.Sort uses the entries' own IComparable ordering, so the display order
            // comes from ACallLogEntry's comparison.
            Log.Sort();
            foreach ( ACallLog.ACallLogEntry ALE in Log )
            {
                CCallLogEntry ce = new CCallLogEntry( ALE );
                ce.MouseUp += new MouseUpHandler( CCallLogEntry_MouseUp );
                sCallLog.Movable.Add( ce );
            }

            // The spacer has no call-log entry, so it draws nothing. It only adds 30 units of
            // empty height after the last row.
            sCallLog.Movable.Add( new CCallLogEntrySpacer() );
            // Clearing Positioned makes the Position call below lay out the new rows instead of
            // returning early.
            sCallLog.Positioned = false;
            Position();

            {
                // Runs the notification cleanup on its own thread, because it sleeps and polls and
                // would otherwise stall the page.
                System.Threading.Thread t = new System.Threading.Thread( RemoveNotification );
                t.Start();
            }
        }

        /// <summary>
        /// Returns true when the contact's FileAs equals Name ignoring case, or when one of its
        /// numbers matches Number. Two numbers match when the shorter cleaned one is a suffix of
        /// the longer. Example: log "07700900123" against contact "+447700900123", which cleans to
        /// "700900123". Here Diff is 2, and each character of "700900123" equals the character two
        /// places further along in "07700900123", so the result is true.
        /// </summary>
        private static bool CompareContacts( CContact c, string Name, string Number )
        {
            try
            {
                // A null FileAs or Name throws here, and the catch turns that into false without
                // checking any numbers.
                if ( c.FileAs.ToUpper() == Name.ToUpper() )
                    return true;

                // Spaces are removed and a leading "+" becomes "00"; if the result starts with
                // "00" and is longer than 5 characters, the first 5 characters are dropped.
                // Example: "+44 7700 900123" becomes "00447700900123", then "700900123".
                string tChecked = Number.Replace( " ", "" ).Replace( "+", "00" );
                if ( tChecked.StartsWith( "00" ) && ( tChecked.Length > 5 ) ) tChecked = tChecked.Substring( 5 );
                // An empty cleaned log number cannot match, so the number loop is skipped.
                if ( tChecked.Length < 1 ) return false;
                foreach ( string CNumber in c.Numbers )
                {
                    bool Failed = false;
                    // Contact numbers get the "+" to "00" rewrite and the prefix cut; CContact
                    // removed their spaces already.
                    string tCNumber = CNumber.Replace( "+", "00" );
                    if ( tCNumber.StartsWith( "00" ) && ( tCNumber.Length > 5 ) ) tCNumber = tCNumber.Substring( 5 );

                    string longer = tChecked;
                    string shorter = tCNumber;
                    if ( tChecked.Length < tCNumber.Length )
                    {
                        longer = tCNumber;
                        shorter = tChecked;
                    }
                    // A contact number that ends up empty is skipped instead of counting as a
                    // suffix of everything.
                    if ( ( shorter.Length < 1 ) || ( longer.Length < 1 ) ) continue;

                    int Diff = longer.Length - shorter.Length;
                    // Compares from the last character backwards, right-aligning the shorter
                    // string against the longer one. The first mismatch rejects this contact
                    // number.
                    for ( int i = shorter.Length - 1; i >= 0; i-- )
                    {
                        if ( shorter.Substring( i, 1 ).ToLower() != longer.Substring( i + Diff, 1 ).ToLower() )
                        {
                            Failed = true;
                            break;
                        }
                    }

                    if ( !Failed )
                        return true;
                }

                return false;
            }
            catch
            {
                // Any exception, such as a null Numbers list, counts as no match, and the caller
                // moves on to the next contact.
                return false;
            }
        }

        /// <summary>
        /// Walks ContactList.Contacts in order, and the first contact that CompareContacts accepts
        /// is shown. If none matches, a new Pocket Outlook contact is filled with the entry's
        /// number as home phone and its name as FileAs, and is shown wrapped in a CContact.
        /// </summary>
        private void CCallLogEntry_MouseUp( object sender, System.Windows.Forms.MouseEventArgs e, bool Movable )
        {
            foreach ( CContact c in ContactList.Contacts )
            {
                if ( CompareContacts( c, ( (CCallLogEntry)sender ).calllogentry.Name, ( (CCallLogEntry)sender ).calllogentry.Number ) )
                {
                    ContactList.ShowContact( c );
                    return;
                }
            }

            {
                Microsoft.WindowsMobile.PocketOutlook.Contact c = new Microsoft.WindowsMobile.PocketOutlook.Contact();
                c.HomeTelephoneNumber = ( (CCallLogEntry)sender ).calllogentry.Number;
                c.FileAs = ( (CCallLogEntry)sender ).calllogentry.Name;
                ContactList.ShowContact( new CContact( c ) );
            }
        }

        private void RemoveNotification()
        {
            // Waits first and then polls every 100 ms while ANotifications.Updating is set, so the
            // Notifications list is not read during an update.
            System.Threading.Thread.Sleep( 100 );
            while ( ANotifications.Updating )
            {
                System.Threading.Thread.Sleep( 100 );
            }

            {
                // Matches are gathered first and closed in a second pass, so Close is never called
                // while Notifications is being enumerated.
                System.Collections.ArrayList Remove = new System.Collections.ArrayList();
                foreach ( ANotifications.SHNOTIFICATIONDATA x in ANotifications.Notifications )
                {
                    System.Guid guid = x.clsid;
                    // Guid.ToString gives the lowercase hyphenated form, so the literal must be
                    // written the same way to compare equal.
                    if ( guid.ToString() == "a877d660-239c-47a7-9304-0d347f580408" )
                    {
                        Remove.Add( x );
                    }
                }

                foreach ( ANotifications.SHNOTIFICATIONDATA x in Remove )
                {
                    ANotifications.Close( x );
                }
            }

            {
                try
                {
                    // Opens the key for writing. If the key does not exist, rk is null and the
                    // reset is skipped; any other failure is swallowed so the thread ends quietly.
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( @"System\State\Phone" , true );

                    if ( rk != null )
                    {
                        rk.SetValue( "Missed Call Count", 0 );
                        rk.Flush();
                        rk.Close();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// After building and positioning the rows, renders each row into its own surface so
        /// drawing becomes one blit per row. The loop stops at the first empty slot and ends early
        /// at the first control that is not a CCallLogEntry. The spacer is a CCallLogEntry, so it
        /// passes, and its Cache returns at once.
        /// </summary>
        public override void Load()
        {
            if ( sCallLog.Loaded ) return;

            if ( sCallLog.Movable.Count < 1 )
            {
                Show();
            }

            sCallLog.Loaded = true;
            Position();

            for ( int i = 0; i < sCallLog.Movable.Count; i++ )
            {
                AControl C = sCallLog.Movable.List[ i ];
                if ( C == null ) break;
                if ( !( C is pCallLog.CCallLogEntry ) ) return;
                ( (pCallLog.CCallLogEntry)C ).Cache();
            }
        }

        /// <summary>
        /// Stacks the rows from MovableRect.Top, giving each one the rectangle's width and placing
        /// it at the running Y. For example, rows of Height 45 put the third row at Top + 90.
        /// Positioned stops repeat layouts until Show clears it.
        /// </summary>
        public override void Position()
        {
            if ( sCallLog.Positioned ) return;

            if ( AScale.IsLandscape )
                sCallLog.MovableRect = new System.Drawing.Rectangle( 0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight );
            else
                sCallLog.MovableRect = new System.Drawing.Rectangle( 0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44 );

            int YPosition = sCallLog.MovableRect.Top;
            for ( int i = 0; i < sCallLog.Movable.Count; i++ )
            {
                AControl C = sCallLog.Movable.List[ i ];
                if ( C == null ) break;
                C.Width = sCallLog.MovableRect.Width;
                C.Top = YPosition;
                YPosition += C.Height;
            }

            sCallLog.Positioned = true;
        }

        /// <summary>
        /// Left empty; the rows render themselves in Load instead.
        /// </summary>
        public override void CacheSubpage()
        {
        }

        public override void UnCacheSubpage()
        {
        }

        /// <summary>
        /// One call-log row, drawn in three parts: a left tile chosen by call direction, a 1-pixel
        /// middle strip stretched across the row, and a right cap. The tiles are static, so they
        /// are built by the first row and reused by every later row. Cache composes the same
        /// picture plus the text into Cached, and DrawGfx and DrawText draw the parts live only
        /// while Cached is null.
        /// </summary>
        public class CCallLogEntry : AControl
        {
            static System.Drawing.Font Font = new System.Drawing.Font( "Tahoma", 9, System.Drawing.FontStyle.Bold );
            static System.Drawing.Font SmallFont = new System.Drawing.Font( "Tahoma", 9, System.Drawing.FontStyle.Regular );

            static GapiSurface imgMissed = null;
            static GapiSurface imgIncoming = null;
            static GapiSurface imgOutgoing = null;
            static GapiSurface imgMid = null;
            static GapiSurface imgRight = null;

            /// <summary>
            /// This row's pre-rendered image, made by Cache and freed by Dispose.
            /// </summary>
            GapiSurface Cached = null;

            public ACallLog.ACallLogEntry calllogentry;

            public CCallLogEntry( ACallLog.ACallLogEntry cle )
            {
                Width = AScale.FullWidth;
                Height = 45;

                // The three direction tiles are built together so they can share one loaded "left"
                // overlay. Each tile is built only if it is still null.
                if ( ( imgMissed == null ) || ( imgIncoming == null ) || ( imgOutgoing == null ) )
                {
                    using ( GapiRgbaSurface tLeft = ASkin.PNGFromFile( "calllog\\left" ) )
                    {
                        if ( imgMissed == null )
                        {
                            using ( GapiRgbaSurface tMissed = ASkin.PNGFromFile( "calllog\\missed" ) )
                            {
                                imgMissed = new GapiSurface( AScale.Scale( 41 ), AScale.Scale( 45 ) );
                                imgMissed.FillRect( ASkin.BGColor );
                                // A 32-square icon area centred vertically in the 45-high tile, 8
                                // in from the left. At a scale of 1 it spans x 8 to 40 and y 6 to
                                // 38, since 45/2 = 22 and 22 ± 16 gives 6 and 38.
                                GDRect RImage = new GDRect( AScale.Scale( 8 ), AScale.Scale( 45 ) / 2 - AScale.Scale( 32 ) / 2, AScale.Scale( 8 ) + AScale.Scale( 32 ), AScale.Scale( 45 ) / 2 + AScale.Scale( 32 ) / 2 );

                                // The icon is blended first and the left overlay over the whole
                                // tile after it, so the overlay sits on top. A missing PNG leaves
                                // only the background fill.
                                if ( tMissed != null )
                                    imgMissed.AlphaBlt( ref RImage, tMissed );
                                if ( tLeft != null )
                                    imgMissed.AlphaBlt( tLeft );
                            }
                        }

                        if ( imgIncoming == null )
                        {
                            using ( GapiRgbaSurface tIncoming = ASkin.PNGFromFile( "calllog\\incoming" ) )
                            {
                                imgIncoming = new GapiSurface( AScale.Scale( 41 ), AScale.Scale( 45 ) );
                                imgIncoming.FillRect( ASkin.BGColor );
                                GDRect RImage = new GDRect( AScale.Scale( 8 ), AScale.Scale( 45 ) / 2 - AScale.Scale( 32 ) / 2, AScale.Scale( 8 ) + AScale.Scale( 32 ), AScale.Scale( 45 ) / 2 + AScale.Scale( 32 ) / 2 );

                                if ( tIncoming != null )
                                    imgIncoming.AlphaBlt( ref RImage, tIncoming );
                                if ( tLeft != null )
                                    imgIncoming.AlphaBlt( tLeft );
                            }
                        }

                        if ( imgOutgoing == null )
                        {
                            using ( GapiRgbaSurface tOutgoing = ASkin.PNGFromFile( "calllog\\outgoing" ) )
                            {
                                imgOutgoing = new GapiSurface( AScale.Scale( 41 ), AScale.Scale( 45 ) );
                                imgOutgoing.FillRect( ASkin.BGColor );
                                GDRect RImage = new GDRect( AScale.Scale( 8 ), AScale.Scale( 45 ) / 2 - AScale.Scale( 32 ) / 2, AScale.Scale( 8 ) + AScale.Scale( 32 ), AScale.Scale( 45 ) / 2 + AScale.Scale( 32 ) / 2 );

                                if ( tOutgoing != null )
                                    imgOutgoing.AlphaBlt( ref RImage, tOutgoing );
                                if ( tLeft != null )
                                    imgOutgoing.AlphaBlt( tLeft );
                            }
                        }
                    }
                }

                if ( imgMid == null )
                {
                    using ( GapiRgbaSurface tImage = ASkin.PNGFromFile( "calllog\\mid" ) )
                    {
                        // Only 1 pixel wide, because Blt stretches it over the space between the
                        // left tile and the right cap.
                        imgMid = new GapiSurface( 1, AScale.Scale( 45 ) );
                        imgMid.FillRect( ASkin.BGColor );

                        if ( tImage != null )
                            imgMid.AlphaBlt( tImage );
                    }
                }

                if ( imgRight == null )
                {
                    using ( GapiRgbaSurface tImage = ASkin.PNGFromFile( "calllog\\right" ) )
                    {
                        imgRight = new GapiSurface( AScale.Scale( 9 ), AScale.Scale( 45 ) );
                        imgRight.FillRect( ASkin.BGColor );

                        if ( tImage != null )
                            imgRight.AlphaBlt( tImage );
                    }
                }

                // Only the spacer passes null, which leaves calllogentry null so that Cache,
                // DrawGfx and DrawText all do nothing for it.
                if ( cle != null ) calllogentry = cle;
            }

            /// <summary>
            /// Frees only this row's cached surface; the shared static tiles stay alive for the
            /// other rows.
            /// </summary>
            public override void Dispose()
            {
                if ( Cached != null )
                {
                    Cached.Dispose();
                    Cached = null;
                }
            }

            /// <summary>
            /// Disposes any earlier render, then builds a fresh one of this row's height. The left
            /// tile goes at x 0, the middle strip is stretched from 41 to the width minus 9, and
            /// the right cap goes in the last 9. The text is then drawn through GDI on the
            /// surface's device context.
            /// </summary>
            public void Cache()
            {
                Dispose();

                if ( calllogentry == null ) return;

                Cached = new GapiSurface( AScale.DFullWidth, DHeight );
                Cached.FillRect( ASkin.BGColor );

                // A direction other than these three leaves the left area as plain background.
                if ( ( calllogentry.IOM == ACallLog.IOM.IOM_INCOMING ) && ( imgIncoming != null ) )
                    Cached.BltFast( 0, 0, imgIncoming );
                else if ( ( calllogentry.IOM == ACallLog.IOM.IOM_MISSED ) && ( imgMissed != null ) )
                    Cached.BltFast( 0, 0, imgMissed );
                else if ( ( calllogentry.IOM == ACallLog.IOM.IOM_OUTGOING ) && ( imgOutgoing != null ) )
                    Cached.BltFast( 0, 0, imgOutgoing );

                if ( imgMid != null )
                    Cached.Blt( new GDRect( AScale.Scale( 41 ), 0, DWidth - AScale.Scale( 9 ), AScale.Scale( 45 ) ), imgMid );
                if ( imgRight != null )
                    Cached.BltFast( DWidth - AScale.Scale( 9 ), 0, imgRight );

                // The Graphics object is disposed by the using block before ReleaseDC hands the
                // device context back.
                IntPtr hDC = Cached.GetDC();
                using ( System.Drawing.Graphics Gfx = System.Drawing.Graphics.FromHdc( hDC ) )
                {
                    System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
                    sf.LineAlignment = System.Drawing.StringAlignment.Center;

                    // Text box 42 in from the left and 20 high. The first line has the title on
                    // the left and the time or date on the right; r.Y then moves it 16 down for
                    // the number on the left and the duration on the right.
                    System.Drawing.Rectangle r = new System.Drawing.Rectangle( AScale.Scale( 42 ), AScale.Scale( 5 ), DWidth - AScale.Scale( 48 ), AScale.Scale( 20 ) );

                    // With no name, the number becomes the bold title and is left off the second
                    // line.
                    if ( calllogentry.Name.Length < 1 )
                        Gfx.DrawString( calllogentry.Number, Font, ASkin.ForeColor, r, sf );
                    else
                        Gfx.DrawString( calllogentry.Name, Font, ASkin.ForeColor, r, sf );

                    sf.Alignment = System.Drawing.StringAlignment.Far;

                    // Entries from today show the time of day; older ones show the date.
                    if ( calllogentry.StartTime.ToLongDateString() == DateTime.Now.ToLongDateString() )
                        Gfx.DrawString( calllogentry.StartTime.ToShortTimeString(), SmallFont, ASkin.ForeColor, r, sf );
                    else
                        Gfx.DrawString( calllogentry.StartTime.ToShortDateString(), SmallFont, ASkin.ForeColor, r, sf );

                    sf.Alignment = System.Drawing.StringAlignment.Near;

                    r.Y += AScale.Scale( 16 );
                    if ( calllogentry.Name.Length > 0 )
                        Gfx.DrawString( calllogentry.Number, SmallFont, ASkin.ForeColor, r, sf );

                    // Missed calls show no duration.
                    if ( ( calllogentry.IOM == ACallLog.IOM.IOM_OUTGOING ) || ( calllogentry.IOM == ACallLog.IOM.IOM_INCOMING ) )
                    {
                        sf.Alignment = System.Drawing.StringAlignment.Far;
                        Gfx.DrawString( FormatDuration(calllogentry.Duration), SmallFont, ASkin.ForeColor, r, sf );
                    }
                }
                Cached.ReleaseDC( hDC );
            }

            /// <summary>
            /// Hours are shown only when there is at least one, without padding; minutes and
            /// seconds are always two digits. Example: 65 gives "01:05", and 3725 gives "1:02:05".
            /// </summary>
            string FormatDuration( int Seconds )
            {
                TimeSpan t = TimeSpan.FromSeconds( Seconds );
                
                string tString = "";
                if ( t.Hours > 0 )
                    tString = t.Hours.ToString() + ":";

                tString += t.Minutes.ToString( "00" ) + ":" + t.Seconds.ToString( "00" );

                return tString;
            }

            /// <summary>
            /// With a cached render the row is one blit. Otherwise the three skin parts are drawn
            /// at the row's place, and DrawText adds the text.
            /// </summary>
            public override void DrawGfx( GapiSurface Surface, System.Drawing.Point TopLeft )
            {
                if ( Cached != null )
                {
                    Surface.BltFast( DLeft + TopLeft.X, DTop + TopLeft.Y, Cached );
                }
                else
                {
                    if ( calllogentry == null ) return;

                    if ( ( calllogentry.IOM == ACallLog.IOM.IOM_INCOMING ) && ( imgIncoming != null ) )
                        Surface.BltFast( DLeft + TopLeft.X, DTop + TopLeft.Y, imgIncoming );
                    else if ( ( calllogentry.IOM == ACallLog.IOM.IOM_MISSED ) && ( imgMissed != null ) )
                        Surface.BltFast( DLeft + TopLeft.X, DTop + TopLeft.Y, imgMissed );
                    else if ( ( calllogentry.IOM == ACallLog.IOM.IOM_OUTGOING ) && ( imgOutgoing != null ) )
                        Surface.BltFast( DLeft + TopLeft.X, DTop + TopLeft.Y, imgOutgoing );

                    if ( imgMid != null )
                        Surface.Blt( new GDRect( DLeft + TopLeft.X + AScale.Scale( 41 ), DTop + TopLeft.Y, DRight + TopLeft.X - AScale.Scale( 9 ), DTop + TopLeft.Y + AScale.Scale( 45 ) ), imgMid );
                    if ( imgRight != null )
                        Surface.BltFast( DRight + TopLeft.X - AScale.Scale( 9 ), DTop + TopLeft.Y, imgRight );
                }
            }

            public override void DrawText( System.Drawing.Graphics Gfx, System.Drawing.Point TopLeft )
            {
                // A cached render already has the text in it.
                if ( Cached != null ) return;
                if ( calllogentry == null ) return;

                System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
                sf.LineAlignment = System.Drawing.StringAlignment.Center;

                System.Drawing.Rectangle r = new System.Drawing.Rectangle( DLeft + TopLeft.X + AScale.Scale( 42 ), DTop + TopLeft.Y + AScale.Scale( 5 ), DWidth - AScale.Scale( 48 ), AScale.Scale( 20 ) );

                if ( calllogentry.Name.Length < 1 )
                    Gfx.DrawString( calllogentry.Number, Font, ASkin.ForeColor, r, sf );
                else
                    Gfx.DrawString( calllogentry.Name, Font, ASkin.ForeColor, r, sf );

                sf.Alignment = System.Drawing.StringAlignment.Far;

                if ( calllogentry.StartTime.ToLongDateString() == DateTime.Now.ToLongDateString() )
                    Gfx.DrawString( calllogentry.StartTime.ToShortTimeString(), SmallFont, ASkin.ForeColor, r, sf );
                else
                    Gfx.DrawString( calllogentry.StartTime.ToShortDateString(), SmallFont, ASkin.ForeColor, r, sf );

                sf.Alignment = System.Drawing.StringAlignment.Near;

                r.Y += AScale.Scale( 16 );
                if ( calllogentry.Name.Length > 0 )
                    Gfx.DrawString( calllogentry.Number, SmallFont, ASkin.ForeColor, r, sf );

                if ( ( calllogentry.IOM == ACallLog.IOM.IOM_OUTGOING ) || ( calllogentry.IOM == ACallLog.IOM.IOM_INCOMING ) )
                {
                    sf.Alignment = System.Drawing.StringAlignment.Far;
                    Gfx.DrawString( FormatDuration( calllogentry.Duration ), SmallFont, ASkin.ForeColor, r, sf );
                }
            }
        }

        /// <summary>
        /// An empty row, 1 wide and 30 high, placed after the last entry. With a null entry it
        /// draws nothing, and its Cache returns at once.
        /// </summary>
        public class CCallLogEntrySpacer : CCallLogEntry
        {
            public CCallLogEntrySpacer()
                : base( null )
            {
                Width = 1;
                Height = 30;
            }
        }
    }
}
