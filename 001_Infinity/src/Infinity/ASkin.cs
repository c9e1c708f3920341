/*
 * Locates and loads skin graphics, and holds the current skin's colours, brushes and softkey
 * positions as shared static state. The image loaders build paths from StartupPath and the current
 * Skin name, try the active skin first and then fixed fallback folders, and return null instead of
 * throwing when nothing loads. InitWallpaper turns one image file into a screen-sized GapiSurface
 * by stretching, centring, tiling or using a square canvas, and takes its screen sizes from
 * AScale. IconFromFile resolves executables and .lnk shortcut targets, including registry
 * associations read by FindAssoc, pulls one icon through coredll ExtractIconEx and converts it to
 * a colour-keyed surface.
 */
using System;
using System.Text;
using System.Drawing;
using System.Runtime.InteropServices;
using GapiDrawNet;
using System.Drawing.Imaging;

namespace Infinity
{
    public class ASkin
    {
        /// <summary>
        /// Native icon extraction from the device core library; ExtractIconFromExe fills one handle
        /// slot per size array and releases every non-zero handle with DestroyIcon.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        private static extern int ExtractIconEx(string szFileName, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);
        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        private static extern int DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Name of the active skin folder under StartupPath\skins; both PNG loaders try it before
        /// the default folder, so changing it affects every later lookup.
        /// </summary>
        public static string Skin = "default";

        public static int TaskbarHeight = 26;

        /// <summary>
        /// Derives the folder from the CodeBase URI of the assembly that invoked this getter;
        /// Uri.LocalPath turns the file URI into a plain path before the file name is dropped, so
        /// calls from ASkin's own loaders resolve to this assembly's folder.
        /// </summary>
        public static string StartupPath
        {
            get
            {
                return System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath);
            }
        }

        /// <summary>
        /// Brushes used to paint text and returned by CustomColor.GetBrush; the Color fields below
        /// are separate values, so a skin change has to set both to keep brush and colour lookups
        /// in step.
        /// </summary>
        private static Brush _ForeColor = new SolidBrush(Color.FromArgb(40, 40, 40));
        private static Brush _ForeColor2 = new SolidBrush(Color.FromArgb(255, 255, 255));
        private static Brush _ForeColor3 = new SolidBrush(Color.FromArgb(40, 40, 40));

        public static Brush ForeColor
        {
            get { return _ForeColor; }
            set { _ForeColor = value; }
        }
        public static Brush ForeColor2
        {
            get { return _ForeColor2; }
            set { _ForeColor2 = value; }
        }
        public static Brush ForeColor3
        {
            get { return _ForeColor3; }
            set { _ForeColor3 = value; }
        }

        /// <summary>
        /// Colour values read by CustomColor.GetColor; they start with the same values as the
        /// brushes but are not tied to them.
        /// </summary>
        public static Color ColorForeColor = Color.FromArgb(40, 40, 40);
        public static Color ColorForeColor2 = Color.FromArgb(255, 255, 255);
        public static Color ColorForeColor3 = Color.FromArgb(40, 40, 40);

        private static Color _BGColor = Color.FromArgb(231, 231, 231);
        /// <summary>
        /// Magenta is the colour key for icon surfaces: IconFromFile clears the bitmap to it before
        /// drawing the icon and then marks it transparent, so magenta pixels inside an icon
        /// disappear too.
        /// </summary>
        private static Color BG8Color = Color.Magenta;

        public static Color BGColor
        {
            get { return _BGColor; }
            set { _BGColor = value; }
        }

        private static Color _EditColor = Color.Green;
        private static Color _DeleteColor = Color.Red;

        public static Color EditColor
        {
            get { return _EditColor; }
            set { _EditColor = value; }
        }
        public static Color DeleteColor
        {
            get { return _DeleteColor; }
            set { _DeleteColor = value; }
        }

