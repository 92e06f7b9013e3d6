// Stand-in for the C++/CLI marshalling library's native buffer (msclr::interop).
using System.Runtime.InteropServices;

namespace msclr.interop.details
{
    internal unsafe struct nr { internal sbyte* m_ptr; }
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        internal static void* ead(ulong size)
        {
            return NativeMemory.Alloc((nuint)size);
        }

        internal static void dwf(sbyte* buffer)
        {
            NativeMemory.Free(buffer);
        }
    }
}
