using System;

namespace OpenNETCF.Runtime.InteropServices.ComTypes
{
    /// <summary>
    /// OpenNETCF's COM IStream binding, with the members StreamWrapper calls. pcbRead and
    /// pcbWritten receive an int, plibNewPosition a long; any of them may be IntPtr.Zero.
    /// </summary>
    public interface IStream
    {
        void Read(byte[] pv, int cb, IntPtr pcbRead);
        void Write(byte[] pv, int cb, IntPtr pcbWritten);
        void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition);
    }
}
