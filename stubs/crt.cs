// Stand-in for the C runtime and the C++ runtime's operator new, memmove, exception_ptr counts and
// the managed atexit list.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// The C++ runtime's operator new.
    /// </summary>
    static internal void* @new(ulong _Size)
    {
        return NativeMemory.Alloc((nuint)_Size);
    }
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        static readonly List<nint> exitRoutines = new List<nint>();

        static UtilityNative()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => RunExitRoutines();
        }

        internal static void* memmove(void* dst, void* src, ulong count)
        {
            Buffer.MemoryCopy(src, dst, count, count);
            return dst;
        }

        internal static void _atexit_m(delegate*<void> routine)
        {
            exitRoutines.Add((nint)routine);
        }

        /// <summary>
        /// Runs the registered routines last first, once, as the process exit does.
        /// </summary>
        internal static void RunExitRoutines()
        {
            for (int i = exitRoutines.Count - 1; i >= 0; i--)
            {
                ((delegate*<void>)exitRoutines[i])();
            }
            exitRoutines.Clear();
        }

        /// <summary>
        /// _Data2 points to the counted block that the copies share.
        /// </summary>
        internal static void __ExceptionPtrCopy(void* dst, void* src)
        {
            *(std.exception_ptr*)dst = *(std.exception_ptr*)src;
            int* count = (int*)((std.exception_ptr*)src)->_Data2;
            if (count != null)
            {
                ++*count;
            }
        }

        internal static void __ExceptionPtrDestroy(void* self)
        {
            int* count = (int*)((std.exception_ptr*)self)->_Data2;
            if (count != null && --*count == 0)
            {
                NativeMemory.Free(count);
            }
            *(std.exception_ptr*)self = default;
        }
    }
}
