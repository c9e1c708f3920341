/*
 * Wraps a native COM stream as a .NET Stream so managed readers and writers can use it. Read,
 * Write and Seek each go through a temporary managed array and an unmanaged result cell that the
 * native call fills. That cell is freed in a finally block. Length is the size handed to the
 * constructor and is never asked of the stream. Position, Flush and SetLength throw, so callers
 * can only use Read, Write and Seek.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace AMessaging
{
	class StreamWrapper : System.IO.Stream 
	{
		OpenNETCF.Runtime.InteropServices.ComTypes.IStream s;
		int size;
		bool writeable;

		public StreamWrapper(OpenNETCF.Runtime.InteropServices.ComTypes.IStream s, int size, bool writeable)
		{
			this.s = s;
			this.size = size;
			this.writeable = writeable;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// The native call writes the byte count into this 4-byte block, so it has to be
			// unmanaged memory and freed afterwards, also when the call fails.
			IntPtr cb = Marshal.AllocHGlobal(4);
			// All count bytes of this scratch array are later copied into buffer, so only the
			// first `read` bytes there are meaningful; callers must go by the return value.
			byte[] data = new byte[count];
			int read;
			try
			{
				s.Read(data, count, cb);
				read = Marshal.ReadInt32(cb);
			}
			finally
			{
				Marshal.FreeHGlobal(cb);
			}

			data.CopyTo(buffer, offset);

			return read;
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			IntPtr pos = Marshal.AllocHGlobal(8);
			long p;
			try
			{
				s.Seek(offset, (int) origin, pos);
				p = Marshal.ReadInt64(pos);
			}
			finally
			{
				Marshal.FreeHGlobal(pos);
			}

			return p;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// A read-only wrapper drops writes without any error; CanWrite tells the two cases
			// apart.
			if (!writeable) return;

			IntPtr written = Marshal.AllocHGlobal(4);
			byte[] write = new byte[count];
			Array.Copy(buffer, offset, write, 0, count);

			try
			{
				s.Write(write, count, written);
			}
			finally
			{
				Marshal.FreeHGlobal(written);
			}
		}

		#region Implementation stuff

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return writeable; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override long Length
		{
			get { return size; }
		}

		public override void Flush()
		{
			throw new NotImplementedException();
		}

		public override void SetLength(long value)
		{
			throw new NotImplementedException();
		}

		public override long Position
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		#endregion
	}
}
