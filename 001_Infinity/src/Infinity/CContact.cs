/*
 * Represents one Pocket Outlook contact as a row in a scrolling list, holding its display name,
 * phone numbers, thumbnail and unread message count. The constructor loads a frame and a
 * placeholder icon once for all instances, collects the contact's non-empty numbers, and turns its
 * picture into a framed thumbnail. Drawing has two paths. After Cache() has built a bitmap holding
 * the icon and the name, DrawGfx blits that bitmap and DrawText does nothing. Otherwise DrawGfx
 * blits the icon and DrawText draws the name beside it. Rows sort by FileAs through CompareTo.
 */
using System;
using System.Collections;
using System.Drawing;
using GapiDrawNet;
using Microsoft.WindowsMobile.PocketOutlook;
using System.IO;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using Microsoft.WindowsMobile.Status;

namespace Infinity
{
    public class CContact : AControl, IComparable
    {
        public string FileAs = "";
        public ArrayList Messages = new ArrayList();
        public string[] Numbers = new string[0];
        /// <summary>
        /// Pre-rendered row bitmap built by Cache(); while it is non-null, both draw methods use it
        /// instead of drawing live.
        /// </summary>
        private GapiSurface Cached = null;
        private static Font Font = new Font("Tahoma", 13, FontStyle.Regular);
        /// <summary>
        /// Static, so the reassignment in every constructor changes the text brush for all contacts
        /// at once.
        /// </summary>
        private static Brush Color = ASkin.ForeColor;
        private GapiSurface _Image = null;
        private int _UnreadMessages;
        public Contact Contact;
        /// <summary>
        /// Frame and NoIcon are shared by all instances and loaded only by the first constructor
        /// that finds them null.
        /// </summary>
        static GapiRgbaSurface Frame = null;
        static GapiSurface NoIcon = null;

        public GapiSurface Image
        {
            get
            {
                if (_Image != null)
                {
                    return _Image;
                }
                // With no picture of its own, a contact shows the shared placeholder, so callers
                // get a non-null surface once any instance has been constructed.
                return NoIcon;
            }

            set
            {
                if (_Image != null)
                {
                    _Image.Dispose();
                    _Image = null;
                }

                // Builds a new framed thumbnail: background fill, the given surface blitted into
                // an inset rectangle, then the frame alpha-blended over it.
                _Image = new GapiSurface(AScale.Scale(38), AScale.Scale(38));
                _Image.FillRect(ASkin.BGColor);

                GDRect rect = new GDRect(AScale.Scale(3), AScale.Scale(3),
                    AScale.Scale(35), AScale.Scale(35));

                _Image.Blt(rect, value);
                _Image.AlphaBlt(Frame);
                // The setter takes ownership of the assigned surface and disposes it, so callers
                // must not use it afterwards.
                value.Dispose();
            }
        }

        public int UnreadMessages
        {
            get
            {
                return _UnreadMessages;
            }
            set
            {
                _UnreadMessages = value;
                // Negative counts are clamped to zero, so decrementing past zero stays at zero.
                if (_UnreadMessages < 0) _UnreadMessages = 0;
            }
        }

        public string SMSNumber
        {
            get
            {
                // Prefers the contact's mobile number as stored; otherwise it falls back to
                // Numbers[0], the first non-empty number in the constructor's fixed order. It
                // returns an empty string when there is none.
                string ReturnNumber = "";
                if (Contact != null)
                {
                    if (Contact.MobileTelephoneNumber != null
                    && Contact.MobileTelephoneNumber.Length > 0)
                    {
                        ReturnNumber = Contact.MobileTelephoneNumber;
                    } else
                    {
                        if (Numbers.Length > 0) ReturnNumber = Numbers[0];
                    }
                } else
                {
                    if (Numbers.Length > 0) ReturnNumber = Numbers[0];
                }

                if (ReturnNumber.Length < 1) return "";
                return ReturnNumber;
            }
        }

        static void AddNumber(ArrayList ar, string Number)
        {
            // Null and empty numbers are skipped, so Numbers only ever holds real entries.
            if (Number != null && Number.Length > 0) ar.Add(Number);
        }

