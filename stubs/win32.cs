// Stand-in for the Win32 and OLE calls the converter was built on: last error, handles, critical
// sections, BSTRs, VARIANT copy and RaiseException.
using System;
using System.Runtime.InteropServices;

internal unsafe struct _RTL_CRITICAL_SECTION
{
    internal void* DebugInfo;
    internal int LockCount, RecursionCount;
    internal void* OwningThread, LockSemaphore;
    internal ulong SpinCount;
}

internal unsafe struct tagVARIANT
{
    internal ushort vt, wReserved1, wReserved2, wReserved3;
    internal char* bstrVal;
    internal void* pRecInfo;
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        internal const ushort VT_BSTR = 8;

        [ThreadStatic]
        static uint lastError;

        internal static uint GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// 0 and INVALID_HANDLE_VALUE are no handles: they fail with ERROR_INVALID_HANDLE.
        /// </summary>
        internal static int CloseHandle(ulong handle)
        {
            if (handle == 0UL || handle == ulong.MaxValue)
            {
                lastError = 6U;
                return 0;
            }
            return 1;
        }

        internal static int InitializeCriticalSectionEx(_RTL_CRITICAL_SECTION* cs, uint spinCount, uint flags)
        {
            *cs = new _RTL_CRITICAL_SECTION { LockCount = -1, SpinCount = spinCount };
            return 1;
        }

        internal static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* cs)
        {
            *cs = default;
        }

        /// <summary>
        /// A BSTR: a 4-byte byte length, the bytes, then a 2-byte terminator. The result points to
        /// the bytes.
        /// </summary>
        internal static char* SysAllocStringByteLen(sbyte* psz, uint len)
        {
            byte* block = (byte*)NativeMemory.AllocZeroed((nuint)len + 6);
            *(uint*)block = len;
            if (psz != null)
            {
                Buffer.MemoryCopy(psz, block + 4, len, len);
            }
            return (char*)(block + 4);
        }

        internal static uint SysStringByteLen(char* bstr)
        {
            return bstr != null ? ((uint*)bstr)[-1] : 0U;
        }

        internal static int VariantCopy(tagVARIANT* dst, tagVARIANT* src)
        {
            *dst = *src;
            if (src->vt == VT_BSTR && src->bstrVal != null)
            {
                dst->bstrVal = SysAllocStringByteLen((sbyte*)src->bstrVal, SysStringByteLen(src->bstrVal));
            }
            return 0;
        }

        internal static void RaiseException(uint code, uint flags, uint argumentCount, ulong* arguments)
        {
            throw new ExternalException($"Exception 0x{code:X8} raised.", (int)code);
        }
    }
}
