// Stand-in for the ATL pieces the converter was built on: exceptions, BSTR, VARIANT and handle
// wrappers, the string manager and the module's class factory list.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ATL
{
    internal struct CAtlException { internal int m_hr; }
    internal unsafe struct CComBSTR { internal char* m_str; }
    internal struct CComVariant { internal tagVARIANT v; }
    internal struct CComCriticalSection { internal _RTL_CRITICAL_SECTION m_sec; }
    internal unsafe struct CHandle { internal void* m_h; }
    internal unsafe struct CEvent { internal void* m_h; }
    internal unsafe struct CMutex { internal void* m_h; }
    internal unsafe struct CSemaphore { internal void* m_h; }
    internal struct CFileTimeSpan { internal long m_nSpan; }
    internal struct IAtlStringMgr { }
    internal unsafe struct CStringData { internal IAtlStringMgr* pStringMgr; internal int nDataLength, nAllocLength; internal long nRefs; }
    internal unsafe struct CNilStringData { internal CStringData data; internal fixed char achNil[2]; }
    internal struct CAtlStringMgr { internal CNilStringData nil; }
    internal unsafe struct CSimpleStringT { internal char* m_pszData; }
    internal struct CAtlReleaseManagedClassFactories { }
    internal struct re { }
    internal struct rg { }
    internal struct ri { }
    internal struct rk { }
    internal struct rm { }
    internal struct ro { }
    internal struct rq { }
    internal struct rs { }
    internal struct ru { }
    internal struct rw { }
    internal struct ry { }
    internal struct sa { }
    internal struct sc { }
    internal struct se { }

    namespace ATLImplementationDetails
    {
        internal struct CAtlStringMgrStaticInitializer { }
    }
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        /// <summary>
        /// The module's class factories, released by the exit routine ReleaseClassFactories.
        /// </summary>
        internal static readonly List<IDisposable> classFactories = new List<IDisposable>();

        internal static ATL.CAtlStringMgr* stringManager;

        internal static void AtlThrow(int hr)
        {
            throw Marshal.GetExceptionForHR(hr);
        }

        /// <summary>
        /// Builds the one static string manager, whose nil string points back to it.
        /// </summary>
        internal static void CreateStringManager()
        {
            if (stringManager == null)
            {
                stringManager = New<ATL.CAtlStringMgr>();
                stringManager->nil.data.pStringMgr = (ATL.IAtlStringMgr*)stringManager;
            }
        }

        internal static void ReleaseClassFactories()
        {
            foreach (IDisposable factory in classFactories)
            {
                factory.Dispose();
            }
            classFactories.Clear();
        }

        /// <summary>
        /// A checked copy: when count does not fit in dstSize nothing is copied and E_INVALIDARG is
        /// raised.
        /// </summary>
        internal static void memcpy_s(void* dst, ulong dstSize, void* src, ulong count)
        {
            if (count > dstSize)
            {
                AtlThrow(-2147024809);
            }
            Buffer.MemoryCopy(src, dst, dstSize, count);
        }
    }
}
