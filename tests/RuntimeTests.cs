/*
 * Exercises the Module1 runtime helpers: native allocation and moves, checked arithmetic and error
 * codes, handle ownership, reference counts, string conversion and start-up registration. Each
 * test drives a helper through pointers to locals or native blocks, then checks both the result
 * and the fields left behind to show who owns the data afterwards. The start-up test shares static
 * state in icm.UtilityNative, so its call order matters.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using static icm.UtilityNative;

public unsafe class RuntimeTests
{
    sealed class Factory : IDisposable
    {
        internal bool disposed;

        public void Dispose() => disposed = true;
    }

    [Fact]
    public void NativeMemoryIsAllocatedMovedAndCopied()
    {
        Assert.True(Module1.AllocateBytes(0) == null);
        Assert.True(Module1.AllocateBytes(16) != null && Module1.AllocateBytes(8192) != null && Module1.NewBytes(8) != null);
        // ulong.MaxValue / 2 + 1 chars need more than ulong.MaxValue bytes, so the request fails
        // with OutOfMemoryException.
        Assert.Throws<OutOfMemoryException>(() => { Module1.AllocateChars(null, ulong.MaxValue / 2 + 1); });
        // CharByteCount doubles the count but stops at ulong.MaxValue instead of wrapping, so 3
        // gives 6.
        Assert.Equal((6UL, ulong.MaxValue), (Module1.CharByteCount(3), Module1.CharByteCount(ulong.MaxValue)));
        int* ints = Module1.Allocate((tps_mem.ql*)null, 2);
        ints[1] = 5;
        Module1.Deallocate((tps_mem.ql*)null, ints, 2);
        Module1.Deallocate((tps_mem.dd*)null, Module1.Allocate((tps_mem.dd*)null, 2), 2);
        fixed (char* text = "abcdef".ToCharArray())
        {
            // Trace: moving abcd to index 2 gives ababcd and returns the target; moving two chars
            // from index 1 to 0 gives baabcd; moving two bytes (one char) from index 1 to 0 gives
            // aaabcd.
            Assert.True(Module1.MoveChars(text + 2, text, 4) == text + 2);
            Module1.wmemmove(text, text + 1, 2);
            Module1.MoveBytes((sbyte*)text, (sbyte*)text + 2, 2);
            Assert.Equal("aaabcd", new string(text, 0, 6));
            char* dst = stackalloc char[2];
            Module1.CopyChars(dst, 2, text, 2);
            Assert.Equal("aa", new string(dst, 0, 2));
            dst[0] = 'x';
            // A fixed local cannot be used inside a lambda, so the pointer is first copied to an
            // ordinary local.
            char* source = text;
            // Asking for 3 chars into a 2-char target throws and leaves the target untouched, as
            // the next check shows.
            Assert.Throws<ArgumentException>(() => Module1.CopyChars(dst, 2, source, 3));
            Assert.Equal('x', dst[0]);
        }
        var buffer = new msclr.interop.details.char_buffer();
        Module1.AllocateBuffer(&buffer, 4);
        sbyte* held = Module1.GetBuffer(&buffer);
        // ReleaseBuffer hands back the pointer and clears m_ptr, so the buffer no longer owns it;
        // the pointer is then put back so that FreeBuffer frees it.
        Assert.True(held != null && Module1.ReleaseBuffer(&buffer) == held && buffer.m_ptr == null);
        buffer.m_ptr = held;
        Module1.FreeBuffer(&buffer);
    }

    [Fact]
    public void CheckedArithmeticAndErrorCodes()
    {
        ulong sum = 1;
        Assert.Equal(-2147024362, Module1.AddULong(&sum, ulong.MaxValue, 1));
        Assert.Equal((0, 1UL), (Module1.AddULong(&sum, ulong.MaxValue - 1, 1), sum / ulong.MaxValue));
        uint product = 7;
        // 65536 × 65536 is 2^32, one past the range of uint, so the call fails and product keeps
        // its old 7.
        Assert.Equal((-2147024362, 7U), (Module1.MultiplyUInt(&product, 65536, 65536), product));
        Assert.Equal((0, 65536U * 65535U), (Module1.MultiplyUInt(&product, 65536, 65535), product));
        // HRESULT_FROM_WIN32 passes zero and negative codes through and maps a positive code n to
        // 0x80070000 | n, so 5 gives -2147024891.
        Assert.Equal((-2147024891, 0, -5), (Module1.HRESULT_FROM_WIN32(5), Module1.HRESULT_FROM_WIN32(0), Module1.HRESULT_FROM_WIN32(unchecked((uint)-5))));
        var invalid = new ATL.CHandle { m_h = (void*)-1 };
        Module1.Close(&invalid);
        // Closing the handle value -1 leaves a last error that reads back as -2147024890.
        Assert.Equal(-2147024890, Module1.HResultFromLastError());
        Assert.Throws<OutOfMemoryException>(Module1.ThrowOutOfMemory);
        Assert.Equal(-1073741819, Assert.Throws<ExternalException>(() => Module1.AtlRaiseException(0xC0000005, 0)).ErrorCode);
        ATL.CAtlException atl;
        Assert.Equal(-2147467259, Module1.InitAtlException(&atl, -2147467259)->m_hr);
        var section = new ATL.CComCriticalSection();
        Assert.Equal((0, -1), (Module1.InitCriticalSection(&section), section.m_sec.LockCount));
        Assert.Equal((0, 0), (Module1.TermCriticalSection(&section), section.m_sec.LockCount));
    }

    [Fact]
    public void HandlesMoveAndCloseOnce()
    {
        var handle = new ATL.CHandle();
        Module1.AttachHandle(&handle, (void*)42);
        var other = new ATL.CHandle();
        // Moving transfers the handle and nulls the source, so only one owner can close it.
        Module1.MoveHandle(&other, &handle);
        Assert.True(handle.m_h == null && other.m_h == (void*)42);
        Assert.True(Module1.DetachHandle(&other) == (void*)42 && other.m_h == null);
        other.m_h = (void*)-1;
        Module1.Close(&other);
        Module1.Close(&other);
        Assert.True(other.m_h == null);
        other.m_h = (void*)7;
        Module1.Destroy(&other);
        Assert.True(other.m_h == null);
        var ev = new ATL.CEvent { m_h = (void*)1 };
        var mutex = new ATL.CMutex { m_h = (void*)2 };
        var semaphore = new ATL.CSemaphore { m_h = (void*)3 };
        // Moving a handle onto itself must keep it, because clearing the source first would lose
        // the value.
        Module1.MoveHandle(&ev, &ev);
        Module1.MoveHandle(&mutex, &mutex);
        Module1.MoveHandle(&semaphore, &semaphore);
        Assert.True(ev.m_h == (void*)1 && mutex.m_h == (void*)2 && semaphore.m_h == (void*)3);
        ATL.CEvent ev2;
        Module1.MoveHandle(&ev2, &ev);
        Assert.True(ev2.m_h == (void*)1 && ev.m_h == null);
    }

    [Fact]
    public void SharedCountsAreKeptAndReleased()
    {
        var counted = (boost.detail.sp_counted_base*)NativeMemory.Alloc((nuint)sizeof(boost.detail.sp_counted_base));
        *counted = new boost.detail.sp_counted_base { use_count_ = 2, weak_count_ = 2, px = NativeMemory.Alloc(8) };
        boost.detail.shared_count first, second;
        // first stays unset until pi_ is assigned; InitCount gives second an empty count, and the
        // swap moves the counted block into second without changing use_count_.
        Module1.InitCount(&second);
        first.pi_ = counted;
        Module1.SwapCount(&first, &second);
        Assert.True(first.pi_ == null && second.pi_ == counted && counted->use_count_ == 2);
        Module1.ReleaseCount(&first);
        Module1.ReleaseCount(&second);
        Assert.True(counted->use_count_ == 1 && counted->px != null);
        // The use count reaching 0 frees the object (px is cleared) and drops the weak count from
        // 2 to 1.
        Module1.ReleaseCount(&second);
        Assert.True(counted->px == null && counted->weak_count_ == 1);
        var container = new boost.exception_detail.error_info_container { count_ = 1 };
        boost.exception_detail.refcount_ptr source = new() { px_ = &container }, copy;
        // Copying the refcount_ptr adds a reference, taking count_ from 1 to 2; Reset returns the
        // same holder with px_ cleared.
        Module1.CopyInfoContainerRef(&copy, &source);
        Assert.True(Module1.GetInfoContainer(&copy) == &container && container.count_ == 2);
        Assert.True(Module1.ResetInfoContainerRef(&copy)->px_ == null);
        int* block = (int*)NativeMemory.Alloc(4);
        *block = 1;
        // The int at _Data2 serves as the reference count: copying raises it to 2, and destroying
        // the copy lowers it to 1 and clears the pointer.
        std.exception_ptr error = new() { _Data2 = block }, shared;
        Module1.CopyExceptionPtr(&shared, &error);
        Assert.True(shared._Data2 == block && *block == 2);
        Module1.DestroyExceptionPtr(&shared);
        Assert.True(shared._Data2 == null && *block == 1);
        var proxy = new std._Container_proxy();
        var parent = new std._Container_base12 { _Myproxy = &proxy };
        var child = parent;
        // Copying a container base does not share the source's proxy, so child ends with none.
        Module1.CopyContainerBase(&child, &parent);
        var iterator = new std._Iterator_base12();
        Module1.AdoptContainer(&iterator, &parent);
        Module1.AdoptContainer(&iterator, null);
        Assert.True(child._Myproxy == null && iterator._Myproxy == &proxy);
    }

    [Fact]
    public void NativeStringsConvertAndCopy()
    {
        fixed (char* text = "a\0b")
        {
            char* none = null;
            // Conversion stops at the first null char, so a\0b gives a; null pointers, whether
            // passed directly or through a pointer, give null.
            Assert.Equal(("a", null, "a", null), (Module1.ToManagedString(text), Module1.ToManagedString(none), Module1.ToManagedString(&text), Module1.ToManagedString(&none)));
            var bstr = new ATL.CComBSTR { m_str = SysAllocStringByteLen((sbyte*)text, 6) };
            char* copy = Module1.CopyBstr(&bstr);
            // The BSTR copy goes by byte length (6 bytes, or 3 chars), so the embedded null and
            // the b both survive in a new block.
            Assert.True(copy != bstr.m_str && SysStringByteLen(copy) == 6 && new string(copy, 0, 3) == "a\0b");
            var empty = new ATL.CComBSTR();
            Assert.True(Module1.CopyBstr(&empty) == null && Module1.IsBstrEmpty(&empty) && !Module1.IsBstrEmpty(&bstr));
            var source = new tagVARIANT { vt = VT_BSTR, bstrVal = bstr.m_str };
            var variant = new ATL.CComVariant();
            Assert.Equal(0, Module1.CopyVariant(&variant, &source));
            Assert.True(variant.v.bstrVal != bstr.m_str && new string(variant.v.bstrVal, 0, 3) == "a\0b");
        }
        var data = new ATL.CNilStringData();
        var str = new ATL.CSimpleStringT { m_pszData = (char*)((byte*)&data + 24) };
        Assert.True(Module1.GetStringData(&str) == &data.data);
        var manager = new ATL.CAtlStringMgr();
        Module1.SetStringManager(&data, Module1.GetStringManager(&manager));
        Assert.True(data.data.pStringMgr == (ATL.IAtlStringMgr*)&manager);
    }

    [Fact]
    public void StartUpRegistersAndBuildsOnce()
    {
        var factory = new Factory();
        classFactories.Add(factory);
        // Registering only defers disposal; the factory is disposed and the list emptied when the
        // exit routines run.
        Module1.RegisterReleaseFactories();
        Assert.False(factory.disposed);
        RunExitRoutines();
        Assert.True(factory.disposed && classFactories.Count == 0);
        Module1.InitializeStringManager();
        ATL.CAtlStringMgr* manager = stringManager;
        // ConstructStringMgrInitializer keeps the manager made by InitializeStringManager, whose
        // nil data points back to it.
        Module1.ConstructStringMgrInitializer(null);
        Assert.True(manager != null && stringManager == manager && manager->nil.data.pStringMgr == (ATL.IAtlStringMgr*)manager);
        bov = 3;
        // InitializeStatic sets bip from bov, so 3 in gives 3.
        Module1.InitializeStatic();
        Assert.Equal(3, bip);
    }
}
