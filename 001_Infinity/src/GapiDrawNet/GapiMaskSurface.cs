/*
 * Wraps a native GdApi mask surface in which each pixel holds an integer mask ID, so later lookups
 * can tell which drawn shape covers a point. DrawMask writes an ID through a source surface's
 * shape, a rectangle or a single pixel, and GetMaskID reads IDs back in the same three ways. Every
 * native result goes through CheckResult.
 */
using System;
using System.Drawing;

namespace GapiDrawNet
{
	/// <summary>
	/// Surface that stores mask ids per pixel for hit testing.
	/// </summary>
	public class GapiMaskSurface : GapiSurface
	{
		protected override IntPtr CreateHandle()
		{
			return GdApi.CGapiMaskSurface_Create();
		}

		protected override GapiResult DestroyHandle()
		{
			return GdApi.CGapiMaskSurface_Destroy(Handle);
		}

		public void DrawMask(int dwX, int dwY, GapiSurface srcSurface, ref GDRect pSrcRect, int dwMaskID)
		{
			CheckResult(GdApi.CGapiMaskSurface_DrawMask(Handle, dwX, dwY, srcSurface.Handle, ref pSrcRect, dwMaskID));
		}

		public void DrawMask(ref GDRect pRect, int dwMaskID)
		{
			CheckResult(GdApi.CGapiMaskSurface_DrawMaskRect(Handle, ref pRect, dwMaskID));
		}

		public void DrawMask(int dwX, int dwY, int dwMaskID)
		{
			CheckResult(GdApi.CGapiMaskSurface_DrawMaskPixel(Handle, dwX, dwY, dwMaskID));
		}

		public int GetMaskID(int dwX, int dwY, GapiSurface srcSurface, ref GDRect pSrcRect, ref Point pIntersection)
		{
			int maskID;
			// The ID is taken from the out parameter only after CheckResult has accepted the
			// call's result.
			CheckResult(GdApi.CGapiMaskSurface_GetMaskID(Handle, dwX, dwY, srcSurface.Handle, ref pSrcRect, out maskID, ref pIntersection));
			return maskID;
		}

		public int GetMaskID(ref GDRect pSrcRect, ref Point pIntersection)
		{
			int maskID;
			CheckResult(GdApi.CGapiMaskSurface_GetMaskIDRect(Handle, ref pSrcRect, out maskID, ref pIntersection));
			return maskID;
		}

		public int GetMaskID(int dwX, int dwY, ref Point pIntersection)
		{
			int maskID;
			CheckResult(GdApi.CGapiMaskSurface_GetMaskIDPixel(Handle, dwX, dwY, out maskID));
			return maskID;
		}
	}
}
