/*
 * Declares the value types used with the GapiDraw graphics library: result codes, display and
 * surface options, pixel formats, and per-operation option flags. Each FX struct sits beside an
 * options enum whose flag names match its fields, for example BltOptions.Opacity and
 * BltFX.Opacity. Most enums are bit flags meant to be OR-ed together. DisplayMode, PixelFormat and
 * GapiResult are plain values. PixelNode uses a raw pointer, so this file needs unsafe
 * compilation.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace GapiDrawNet
{
	/// <summary>
	/// Width and Height are unsigned while PitchX and PitchY are signed ints.
	/// </summary>
	public struct BufferInfo
	{
		public uint Width;
		public uint Height;
		public int PitchX;
		public int PitchY;
		public IntPtr BufferPointer;
		public uint PixelFormat;
	};

	/// <summary>
	/// Zero is success. Most failures share the 0xC865 prefix, while FrameTimeOverflow has a clear
	/// high bit unlike them.
	/// </summary>
	public enum GapiResult : uint
	{
		Ok = 0,
		OutOfMemory = 0x00000001, 		
		InvalidParams = 0x00000002,
		NotLocked = 0xC8650010,
		NoDC = 0xC8650020,
		LockedDC = 0xC8650030,
		CantCreateDC = 0xC8650040,
		BitmapWriteError = 0xC8650050,
		BitmapNotFound = 0xC8650060,
		InvalidBitmap = 0xC8650070,
		NotInitialized = 0xC8650080,
		InvalidSurfaceType = 0xC8650090,
		IncompatiblePrimary = 0xC86500A0,
		PrimarySurfaceAlreadyExists = 0xC86500B0,
		LockedSurfaces = 0xC86500C0,
		LockedKeys = 0xC86500D0,
		InvalidRect = 0xC86500E0,
		FrameTimeOverflow = 0x48655050,
		InvalidMode = 0xC8650100,
		UnsupportedMode = 0xC8650110,
		NoGapi = 0xC8650120,
		NoVideoHardware = 0xC8650130,
		NoVideoSurface = 0xC8650140,
		SurfaceLost = 0xC8650150,
		SurfaceBusy = 0xC8650160,
		ReadonlySurface = 0xC8650170
	};

	/// <summary>
	/// The values are distinct powers of two, but the enum carries no Flags attribute.
	/// </summary>
	public enum DisplayMode : uint
	{
		Normal = 1,
		Rotate90CCW = 2,
		Rotate90CW = 4,
		Rotate180 = 8
	};

	/// <summary>
	/// Bits start at 0x10, so they cannot collide with DisplayMode values.
	/// </summary>
	[Flags()]
	public enum OpenDisplayOptions : uint
	{
		FullScreen = 0x00000010,
		Window = 0x00000020,
		BackBufferSystemMemory = 0x00000040,
		BackBufferVideoMemory = 0x00000080,
		QuarterSize = 0x00000100,
		VSync = 0x00001000
	};

	[Flags()]
	public enum VideoHardwareFlags : uint
	{
		VideoMemoryEnabled = 0x00000001,
		VSync = 0x00000010
	};

	/// <summary>
	/// The first seven values match SurfaceOptions exactly, so the same bits mean the same thing in
	/// both enums.
	/// </summary>
	[Flags()]
	public enum CreateSurfaceOptions : uint
	{
		Clear = 0x00000001,
		Alpha = 0x00000002,
		NoCoordsCheck = 0x00000004,
		SystemMemory = 0x00000100,
		VideoMemory = 0x00000200,
		LocalVideoMemory = 0x00000400,
		NonLocalVideoMemory = 0x00000800
	};


	/// <summary>
	/// Each alpha variant is its base format shifted left by four: 1 becomes 16, 2 becomes 32, and
	/// 4 becomes 64.
	/// </summary>
	public enum PixelFormat : uint
	{
		Rgb444 = 1,
		Rgb555 = 2,
		Rgb565 = 4,
		Rgb444A = 16,
		Rgb555A = 32,
		Rgb565A = 64
	};

	[Flags()]
	public enum SurfaceOptions : uint
	{
		Clear = 0x00000001,
		Alpha = 0x00000002,
		NoCoordsCheck = 0x00000004,
		SystemMemory = 0x00000100,
		VideoMemory = 0x00000200,
		LocalVideoMemory = 0x00000400,
		NonLocalVideoMemory = 0x00000800,
		/// <summary>
		/// The Locked, VideoLocked, Primary and Gdi values exist only here and not in
		/// CreateSurfaceOptions.
		/// </summary>
		Locked = 0x00001000,
		VideoLocked = 0x00002000,
		Primary = 0x00004000,
		Gdi = 0x00008000
	};

	[Flags()]
	public enum SaveSurfaceOptions : uint
	{
		Bmp = 0x00000001,
		Png = 0x00000002
	};

	[Flags()]
	public enum BltOptions : uint
	{
		KeySource  = 0x00000001,
		ColorFill  = 0x00000002,
		Opacity = 0x00000004,
		MirrorLeftRight = 0x00000010,
		MirrorUpDown = 0x00000020,
		RotationAngle = 0x00000100,
		RotationScale = 0x00000200,
		RotationCenter = 0x00000400 
	};

	/// <summary>
	/// RotationCenter uses System.Drawing.Point.
	/// </summary>
	public struct BltFX
	{
		public uint FillColor;
		public uint Opacity;
		public int RotationAngle;
		public uint RotationScale;
		public Point RotationCenter;
	}

	[Flags()]
	public enum BltFastOptions : uint
	{
		KeySource = 0x00000001,
		ColorFill = 0x00000002,
		Opacity = 0x00000004,
		/// <summary>
		/// FxOpacity, together with Multiply through Colorize, has its matching fields FXParam1,
		/// FXColor1Ref and FXOpacity in BltFastFX.
		/// </summary>
		FxOpacity = 0x00000008,
		Multiply = 0x00000010,
		Screen  = 0x00000020,
		Overlay = 0x00000040,
		Tint    = 0x00000100,
		Colorize = 0x00000200
	};

	public struct BltFastFX
	{
		public uint FillColorRef;
		public uint Opacity;
		public int FXParam1;
		public uint FXColor1Ref;
		public uint FXOpacity;
	}

	[Flags()]
	public enum AlphaBltOptions : uint
	{
		Opacity    = 0x00000001,
		MirrorLeftRight = 0x00000010,
		MirrorUpDown    = 0x00000020		
	};

	public struct AlphaBltFX
	{
		public uint Opacity;
	}

	[Flags()]
	public enum AlphaBltFastOptions : uint
	{
		Opacity   = 0x00000001
	};

	public struct AlphaBltFastFX
	{
		public uint Opacity;
	}

	[Flags()]
	public enum SetPixelOptions : uint
	{
		Opacity   = 0x00000001,
		Disabled  = 0x00000100,
		FixedPoint = 0x00001000
	};

	public struct PixelFX
	{
		public uint Opacity;
	}

	public struct Pixel
	{
		public int X;
		public int Y;
		public uint ColorRef;
		public SetPixelOptions dwFlags;
		public PixelFX pixelfx;
	}

	/// <summary>
	/// A singly linked node carrying a Pixel and an unmanaged pointer to the next node.
	/// </summary>
	public unsafe struct PixelNode
	{
		public Pixel pixel;
		public PixelNode *pNext;
	}

	[Flags()]
	public enum FillRectOptions : uint
	{
		Opacity = 0x00000001
	}

	public struct FillRectFX
	{
		public uint Opacity;
	}

	/// <summary>
	/// Opacity combined with one of four direction bits.
	/// </summary>
	[Flags()]
	public enum GradientRectOptions : uint
	{
		Opacity      = 0x000000001,
		TopToBottom  = 0x000000010,
		BottomToTop  = 0x000000020,
		LeftToRight  = 0x000000040,
		RightToLeft  = 0x000000080
	}

	public struct GradientRectFX
	{
		public uint Opacity;
	}

	[Flags()]
	public enum DrawTextOptions : uint
	{
		Left = 0x00000001,
		Center = 0x00000002,
		Right = 0x00000004
	};

	[Flags()]
	public enum CreateFontOptions : uint
	{
		Tracking = 0x00000001,
		SimpleBitmap = 0x00000002
	};

	public struct FontFX
	{
		public int Tracking;
	}

	[Flags()]
	public enum DrawLineOptions : uint
	{
		Opacity = 0x00000001,
		AntiAlias = 0x00000002,

	}

	public struct LineFX
	{
		public uint Opacity;
	}

	/// <summary>
	/// Clear and SystemMemory reuse the bit values from SurfaceOptions; the 12-bit and 32-bit
	/// choices occupy 0x10 and 0x20.
	/// </summary>
	[Flags()]
	public enum RgbaSurfaceOptions : uint
	{
		Clear          = 0x00000001,
		Surface12Bit   = 0x00000010,
		Surface32Bit   = 0x00000020,
		SystemMemory   = 0x00000100
	};
};