        public CContact(Contact cnt)
        {
            Width = AScale.FullWidth;
            Height = 38;

            if (Frame == null) Frame = ASkin.PNGFromFile(@"contacts\frame");
            if (NoIcon == null)
            {
                using (GapiRgbaSurface t = ASkin.PNGFromFile(@"contacts\noicon"))
                {
                    NoIcon = new GapiSurface(AScale.Scale(38), AScale.Scale(38));
                    NoIcon.FillRect(ASkin.BGColor);
                    GDRect rect = new GDRect(AScale.Scale(3), AScale.Scale(3),
                        AScale.Scale(35), AScale.Scale(35));

                    if (t != null) NoIcon.AlphaBlt(ref rect, t);
                    if (Frame != null) NoIcon.AlphaBlt(Frame);
                }
            }

            if (cnt != null)
            {
                Contact = cnt;
                FileAs = cnt.FileAs;

                ArrayList NList = new ArrayList();
                // The order of these calls decides Numbers' order, so an assistant number, if
                // present, becomes Numbers[0].
                AddNumber(NList, cnt.AssistantTelephoneNumber);
                AddNumber(NList, cnt.Business2TelephoneNumber);
                AddNumber(NList, cnt.BusinessTelephoneNumber);
                AddNumber(NList, cnt.CarTelephoneNumber);
                AddNumber(NList, cnt.Home2TelephoneNumber);
                AddNumber(NList, cnt.HomeFaxNumber);
                AddNumber(NList, cnt.HomeTelephoneNumber);
                AddNumber(NList, cnt.MobileTelephoneNumber);
                AddNumber(NList, cnt.RadioTelephoneNumber);

                Numbers = new string[NList.Count];
                int i = 0;
                foreach (string NL in NList) {
                    // Spaces are stripped from each stored number.
                    Numbers[i] = NL.Replace(" ", "");
                    i++;
                }


                // Any failure converting the picture is swallowed, and the contact keeps the
                // placeholder icon.
                try
                {
                    if (cnt.Picture != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        // The picture is serialized as BMP bytes, because the GapiSurface
                        // constructor loads from an image byte array.
                        cnt.Picture.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                        Byte[] data = ms.ToArray();
                        Image = new GapiSurface(data);
                        ms.Close();
                    }
                }
                catch
                {
                }
            }

            Color = CustomColor.GetBrush("CContact", ASkin.ForeColor);
        }

        public override void Dispose()
        {
            if (Cached != null)
            {
                Cached.Dispose();
                Cached = null;
            }
        }

        public void Cache()
        {
            if (Cached != null)
            {
                Cached.Dispose();
                Cached = null;
            }

            // When caching is turned off, the old bitmap has already been released, so the row
            // falls back to live drawing.
            if (!Variables.Cache) return;

            Cached = new GapiSurface(AScale.DFullWidth, DHeight);
            Cached.FillRect(ASkin.BGColor);

            if (Image != null)
            {
                Cached.BltFast(0, 0, Image);
            }
            else
            {
                Cached.BltFast(0, 0, NoIcon);
            }

            IntPtr TDC = Cached.GetDC();
            // The Graphics object is disposed before ReleaseDC so the device context is no longer
            // in use when it is handed back.
            using (Graphics Gfx = Graphics.FromHdc(TDC))
            {
                StringFormat Frm = new StringFormat();
                Frm.LineAlignment = StringAlignment.Center;

                Gfx.DrawString(FileAs, Font, Color,
                    new Rectangle(AScale.Scale(40), 0, AScale.DFullWidth - AScale.Scale(40), DHeight), Frm);
            }
            Cached.ReleaseDC(TDC);

            // Once cached, the contact's own thumbnail is freed. Later reads of Image then return
            // NoIcon.
            if (_Image != null)
            {
                _Image.Dispose();
                _Image = null;
            }
        }

        public override void DrawGfx(GapiSurface Surface, Point TopLeft)
        {
            if (Cached != null)
            {
                Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y, Cached);
                return;
            }


            // The uncached path draws only the icon here; DrawText adds the name separately.
            if (Image != null)
            {
                Surface.BltFast(DLeft + TopLeft.X, DTop + TopLeft.Y, Image);
            }
        }

        public override void DrawText(System.Drawing.Graphics Gfx, Point TopLeft)
        {
            // Cached rows already contain the name, so drawing it again would duplicate the text.
            if (Cached != null) return;

            StringFormat StrFrm = new StringFormat();
            StrFrm.LineAlignment = StringAlignment.Center;

            Rectangle R = SRectangle(TopLeft);
            // Shifts the text past the thumbnail column, matching the offset used in Cache().
            R.X += AScale.Scale(40);


            Gfx.DrawString(FileAs, Font, Color, R, StrFrm);
        }



        public int CompareTo(object obj)
        {
            if (obj is CContact)
            {
                CContact oc = (CContact)obj;
                // Uses the culture-aware string comparison on FileAs.
                return FileAs.CompareTo(oc.FileAs);
            }
            else
            {
                // Throws for null and for any object that is not a CContact.
                throw new ArgumentException("object is not valid");
            }
        }
    }
}
