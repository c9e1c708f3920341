/*
 * Holds a Windows FILETIME as its low and high 32-bit halves.
 */
using System.Runtime.InteropServices;

namespace OpenNETCF.Runtime.InteropServices.ComTypes
{
    public struct FILETIME
    {
        public int dwLowDateTime;
        public int dwHighDateTime;
    } 
}