        /// <summary>
        /// Parses an "x,y" setting, e.g. "12,30" gives (12,30); parts past the second are ignored,
        /// and null, a missing part or non-numeric text all fall into the catch and give (0,0).
        /// </summary>
        public static Point PointFromSetting(string s)
        {
            try
            {
                string[] x = s.Split(',');
                return new Point(Convert.ToInt32(x[0]), Convert.ToInt32(x[1]));
            }
            catch
            {
                return new Point(0, 0);
            }
        }
        /// <summary>
        /// Parses "r,g,b" into an opaque colour, e.g. "255,128,0" gives orange; anything Split or
        /// Convert cannot handle, or a component outside 0-255 that Color.FromArgb rejects, yields
        /// Black.
        /// </summary>
        public static Color ColorFromSetting(string s)
        {
            try
            {
                string[] x = s.Split(',');
                return Color.FromArgb(Convert.ToInt32(x[0]), Convert.ToInt32(x[1]), Convert.ToInt32(x[2]));
            }
            catch
            {
                return Color.Black;
            }
        }

        public static Point LeftSoftkey = new Point(7, 15);
        public static Point RightSoftkey = new Point(52, 15);

        public static Point TopSoftkey = new Point(47, 30);
        public static Point BottomSoftkey = new Point(47, 49);

