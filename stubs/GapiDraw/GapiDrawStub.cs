// Stand-in for the GapiDraw renderer and the parts of its .NET wrapper (GapiDrawNet) that are not in
// 001_Infinity/src/GapiDrawNet: surfaces are System.Drawing bitmaps, blits are GDI+ draws, and a
// surface's device context is a GDI+ HDC that the device stand-in's BitBlt copies from.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace GapiDrawNet
{
    public abstract class GapiObjectRef : IDisposable
    {
        protected GapiObjectRef() { Handle = CreateHandle(); }

        public IntPtr Handle { get; private set; }
        protected abstract IntPtr CreateHandle();
        protected abstract GapiResult DestroyHandle();

        protected void CheckResult(GapiResult r)
        {
            if (r != GapiResult.Ok) throw new InvalidOperationException("GapiDraw: " + r);
        }

        public virtual void Dispose()
        {
            if (Handle == IntPtr.Zero) return;
            CheckResult(DestroyHandle());
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>Left, top, right and bottom; right and bottom are exclusive.</summary>
    public struct GDRect
    {
        public int Left, Top, Right, Bottom;
        public GDRect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width { get { return Right - Left; } set { Right = Left + value; } }
        public int Height { get { return Bottom - Top; } set { Bottom = Top + value; } }
        public static explicit operator GDRect(Rectangle r) { return new GDRect(r.Left, r.Top, r.Right, r.Bottom); }
        internal Rectangle ToRectangle() { return Rectangle.FromLTRB(Left, Top, Right, Bottom); }
        internal static bool IsEmpty(ref GDRect r) { return r.Left == 0 && r.Top == 0 && r.Right == 0 && r.Bottom == 0; }
    }

    public struct KeyList
    {
        public int vkUp, vkDown, vkLeft, vkRight, vkA, vkB, vkC, vkStart;
    }

    /// <summary>An opaque surface over a 32-bit bitmap.</summary>
    public class GapiSurface : GapiObjectRef
    {
        static int handles;
        static readonly Dictionary<IntPtr, Graphics> dcs = new Dictionary<IntPtr, Graphics>();
        static readonly Dictionary<IntPtr, Bitmap> dcBitmaps = new Dictionary<IntPtr, Bitmap>();
        internal Bitmap Bmp;
        Color colorKey = Color.Empty;

        delegate int BitBltHandler(IntPtr dst, int x, int y, int w, int h, IntPtr src, int sx, int sy, uint rop);
        static BitBltHandler bitBlt = OnBitBlt;

        [DllImport("coredll.dll")]
        static extern void CoreDll_SetBitBltHandler(BitBltHandler handler);

        static GapiSurface()
        {
            try { CoreDll_SetBitBltHandler(bitBlt); } catch (Exception) { }
            DeviceHost.Init();
        }

        protected GapiSurface() { }

        public GapiSurface(int width, int height)
        {
            Bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(Bmp)) g.Clear(Color.Black);
        }

        public GapiSurface(string fileName) { Bmp = Load(File.ReadAllBytes(NativePath(fileName)), true); }
        public GapiSurface(byte[] imageBytes) { Bmp = Load(imageBytes, true); }

        internal static string NativePath(string path) { return path.Replace('\\', '/'); }

        /// <summary>Decodes an image into a 32-bit bitmap; opaque drops the alpha over black.</summary>
        internal static Bitmap Load(byte[] bytes, bool opaque)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            using (Image img = Image.FromStream(ms))
            {
                Bitmap b = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(opaque ? Color.Black : Color.Transparent);
                    g.CompositingMode = opaque ? CompositingMode.SourceOver : CompositingMode.SourceCopy;
                    g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                }
                return b;
            }
        }

        protected override IntPtr CreateHandle() { return new IntPtr(System.Threading.Interlocked.Increment(ref handles)); }

        protected override GapiResult DestroyHandle()
        {
            if (Bmp != null) Bmp.Dispose();
            Bmp = null;
            return GapiResult.Ok;
        }

        public int Width { get { return Bmp == null ? 0 : Bmp.Width; } }
        public int Height { get { return Bmp == null ? 0 : Bmp.Height; } }
        public Color ColorKey { set { colorKey = value; } }

        public IntPtr GetDC()
        {
            Graphics g = Graphics.FromImage(Bmp);
            IntPtr hdc = g.GetHdc();
            lock (dcs) { dcs[hdc] = g; dcBitmaps[hdc] = Bmp; }
            return hdc;
        }

        public void ReleaseDC(IntPtr hdc)
        {
            Graphics g;
            lock (dcs)
            {
                if (!dcs.TryGetValue(hdc, out g)) return;
                dcs.Remove(hdc);
                dcBitmaps.Remove(hdc);
            }
            g.ReleaseHdc(hdc);
            g.Dispose();
        }

        /// <summary>The device's BitBlt: copies from a held surface DC into another HDC.</summary>
        static int OnBitBlt(IntPtr dst, int x, int y, int w, int h, IntPtr src, int sx, int sy, uint rop)
        {
            Bitmap b;
            lock (dcs) if (!dcBitmaps.TryGetValue(src, out b)) return 0;
            using (Graphics g = Graphics.FromHdc(dst))
            {
                g.SetClip(PaintClip(dst));
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImage(b, new Rectangle(x, y, w, h), sx, sy, w, h, GraphicsUnit.Pixel);
            }
            return 1;
        }

        [DllImport("gdiplus.dll")]
        static extern int GdipReleaseDC(IntPtr graphics, IntPtr hdc);

        [DllImport("gdiplus.dll")]
        static extern int GdipGetDC(IntPtr graphics, out IntPtr hdc);

        [DllImport("gdiplus.dll")]
        static extern int GdipGetClipBounds(IntPtr graphics, out RectangleF rect);

        /// <summary>
        /// A device context copies only into the region being painted. Under Mono the HDC is the
        /// GDI+ graphics it came from, whose clip is that region; it is read with the DC let go
        /// for a moment, as GDI+ refuses while a DC is out.
        /// </summary>
        static RectangleF PaintClip(IntPtr hdc)
        {
            RectangleF clip = new RectangleF(-100000, -100000, 200000, 200000);
            IntPtr again;
            if (GdipReleaseDC(hdc, hdc) != 0) return clip;
            GdipGetClipBounds(hdc, out clip);
            GdipGetDC(hdc, out again);
            return clip;
        }

        Graphics Open(bool copy)
        {
            Graphics g = Graphics.FromImage(Bmp);
            g.CompositingMode = copy ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            return g;
        }

        void Draw(Bitmap src, Rectangle dst, Rectangle srcRect, bool copy, ImageAttributes attr)
        {
            if (src == null || dst.Width <= 0 || dst.Height <= 0) return;
            if (dst.Size != srcRect.Size)
            {
                using (Bitmap b = Stretch(src, srcRect, dst.Size))
                    Draw(b, dst, new Rectangle(Point.Empty, dst.Size), copy, attr);
                return;
            }
            using (Graphics g = Open(copy))
            using (attr)
                g.DrawImage(src, dst, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, attr);
        }

        /// <summary>Nearest-neighbour scaling, as the renderer does (GDI+ here would filter).</summary>
        static unsafe Bitmap Stretch(Bitmap src, Rectangle srcRect, Size size)
        {
            Bitmap b = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Rectangle whole = Whole(src);
            BitmapData s = src.LockBits(whole, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData d = b.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < size.Height; y++)
            {
                int sy = Math.Min(whole.Height - 1, Math.Max(0, srcRect.Y + (int)((y + 0.5) * srcRect.Height / size.Height)));
                int* row = (int*)((byte*)d.Scan0 + y * d.Stride), srow = (int*)((byte*)s.Scan0 + sy * s.Stride);
                for (int x = 0; x < size.Width; x++)
                    row[x] = srow[Math.Min(whole.Width - 1, Math.Max(0, srcRect.X + (int)((x + 0.5) * srcRect.Width / size.Width)))];
            }
            src.UnlockBits(s);
            b.UnlockBits(d);
            return b;
        }

        static ImageAttributes Opacity(int opacity, Color key)
        {
            ImageAttributes a = new ImageAttributes();
            if (opacity < 255)
            {
                ColorMatrix m = new ColorMatrix();
                m.Matrix33 = Math.Max(0, opacity) / 255f;
                a.SetColorMatrix(m);
            }
            if (key != Color.Empty) a.SetColorKey(key, key);
            return a;
        }

        static Rectangle Whole(Bitmap b) { return new Rectangle(0, 0, b.Width, b.Height); }

        public void FillRect(Color color) { using (Graphics g = Graphics.FromImage(Bmp)) g.Clear(Color.FromArgb(255, color)); }

        public void FillRect(Rectangle rect, Color color)
        {
            using (Graphics g = Open(true))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(255, color)))
                g.FillRectangle(b, rect);
        }

        public void BltFast(int x, int y, GapiSurface src)
        {
            if (src.Bmp == null) return;
            Draw(src.Bmp, new Rectangle(x, y, src.Width, src.Height), Whole(src.Bmp), true, null);
        }

        public void BltFast(int x, int y, GapiSurface src, GDRect srcRect)
        {
            Draw(src.Bmp, new Rectangle(x, y, srcRect.Width, srcRect.Height), srcRect.ToRectangle(), true, null);
        }

        public void BltFast(int x, int y, GapiSurface src, GDRect srcRect, BltFastOptions flags, ref BltFastFX fx)
        {
            bool opacity = (flags & BltFastOptions.Opacity) != 0;
            bool key = (flags & BltFastOptions.KeySource) != 0;
            Draw(src.Bmp, new Rectangle(x, y, srcRect.Width, srcRect.Height), srcRect.ToRectangle(), !opacity && !key,
                Opacity(opacity ? (int)fx.Opacity : 255, key ? src.colorKey : Color.Empty));
        }

        public void Blt(GapiSurface src)
        {
            if (src.Bmp == null) return;
            Draw(src.Bmp, Whole(Bmp), Whole(src.Bmp), true, null);
        }

        public void Blt(GDRect dst, GapiSurface src)
        {
            if (src.Bmp == null) return;
            Draw(src.Bmp, dst.ToRectangle(), Whole(src.Bmp), true, null);
        }

        public void Blt(GDRect dst, GapiSurface src, GDRect srcRect)
        {
            Draw(src.Bmp, dst.ToRectangle(), srcRect.ToRectangle(), true, null);
        }

        public void Blt(GDRect dst, GapiSurface src, GDRect srcRect, BltOptions flags, ref BltFX fx)
        {
            if (src.Bmp == null) return;
            bool opacity = (flags & BltOptions.Opacity) != 0;
            bool key = (flags & BltOptions.KeySource) != 0;
            Rectangle s = GDRect.IsEmpty(ref srcRect) ? Whole(src.Bmp) : srcRect.ToRectangle();
            Draw(src.Bmp, dst.ToRectangle(), s, !opacity && !key, Opacity(opacity ? (int)fx.Opacity : 255, key ? src.colorKey : Color.Empty));
        }

        public void AlphaBlt(GapiRgbaSurface src)
        {
            if (src == null || src.Bmp == null) return;
            Draw(src.Bmp, Whole(Bmp), Whole(src.Bmp), false, null);
        }

        public void AlphaBlt(ref GDRect dst, GapiRgbaSurface src)
        {
            if (src == null || src.Bmp == null) return;
            Draw(src.Bmp, dst.ToRectangle(), Whole(src.Bmp), false, null);
        }

        public void AlphaBlt(ref GDRect dst, GapiRgbaSurface src, ref GDRect srcRect)
        {
            if (src == null || src.Bmp == null) return;
            Draw(src.Bmp, dst.ToRectangle(), srcRect.ToRectangle(), false, null);
        }

        public void AlphaBlt(ref GDRect dst, GapiRgbaSurface src, ref GDRect srcRect, AlphaBltOptions flags, int opacity)
        {
            if (src == null || src.Bmp == null) return;
            int a = (flags & AlphaBltOptions.Opacity) != 0 ? Math.Min(255, Math.Max(0, opacity)) : 255;
            Draw(src.Bmp, dst.ToRectangle(), srcRect.ToRectangle(), false, Opacity(a, Color.Empty));
        }

        public void AlphaBltFast(int x, int y, GapiRgbaSurface src)
        {
            if (src == null || src.Bmp == null) return;
            Draw(src.Bmp, new Rectangle(x, y, src.Width, src.Height), Whole(src.Bmp), false, null);
        }
    }

    /// <summary>A 32-bit image with straight alpha; only ever the source of AlphaBlt.</summary>
    public class GapiRgbaSurface : GapiObjectRef
    {
        internal Bitmap Bmp;

        public GapiRgbaSurface(string fileName, RgbaSurfaceOptions options) { Bmp = GapiSurface.Load(File.ReadAllBytes(GapiSurface.NativePath(fileName)), false); }
        public GapiRgbaSurface(byte[] imageBytes) { Bmp = GapiSurface.Load(imageBytes, false); }

        public int Width { get { return Bmp == null ? 0 : Bmp.Width; } }
        public int Height { get { return Bmp == null ? 0 : Bmp.Height; } }

        protected override IntPtr CreateHandle() { return new IntPtr(1); }

        protected override GapiResult DestroyHandle()
        {
            if (Bmp != null) Bmp.Dispose();
            Bmp = null;
            return GapiResult.Ok;
        }
    }

    /// <summary>An off-screen display: its back buffer is what BitBlt puts on the form.</summary>
    public class GapiDisplay : GapiSurface
    {
        public GapiSurface BackBuffer { get; private set; }

        public void CreateOffscreenDisplay(int width, int height)
        {
            BackBuffer = new GapiSurface(width, height);
            Bmp = BackBuffer.Bmp;
        }

        public void CloseDisplay()
        {
            if (BackBuffer != null) BackBuffer.Dispose();
            BackBuffer = null;
            Bmp = null;
        }

        public override void Dispose()
        {
            CloseDisplay();
            base.Dispose();
        }
    }

    /// <summary>The renderer's entry points that the wrapper's own files call; nothing here uses them.</summary>
    public static class GdApi
    {
        public static IntPtr CGapiDraw_Create() { return new IntPtr(1); }
        public static GapiResult CGapiDraw_Destroy(IntPtr p) { return GapiResult.Ok; }
        public static IntPtr CGapiInput_Create() { return new IntPtr(1); }
        public static GapiResult CGapiInput_Destroy(IntPtr p) { return GapiResult.Ok; }
        public static GapiResult CGapiInput_OpenInput(IntPtr p) { return GapiResult.Ok; }
        public static GapiResult CGapiInput_CloseInput(IntPtr p) { return GapiResult.Ok; }
        public static GapiResult CGapiInput_GetKeyList(IntPtr p, out KeyList keyList) { keyList = new KeyList(); return GapiResult.Ok; }
        public static IntPtr CGapiMaskSurface_Create() { return new IntPtr(1); }
        public static GapiResult CGapiMaskSurface_Destroy(IntPtr p) { return GapiResult.Ok; }
        public static GapiResult CGapiMaskSurface_DrawMask(IntPtr p, int x, int y, IntPtr src, ref GDRect srcRect, int maskID) { return GapiResult.Ok; }
        public static GapiResult CGapiMaskSurface_DrawMaskRect(IntPtr p, ref GDRect rect, int maskID) { return GapiResult.Ok; }
        public static GapiResult CGapiMaskSurface_DrawMaskPixel(IntPtr p, int x, int y, int maskID) { return GapiResult.Ok; }
        public static GapiResult CGapiMaskSurface_GetMaskID(IntPtr p, int x, int y, IntPtr src, ref GDRect srcRect, out int maskID, ref Point intersection) { maskID = 0; return GapiResult.Ok; }
        public static GapiResult CGapiMaskSurface_GetMaskIDRect(IntPtr p, ref GDRect srcRect, out int maskID, ref Point intersection) { maskID = 0; return GapiResult.Ok; }
        public static GapiResult CGapiMaskSurface_GetMaskIDPixel(IntPtr p, int x, int y, out int maskID) { maskID = 0; return GapiResult.Ok; }
    }
}
