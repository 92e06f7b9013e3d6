// Stand-in for the C++/CLI marshalling library's native buffer (msclr::interop).
using System.Runtime.InteropServices;

namespace msclr.interop.details
{
    internal unsafe struct char_buffer { internal sbyte* m_ptr; }
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        internal static void* NewArray(ulong size)
        {
            return NativeMemory.Alloc((nuint)size);
        }

        internal static void DeleteArray(sbyte* buffer)
        {
            NativeMemory.Free(buffer);
        }
    }
}