        /// <summary>
        /// Returns an 8-Bit PNG file
        /// </summary>
        public static GapiSurface PNG8FromFile(string File)
        {
            string filepath;
            try
            {
                filepath = "";
                // First hit wins: the name as a full path, then the skin folder, skins\default,
                // the skin's widgets folder and finally widgets\gfx. Every test after the first
                // appends .png, so "bar" with Skin "blue" next tries
                // StartupPath\skins\blue\bar.png.
                if (System.IO.File.Exists(File))
                    filepath = File;
                else if (System.IO.File.Exists(StartupPath + "\\skins\\" + ASkin.Skin + "\\" + File + ".png"))
                    filepath = StartupPath + "\\skins\\" + ASkin.Skin + "\\" + File + ".png";
                else if (System.IO.File.Exists(StartupPath + "\\skins\\default\\" + File + ".png"))
                    filepath = StartupPath + "\\skins\\default\\" + File + ".png";
                else if (System.IO.File.Exists(StartupPath + "\\skins\\" + ASkin.Skin + "\\widgets\\" + File + ".png"))
                    filepath = StartupPath + "\\skins\\" + ASkin.Skin + "\\widgets\\" + File + ".png";
                else if (System.IO.File.Exists(StartupPath + "\\widgets\\gfx\\" + File + ".png"))
                    filepath = StartupPath + "\\widgets\\gfx\\" + File + ".png";
                else
                    return null;

                // Any load failure, and any exception from the path tests, lands in the catch and
                // returns null, so callers must check for null.
                return new GapiSurface(filepath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a 32-Bit PNG file
        /// </summary>
        public static GapiRgbaSurface PNGFromFile(string File)
        {
            string filepath = "";
            // Same search order as PNG8FromFile with two softkey folders added at the end; here
            // only the surface construction is inside the try.
            if (System.IO.File.Exists(File))
                filepath = File;
            else if (System.IO.File.Exists(StartupPath + "\\skins\\" + ASkin.Skin + "\\" + File + ".png"))
                filepath = StartupPath + "\\skins\\" + ASkin.Skin + "\\" + File + ".png";
            else if (System.IO.File.Exists(StartupPath + "\\skins\\default\\" + File + ".png"))
                filepath = StartupPath + "\\skins\\default\\" + File + ".png";
            else if (System.IO.File.Exists(StartupPath + "\\skins\\" + ASkin.Skin + "\\widgets\\" + File + ".png"))
                filepath = StartupPath + "\\skins\\" + ASkin.Skin + "\\widgets\\" + File + ".png";
            else if (System.IO.File.Exists(StartupPath + "\\widgets\\gfx\\" + File + ".png"))
                filepath = StartupPath + "\\widgets\\gfx\\" + File + ".png";
            else if (System.IO.File.Exists(StartupPath + "\\skins\\" + ASkin.Skin + "\\softkeys\\" + File + ".png"))
                filepath = StartupPath + "\\skins\\" + ASkin.Skin + "\\softkeys\\" + File + ".png";
            else if (System.IO.File.Exists(StartupPath + "\\softkeys\\gfx\\" + File + ".png"))
                filepath = StartupPath + "\\softkeys\\gfx\\" + File + ".png";
            else
                return null;


            try
            {
                // Loaded as a 32-bit RGBA surface rather than the 8-bit surface PNG8FromFile
                // builds.
                return new GapiRgbaSurface(filepath, RgbaSurfaceOptions.Surface32Bit);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Resizes a PNG/BMP surface
        /// </summary>
        /// <param name="File">Image file to load</param>
        /// <param name="dstRect">Target size</param>
        /// <returns>The resized surface, or null on failure</returns>
        public static GapiSurface Resize(string File, Rectangle dstRect)
        {
            // Only dstRect's Width and Height are used: the whole source is scaled into a new
            // surface of that size, the source is disposed by the using block, and the returned
            // surface belongs to the caller.
            try
            {
                using (GapiSurface FImage
                = new GapiSurface(File))
                {
                    GapiSurface Out = new GapiSurface(dstRect.Width, dstRect.Height);
                    Out.Blt(new GDRect(0, 0, dstRect.Width, dstRect.Height), FImage);

                    return Out;

                }
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Returns a 32-Bit embedded PNG file.
        /// </summary>
        /// <param name="Resource">Fully-Qualified path is like [APlugin.Forms.testskin.bar.png], where APlugin is the assembly name</param>
        public static GapiRgbaSurface PNGFromEmbedded(string Resource)
        {
            try
            {
                // Reads from the calling assembly's manifest, so Resource must name a resource
                // there; the cast expects a MemoryStream, and a missing resource or another stream
                // type ends in the catch and returns null.
                System.IO.MemoryStream ms = (System.IO.MemoryStream)System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(Resource);
                byte[] by = ms.ToArray();
                // The surface is built from the copied byte array, which is why the stream can be
                // closed afterwards.
                GapiRgbaSurface Image = new GapiRgbaSurface(by);
                ms.Close();

                return Image;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a wallpaper surface from an image file using the given mode
        /// </summary>
        public static GapiSurface InitWallpaper(string fn, bool DoResize, WallpaperMode WallpaperOption)
        {
            try
            {
                if (WallpaperOption == WallpaperMode.Stretched)
                {
                    // Forced resize: the target is FullWidth*Ratio by FullHeight*Ratio, which
                    // equals the raw screen size when it divides by Ratio; e.g. 480x640 with Ratio
                    // 2 gives 240*2=480 by 320*2=640, while a width of 481 would give 480.
                    if (DoResize)
                    {
                        // resize the wallpaper
                        GapiSurface Scaled = Resize(fn, new Rectangle(0, 0, AScale.FullWidth*AScale.Ratio, AScale.FullHeight*AScale.Ratio));

                        int h = AScale.FullHeight*AScale.Ratio;

                        GapiSurface Surf = new GapiSurface(AScale.FullWidth*AScale.Ratio, h);
                        GDRect Rdst = new GDRect(0, 0, Surf.Width, Surf.Height);
                        // Scaled and Surf have the same size, so this Blt copies one to one; if
                        // Resize returned null, the Width access throws and the outer catch
                        // returns null.
                        GDRect R = new GDRect(0, 0, Scaled.Width, Scaled.Height);

                        Surf.Blt(Rdst, Scaled, R);

                        Scaled.Dispose();

                        return Surf;
                    }
                    else
                    {
                        // Without a forced resize the image keeps its native resolution when it
                        // covers the screen; one smaller than the screen in either dimension is
                        // disposed and the call repeats with DoResize true.
                        GapiSurface FImage = new GapiSurface(fn);

                        if (FImage.Width < AScale.DFullWidth || FImage.Height < AScale.DFullHeight)
                        {
                            FImage.Dispose();
                            return InitWallpaper(fn, true, WallpaperOption);
                        }

                        int nh = AScale.DFullHeight;
                        GapiSurface nImage = new GapiSurface(AScale.DFullWidth, nh);

                        // A wider image is scaled down with its aspect ratio kept by taking a
                        // source strip as tall as the screen height times the width ratio, capped
                        // at the image height. E.g. a 240x320 screen and a 480x800 image give
                        // ReMul 2 and nh 640, so the top 480x640 is scaled to 240x320 and the rest
                        // is cut off.
                        if (FImage.Width > AScale.DFullWidth)
                        {
                            double ReMul = (double)FImage.Width / AScale.DFullWidth;
                            nh = (int)((nImage.Height * ReMul) + 0.5);
                            if (nh > FImage.Height)
                                nh = FImage.Height;

                            nImage.Blt(new GapiDrawNet.GDRect(0, 0, nImage.Width, nImage.Height),
                                   FImage, new GapiDrawNet.GDRect(0, 0, FImage.Width, nh));
                        }
                        else
                        {
                            // Same width as the screen: copied unscaled at the origin, starting
                            // from the image's top row.
                            nImage.BltFast(0, 0, FImage);
                        }
                        FImage.Dispose();

                        return nImage;
                    }
                }
                else
                    if (WallpaperOption == WallpaperMode.Centered)
                    {
                        GapiSurface Output = null;

                        GapiSurface Image = null;

                        Image = new GapiSurface(fn);
                        try
                        {
                            Output = new GapiSurface(AScale.DFullWidth, AScale.DFullHeight);
                            // Black shows around an image smaller than the screen.
                            Output.FillRect(Color.Black);

                            // The destination is centred from half sizes: on a 240x320 screen a
                            // 100x50 image spans (70,135) to (170,185); halves round down, so an
                            // odd width such as 101 gets a 100-pixel span.
                            Output.Blt(new GDRect(Output.Width / 2 - Image.Width / 2, Output.Height / 2 - Image.Height / 2, Output.Width / 2 + Image.Width / 2, Output.Height / 2 + Image.Height / 2),
                                   Image);
                        }
                        finally
                        {
                            // Image is disposed even when the Output setup throws; the exception
                            // still reaches the outer catch, which makes the method return null.
                            if (Image != null)
                                Image.Dispose();
                        }

                        return Output;

                    }
                    else
                        if (WallpaperOption == WallpaperMode.Tiled)
                        {
                            GapiSurface Output = null;

                            GapiSurface Image = null;

                            Image = new GapiSurface(fn);
                            try
                            {
                                Output = new GapiSurface(AScale.DFullWidth, AScale.DFullHeight);
                                Output.FillRect(Color.Black);
                                // Tiles from the top-left in image-sized steps until the screen is
                                // covered, e.g. 100-pixel tiles on a 240-wide screen are placed at
                                // x = 0, 100 and 200, and the last one runs past the edge.
                                for (int y = 0; y < Output.Height; y += Image.Height)
                                    for (int x = 0; x < Output.Width; x += Image.Width)
                                        Output.BltFast(x, y, Image);

                            }
                            finally
                            {
                                if (Image != null)
                                    Image.Dispose();
                            }

                            return Output;
                        }
                        else
                            if (WallpaperOption == WallpaperMode.Smart)
                            {
                                // biggest dimension will be used here because they usually work
                                // in both panoramic and portrait modes
                                int bigdim = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                                if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > bigdim)
                                    bigdim = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

                                GapiSurface Output = null;

                                GapiSurface Image = null;

                                Image = new GapiSurface(fn);
                                try
                                {
                                    // The square's side is the larger screen dimension, e.g.
                                    // 480x640 gives a 640x640 surface.
                                    Output = new GapiSurface(bigdim, bigdim);
                                    Output.FillRect(Color.Black);
                                    Output.Blt(Image);

                                }
                                finally
                                {
                                    if (Image != null)
                                        Image.Dispose();
                                }

                                return Output;
                            }

            }
            catch
            {

            }

            // Reached when any step throws or the mode is none of the four handled values.
            return null;
        }

        /// <summary>
        /// Stretches a PNG to cover the full VGA screen. Old function
        /// </summary>
        public static GapiSurface InitWallpaper(string fn)
        {
            // Stretched without a forced resize, so images that cover the screen keep their native
            // resolution.
            return InitWallpaper(fn, false, WallpaperMode.Stretched);
        }

        /// <summary>
        /// Tries to extract an icon from an image file
        /// </summary>
        public static GapiSurface IconFromFile(string Filename)
        {
            // Stays null unless every step succeeds; the caller gets either a colour-keyed surface
            // or null, never an exception.
            GapiSurface Image = null;

            // Only the large icon is requested here; a shortcut that does not parse gives no icon.
            Icon ico = null;
            try { ico = ExtractIconFromExe(Filename, true); }
            catch { }

            if (ico != null)
            {
                try
                {
                    // The icon is drawn onto a magenta bitmap and round-tripped through BMP bytes
                    // because the GapiSurface is built from an image buffer; the ColorKey then
                    // hides the magenta background.
                    using (Bitmap tmpimage = new Bitmap(ico.Width, ico.Height))
                    {
                        using (Graphics g = Graphics.FromImage(tmpimage))
                        {
                            g.Clear(BG8Color);
                            g.DrawIcon(ico, 0, 0);
                        }
                        using (System.IO.MemoryStream MS = new System.IO.MemoryStream())
                        {
                            tmpimage.Save(MS, ImageFormat.Bmp);
                            byte[] Buffer = MS.ToArray();
                            Image = new GapiSurface(Buffer);
                            Image.ColorKey = BG8Color;
                            MS.Close();
                        }
                    }
                }
                catch
                {
                }
                // The Icon is a clone this method owns, so it is disposed once its pixels have
                // been copied.
                ico.Dispose();
            }

            return Image;
        }

        /// <summary>
        /// Tries to read the Rai and Classes association of a file
        /// </summary>
        private static string FindAssoc(string s)
        {
            // Returns "" when neither registry key exists; the length checks below leave an empty
            // result unchanged.
            string result = "";
            //try sessions
            if (s.Replace(" ", "") != s)
                s = s.Substring(0, s.IndexOf(" "));
            // Text after the first space is cut before the lookup. HKLM Shell\Rai\<s> value "1" is
            // tried first; only when that key is missing is the DefaultIcon default value under
            // ClassesRoot read, with colons removed from the key name.
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Shell\\Rai\\" + s, false);
            if (rk != null)
            {
                //first try associated file by session type
                result = (string)rk.GetValue("1", "");
                rk.Close();
            }
            else
            {
                //don't want Microsoft.WindowsMobile.Status.FileAssociation.Parse, non-compatible with smartphone
                rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(s.Replace(":", "") + "\\DefaultIcon", false);
                if (rk != null)
                {
                    result = (string)rk.GetValue(null, "");
                    rk.Close();
                }
            }


            //is this an association to another session? (like :pim:task)
            if (result.StartsWith(":"))
                result = FindAssoc(result);

            //add base path if not in result
            if (result.Length > 1 && !result.StartsWith("\\"))
                result = "\\Windows\\" + result;

            //special check, strip session commandline off of the executable file path
            if (result.Length > 1 && !result.EndsWith("\"") && result.Replace(" ", "") != result)
                result = result.Split(' ')[0];


            // Results starting with ':' are resolved again recursively, relative results get
            // \Windows\ in front, and an unquoted result with spaces keeps only its first word,
            // e.g. "app.exe -x" becomes "\Windows\app.exe". A value like "icons.dll,-5" keeps its
            // ",index" suffix, which callers split themselves.
            return result;
        }

        /// <summary>
        /// Extracts the first icon of a file
        /// </summary>
        private static Icon ExtractIconFromExe(string file, bool large)
        {
            return ExtractIconFromExe(file, large, 0);
        }


        /// <summary>
        /// Tries to get an icon from .lnk and .exe files (and more maybe?)
        /// </summary>
        private static Icon ExtractIconFromExe(string file, bool large, int IconIndex)
        {
            // A missing file yields null before any parsing. For a .lnk, the text target is parsed
            // so that file, and sometimes IconIndex, point at the icon source; if no branch finds
            // an existing file, file stays the .lnk path and ExtractIconEx is called on it.
            if (!System.IO.File.Exists(file))
                return null;

            if (file.ToLower().EndsWith(".lnk"))
            {
                System.IO.StreamReader SR = new System.IO.StreamReader(file, Encoding.Default);
                string sll = SR.ReadLine();

                // Skips blank lines and lines starting with ';'; the first other line is the
                // shortcut target, and a file with no such line returns null.
                while (sll != null && (sll.Length < 1 || sll.StartsWith(";")))
                    sll = SR.ReadLine();

                SR.Close();

                if (sll == null)
                    return null;

                // Everything up to and including the first '#' is dropped; with no '#', IndexOf
                // gives -1 and the whole line is kept.
                sll = sll.Substring(sll.IndexOf("#") + 1); // strip the # character.

                if (sll.StartsWith("\"\\"))
                {
                    // quoted path .. verify that is the file, else use the paths listed at the end

                    string testfile = sll.Substring(1, sll.LastIndexOf("\"") - 1);
                    // testfile is the text between the first and the last quote, e.g. a line
                    // "\a\b.exe" -x yields \a\b.exe; when that file is missing, file remains the
                    // .lnk.
                    if (System.IO.File.Exists(testfile))
                        file = testfile;
                }
                else
                    if (sll.StartsWith(":")) // special case: window type
                    {
                        // '?' separates the target from an icon or association part; ss[0] holds
                        // the text before the first '?' and ss[1] the text after it.
                        if (sll.Replace("?", "") != sll)
                        {
                            string[] ss = sll.Split('?');
                            if (ss[1].StartsWith(":"))
                            {
                                // special case 2: another shortcut type associated
                                // ie..
                                // :file:\\windows\test.flv?:rai:setting:media_movies
                                // my guess is first try the first rai path, else get
                                // the last association and get that file type association.

                                string newtest = FindAssoc(ss[1]);
                                // The association of the part after '?' is preferred; the target's
                                // own association is only the fallback.
                                if (System.IO.File.Exists(newtest))
                                    file = newtest;
                                else
                                {
                                    newtest = FindAssoc(ss[0]);
                                    if (System.IO.File.Exists(newtest))
                                        file = newtest;
                                }
                            }
                            else
                            {
                                string IndexText = ss[1].Substring(ss[1].LastIndexOf(",") + 1);
                                // The index after the last comma must be numeric; otherwise the
                                // exception is not caught here and reaches IconFromFile.
                                IconIndex = Convert.ToInt32(IndexText);

                                // The part before the last comma is the icon file, e.g.
                                // "icons.dll,3" gives file \Windows\icons.dll and index 3.
                                string icofile = ss[1].Substring(0, ss[1].LastIndexOf(","));
                                if (icofile.StartsWith("\\"))
                                    file = icofile;
                                else
                                    file = "\\Windows\\" + icofile;

                                // Recursive call with the explicit index; if it finds nothing, the
                                // target's association is tried with the same index.
                                Icon tryicon = ExtractIconFromExe(file, large, IconIndex);
                                if (tryicon == null)
                                {
                                    // try association to the file
                                    if (ss[0].StartsWith(":"))
                                        ss[0] = FindAssoc(ss[0]);
                                    if (System.IO.File.Exists(ss[0]))
                                        return ExtractIconFromExe(ss[0], large, IconIndex);
                                }
                                else
                                    return tryicon;
                            }

                        }
                        else
                        {
                            // window type, ie ":rai:setting:media_video"
                            // we need to find the dll file and index number associated with this setting
                            // let's find a registry key that is a match.

                            string n = FindAssoc(sll);

                            if (System.IO.File.Exists(n))
                                file = n;

                        }
                    }
                    else
                        if (sll.Replace("?", "") != sll)
                        {
                            // there's a ? sign in the icon index
                            string[] ss = sll.Split('?');
                            // Unlike the ':' branch, the association found here may be
                            // "file,index", which is split and used directly; otherwise any
                            // command after the first space is stripped from an unquoted target.
                            if (ss[1].StartsWith(":"))
                            {
                                // association?
                                string tmp = FindAssoc(ss[1]);
                                if (System.IO.File.Exists(tmp))
                                    file = tmp;
                                else
                                    if (tmp.Replace(",", "") != tmp)
                                    {
                                        string[] FileAndIndex = tmp.Split(',');
                                        if (System.IO.File.Exists(FileAndIndex[0]))
                                            return ExtractIconFromExe(FileAndIndex[0], large, Convert.ToInt32(FileAndIndex[1]));
                                    }
                                    else
                                    {
                                        // strip out command
                                        if (ss[0].Replace(" ", "") != ss[0] && !ss[0].StartsWith("\""))
                                            ss[0] = ss[0].Substring(0, ss[0].IndexOf(" "));

                                        if (System.IO.File.Exists(ss[0]))
                                            file = ss[0];
                                    }
                            }
                            else
                            {
                                // Same file,index parsing as the ':' branch; a non-numeric index
                                // throws out of this method in the same way.
                                string IndexText = ss[1].Substring(ss[1].LastIndexOf(",") + 1);
                                IconIndex = Convert.ToInt32(IndexText);

                                string icofile = ss[1].Substring(0, ss[1].LastIndexOf(","));
                                if (icofile.StartsWith("\\"))
                                    file = icofile;
                                else
                                    file = "\\Windows\\" + icofile;

                                Icon tryicon = ExtractIconFromExe(file, large, IconIndex);
                                if (tryicon == null)
                                {
                                    // try association to the file
                                    if (ss[0].StartsWith(":"))
                                        ss[0] = FindAssoc(ss[0]);
                                    else
                                        if (!ss[0].StartsWith("\\"))
                                            ss[0] = "\\Windows\\" + ss[0];

                                    // Unlike the ':' branch, a plain relative target is also given
                                    // the \Windows\ prefix before it is tested.
                                    if (System.IO.File.Exists(ss[0]))
                                        return ExtractIconFromExe(ss[0], large, IconIndex);
                                }
                                else
                                    return tryicon;

                            }
                        }
                        else
                            if (sll.StartsWith("\\"))
                            {
                                // Arguments after the first space are dropped, e.g. \a\b.exe -x
                                // leaves \a\b.exe.
                                if (sll.Replace(" ", "") != sll)
                                    sll = sll.Substring(0, sll.IndexOf(" "));

                                // no parameters, possibly simply a path
                                if (System.IO.File.Exists(sll))
                                    file = sll;
                            }
                            else
                            {
                                // assume it's the filename itself
                                string testname = "\\Windows\\" + sll;
                                // A bare name is looked up in \Windows only.
                                if (System.IO.File.Exists(testname))
                                    file = testname;
                            }
            }

            int IconCount = 0;

            // Single-slot arrays: one icon is requested at IconIndex, and a zero handle means no
            // icon was put in that slot.
            IntPtr[] Icons = new IntPtr[1]; Icons[0] = IntPtr.Zero;
            IntPtr[] Icons2 = new IntPtr[1]; Icons2[0] = IntPtr.Zero;

            try
            {
                // This function enables you to get the icon associated with a specified file name.
                // API does not support UNC path.
                if (large)
                {
                    // The arrays swap roles by size so the requested size always lands in Icons2,
                    // the only array read below; the other slot may still receive a handle, which
                    // finally releases.
                    IconCount = ExtractIconEx(file, IconIndex, Icons2, Icons, 1);
                }
                else
                {
                    IconCount = ExtractIconEx(file, IconIndex, Icons, Icons2, 1);
                }

                // If the function succeeds, the return value is the number of icons successfully
                // extracted from the given file.
                if (IconCount > 0 && Icons2[0] != IntPtr.Zero)
                {
                    //You must use this handle only once within your application. If you need to use the same image several
                    //times, you must create a private copy of the returned icons. For example, the following function creates
                    //a new icon from a handle.
                    return (Icon)Icon.FromHandle(Icons2[0]).Clone();
                }
                else return null;
            }
            // If the application cannot find a corresponding icon file, it may throw an exception.
            catch (Exception)
            {
            }
            finally
            {
                // Irrespective of whether an icon is successfully retrieved or not, loop through
                // all icons listed in the array and destroy all icon handles present in the array.
                // This step is required to make sure no resources are kept in memory for any
                // longer than necessary.

                foreach (IntPtr Handle in Icons2)
                    if (Handle != IntPtr.Zero)
                        DestroyIcon(Handle);

                // The icon returned above is a clone, so destroying the original handles here,
                // which also runs after that return, leaves it valid.
                foreach (IntPtr Handle in Icons)
                    if (Handle != IntPtr.Zero)
                        DestroyIcon(Handle);
            }
            // Reached only when ExtractIconEx or the icon copy throws.
            return null;
        }


    }
}
