// Stand-in for the C++ standard library's types and allocator calls that the converter was built
// on. Only the vector layouts that Module1 reads through a pointer have fields.
using System;
using System.Runtime.InteropServices;
using tps.ie;

namespace std
{
    internal unsafe struct LongSectionVector { internal DexLongSection** _Myfirst, _Mylast, _Myend; }
    internal unsafe struct vector<T> where T : unmanaged { internal T* _Myfirst, _Mylast, _Myend; }
    internal unsafe struct _Container_base12 { internal _Container_proxy* _Myproxy; }
    internal unsafe struct _Iterator_base12 { internal _Container_proxy* _Myproxy; }
    internal struct _Container_proxy { }
    internal unsafe struct exception_ptr { internal void* _Data1, _Data2; }
    internal struct _Container_base0 { }
    internal struct bb { }
    internal struct bc { }
    internal struct cu { }
    internal struct cv { }
    internal struct cw { }
    internal struct cx { }
    internal struct gp { }
    internal struct gq { }
    internal struct gr { }
    internal struct gs { internal struct _Bxty { } }
    internal struct hw { }
    internal struct ik { }
    internal struct ot { }
    internal struct ow { }
    internal struct oz { internal struct _Bxty { } }
    internal struct ps { }
    internal struct qp { }
    internal struct qy { }
    internal struct qz { }
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        /// <summary>
        /// The large-block allocator: a size that can't be had throws OutOfMemoryException.
        /// </summary>
        internal static void* _Allocate_manually_vector_aligned(ulong size)
        {
            return NativeMemory.Alloc((nuint)size);
        }

        /// <summary>
        /// Gives self its own copy of the ints that other holds.
        /// </summary>
        internal static void CopyVector(std.vector<int>* self, std.vector<int>* other)
        {
            long count = other->_Mylast - other->_Myfirst;
            int* first = (int*)tps_operator_new((ulong)count * 4UL);
            Buffer.MemoryCopy(other->_Myfirst, first, count * 4, count * 4);
            tps_operator_delete(self->_Myfirst);
            self->_Myfirst = first;
            self->_Mylast = self->_Myend = first + count;
        }

        internal static void FreeVector(std.vector<int>* self)
        {
            tps_operator_delete(self->_Myfirst);
            *self = default;
        }

        internal static std.hw* ConstructAllocatorCopy(std.hw* self, std.hw* other)
        {
            return self;
        }
    }
}
