// Stand-in for the boost pieces the converter was built on: shared_ptr and its count, error_code,
// the exception info container and a container allocator.
using System.Runtime.InteropServices;

namespace boost
{
    internal unsafe struct shared_ptr<T> where T : unmanaged { internal T* px; internal detail.shared_count pn; }

    namespace detail
    {
        internal unsafe struct shared_count { internal sp_counted_base* pi_; }

        /// <summary>
        /// The use and weak counts of one owned object.
        /// </summary>
        internal unsafe struct sp_counted_base { internal int use_count_, weak_count_; internal void* px; }

        internal struct sp_any_pointer { }
        internal struct db { }
        internal struct de { }
    }

    namespace system
    {
        internal struct error_code { internal int m_val; }
    }

    namespace exception_detail
    {
        internal struct error_info_container { internal int count_; }
        internal unsafe struct refcount_ptr { internal error_info_container* px_; }
    }

    namespace container
    {
        internal struct js { }
    }
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        /// <summary>
        /// Releases one use: the last frees the owned object and drops the weak count, whose last
        /// frees the count block.
        /// </summary>
        internal static void release(boost.detail.sp_counted_base* counted)
        {
            if (--counted->use_count_ == 0)
            {
                NativeMemory.Free(counted->px);
                counted->px = null;
                if (--counted->weak_count_ == 0)
                {
                    NativeMemory.Free(counted);
                }
            }
        }

        internal static void adopt(boost.exception_detail.refcount_ptr* self, boost.exception_detail.error_info_container* container)
        {
            self->px_ = container;
            if (container != null)
            {
                container->count_++;
            }
        }
    }
}
