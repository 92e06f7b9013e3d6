/*
 * Gathers the static helpers that a managed program uses to drive a native geometry library. The
 * helpers cover string conversion, tolerance comparisons, spiral and curve data, native allocation
 * and container access, and Win32 and ATL handle and error-code plumbing. The higher-level path
 * starts in main, which sets up logging and a session and then runs the command parsed from the
 * arguments. Layers from the controller's import table become draw entries through
 * CreateDrawDictionary, and the Extract methods run extractors that share one item list and one
 * dataset. The only state shared across calls is the static nameCounter used by createName and the
 * bip field set from bov in InitializeStatic.
 */
using System;
using System.Collections.Generic;

using tps.ie;
using tps;

using icm;
using layer;
using geometry;
using geometry.ieimport;
using geometry.ieexport;
using handler;
using arg;
using symb;

using static icm.UtilityNative;

internal unsafe partial class Module1
{
    /// <summary>
    /// Reads the native wide string's characters through GetChars and copies them into a managed
    /// string. A null character pointer yields null rather than an empty string.
    /// </summary>
    static internal string toGCString(tps_text.WideString* str)
    {
        return ToManagedString(GetChars(str));
    }

    /// <summary>
    /// The counter is incremented before formatting, so the returned suffix is the new counter
    /// value. For example, if the counter is 4, createName("Road") returns "Road5" and leaves the
    /// counter at 5; later calls never reuse a suffix.
    /// </summary>
    static internal string createName(string defName)
    {
        ++nameCounter;
        return String.Format("{0}{1}", defName, nameCounter);
    }

    /// <summary>
    /// The bounds are strict on both sides, so a value exactly equal to aEpsilon or -aEpsilon does
    /// not count as zero. For example, IsZero(0.001, 0.001) is false.
    /// </summary>
    static internal bool IsZero(double value, double aEpsilon)
    {
        return value < aEpsilon && value > -aEpsilon;
    }

    /// <summary>
    /// Compares the signed difference against a strict open interval of width aEpsilon. For
    /// example, IsEqual(1.0, 1.05, 0.1) is true because -0.05 lies inside (-0.1, 0.1), while
    /// IsEqual(1.0, 1.1, 0.1) is false because the difference is not strictly inside.
    /// </summary>
    static internal bool IsEqual(double firstValue, double secondValue, double aEpsilon)
    {
        return (firstValue - secondValue) < aEpsilon && (firstValue - secondValue) > -aEpsilon;
    }

    static internal bool IsValidValue(double val)
    {
        // Near double.MaxValue adjacent doubles are far more than 1e-12 apart, so this window
        // matches only double.MaxValue itself.
        double diff = val - double.MaxValue;
        // NaN fails both comparisons and differs from the literal, so NaN counts as valid. Only
        // double.MaxValue and exactly 2.2250738585072014e-308 are rejected.
        return !(-1e-12 < diff && diff < 1e-12) && val != 2.2250738585072014e-308;
    }

    /// <summary>
    /// The match ignores case because the input is upper-cased first, so "clothoid" and "Clothoid"
    /// both map to Clothoid. Any other text is logged and mapped to Invalid. A null string throws
    /// from ToUpper before any logging.
    /// </summary>
    static internal SpiralType ToSpiralType(string s)
    {
        if (s.ToUpper() == "CLOTHOID")
        {
            return SpiralType.Clothoid;
        }
        icm.Log.Error(string.Format("Unknown type of spiral({0}).", s));
        return SpiralType.Invalid;
    }

    /// <summary>
    /// Is the reverse of ToSpiralType for the one known type, so "clothoid" round-trips through
    /// both methods. Any other value is logged with its numeric SByte value and named "unknown".
    /// </summary>
    static internal string SpiralTypeName(geometry.SpiralType type)
    {
        if (type == geometry.SpiralType.Clothoid)
        {
            return "clothoid";
        }
        icm.Log.Error(string.Format("Unknown type of SpiralType({0}).", (SByte)type));
        return "unknown";
    }

    static internal SByte SpiralTypeValue(geometry.SpiralType enumerator)
    {
        return (SByte)enumerator;
    }

    static internal void Destroy(Embeded* self)
    {
        DestroyAlignment((DexVerticalAlignment*)self);
    }

    /// <summary>
    /// Reads the first pointer-sized field of the shared pointer as the stored object pointer; the
    /// reference count is not touched.
    /// </summary>
    static internal DexBreakline* BreaklinePtr(boost.shared_ptr<DexBreakline>* self)
    {
        return *(DexBreakline**)self;
    }

    /// <summary>
    /// Treats the first 8 bytes of the vector as the base pointer and steps _Pos pointer-sized
    /// slots from it. For example, _Pos 3 gives base + 24. The caller must keep _Pos below the
    /// element count, because the position is not compared with any size.
    /// </summary>
    static internal DexLongSection** LongSectionAt(std.LongSectionVector* self, ulong _Pos)
    {
        return (DexLongSection**)((long)(_Pos * 8UL) + *(long*)self);
    }

    /// <summary>
    /// This accessor and the many GetFirst, GetValue and GetAllocator overloads below reinterpret
    /// self as its first member. The result is only meaningful while that member sits at offset
    /// zero of the container.
    /// </summary>
    static internal DexLongSection*** GetFirst(std.cu* self)
    {
        return (DexLongSection***)self;
    }

    static internal DexLongSection*** GetFirst2(std.cu* self)
    {
        return (DexLongSection***)self;
    }

    static internal std.cv* GetValue(std.cu* self)
    {
        return (std.cv*)self;
    }

    static internal std.cv* GetValue2(std.cu* self)
    {
        return (std.cv*)self;
    }

    static internal std.cv* GetValue(std.cw* self)
    {
        return (std.cv*)self;
    }

    static internal std.cv* GetValue2(std.cw* self)
    {
        return (std.cv*)self;
    }

    /// <summary>
    /// new string(char*) copies up to the first NUL character; a null pointer returns null instead
    /// of throwing.
    /// </summary>
    static internal string ToManagedString(char* _from_object)
    {
        return _from_object != null ? new string(_from_object) : null;
    }

    /// <summary>
    /// A radius is stored as its absolute value, so -25.0 becomes 25.0. A value that IsValidValue
    /// rejects is stored as 0.0 instead. SetSpiralRadius applies the same rule to spiral data.
    /// </summary>
    static internal void SetCurveRadius(DexCurve* fig, DexCurve.ECurveDataType type, double radius)
    {
        SetCurveValue(fig, type, IsValidValue(radius) ? System.Math.Abs(radius) : 0.0);
    }

    static internal void SetSpiralRadius(DexSpiral* fig, DexSpiral.ESpiralDataType type, double radius)
    {
        SetSpiralValue(fig, type, IsValidValue(radius) ? System.Math.Abs(radius) : 0.0);
    }

    /// <summary>
    /// This and the other Identity, Forward and Move overloads return their argument unchanged;
    /// none of them copies data or transfers ownership.
    /// </summary>
    static internal tps_mem.cy* Identity(tps_mem.cy* self)
    {
        return self;
    }

    static internal DexLongSection** Forward(DexLongSection** _Arg)
    {
        return _Arg;
    }

    static internal DexLongSection** Move(DexLongSection** _Arg)
    {
        return _Arg;
    }

    static internal DexBreakline.EDexBreaklineType* Forward(DexBreakline.EDexBreaklineType* t)
    {
        return t;
    }

    static internal void* AsVoidPointer(boost.detail.db* self)
    {
        return (void*)self;
    }

    /// <summary>
    /// Returns self without reading other, so nothing carries over from the source allocator.
    /// </summary>
    static internal tps_mem.cy* AssignAllocator(tps_mem.cy* self, tps_mem.cy* other)
    {
        return self;
    }

    static internal DexBreakline.EDexBreaklineType* Identity(DexBreakline.EDexBreaklineType* t)
    {
        return t;
    }

    /// <summary>
    /// Both ConstructBreakline overloads pass the allocator, target storage and breakline type
    /// straight to InitBreakline. The overload with the std.bc parameter ignores that extra
    /// argument.
    /// </summary>
    static internal void ConstructBreakline(tps_mem.cy* _Al, DexBreakline* _Ptr, DexBreakline.EDexBreaklineType* arg)
    {
        InitBreakline(_Al, _Ptr, arg);
    }

    static internal boost.detail.sp_any_pointer* ConstructAnyPointer(boost.detail.sp_any_pointer* self, boost.shared_ptr<DexBreakline>* other)
    {
        return self;
    }

    static internal boost.detail.sp_any_pointer* ConstructAnyPointer(boost.detail.sp_any_pointer* self, DexBreakline* other)
    {
        return self;
    }

    static internal void PointerConstruct(boost.shared_ptr<DexBreakline>* ppx, DexBreakline* p)
    {
    }

    static internal DexBreakline.EDexBreaklineType* Move(DexBreakline.EDexBreaklineType* _Arg)
    {
        return _Arg;
    }

    static internal void ConstructBreakline(std.bc unused, tps_mem.cy* _Al, DexBreakline* _Ptr, DexBreakline.EDexBreaklineType* arg)
    {
        InitBreakline(_Al, _Ptr, arg);
    }

    /// <summary>
    /// Each element takes 256 bytes, so a Count of 2 requests 512 bytes from tps_operator_new.
    /// </summary>
    static internal boost.detail.de* Allocate(tps_mem.dd* self, ulong Count)
    {
        return (boost.detail.de*)tps_operator_new(Count * 256UL);
    }

    /// <summary>
    /// Frees through tps_operator_delete; count is not used, so the size does not need to match the
    /// allocation.
    /// </summary>
    static internal void Deallocate(tps_mem.dd* self, boost.detail.de* Ptr, ulong count)
    {
        tps_operator_delete(Ptr);
    }

    static internal void Destroy(DexBreakline* other)
    {
    }

    static internal tps_mem.dd* CopyAllocator(tps_mem.dd* self, tps_mem.cy* other)
    {
        return self;
    }

    static internal boost.detail.db* Identity(boost.detail.db* o)
    {
        return o;
    }

    /// <summary>
    /// Returns null for any argument, so callers never get a deleter from this helper.
    /// </summary>
    static internal boost.detail.db* GetDeleter(boost.detail.db* other)
    {
        return null;
    }

    static internal void EnableSharedFromThis(boost.detail.sp_any_pointer first, boost.detail.sp_any_pointer second, boost.detail.sp_any_pointer third)
    {
    }

    /// <summary>
    /// Dereferences once and then applies the single-pointer rule, so *_from_object being null
    /// yields null. _from_object itself must not be null.
    /// </summary>
    static internal string ToManagedString(char** _from_object)
    {
        return ToManagedString(*_from_object);
    }

    /// <summary>
    /// Exchanges only the counter pointers; no reference count is raised or lowered, so total
    /// ownership is unchanged.
    /// </summary>
    static internal void SwapCount(boost.detail.shared_count* self, boost.detail.shared_count* r)
    {
        boost.detail.sp_counted_base* sp_counted_basePtr = r->pi_;
        r->pi_ = self->pi_;
        self->pi_ = sp_counted_basePtr;
    }

    /// <summary>
    /// Leaves the count empty, which is the state that ReleaseCount skips.
    /// </summary>
    static internal boost.detail.shared_count* InitCount(boost.detail.shared_count* self)
    {
        self->pi_ = null;
        return self;
    }

    /// <summary>
    /// Calls release only when a counter is present. pi_ is not cleared afterwards, so calling this
    /// twice on the same count would call release twice.
    /// </summary>
    static internal void ReleaseCount(boost.detail.shared_count* self)
    {
        boost.detail.sp_counted_base* counted = self->pi_;
        if (counted != null)
        {
            release(counted);
        }
    }

    static internal double abs(double _Xx)
    {
        return System.Math.Abs(_Xx);
    }

    static internal std.gp* Identity(std.gp* self)
    {
        return self;
    }

    /// <summary>
    /// Both this and MoveChars convert a character count to bytes by doubling it, so 10 characters
    /// move 20 bytes. memmove is used, so overlapping ranges are copied correctly.
    /// </summary>
    static internal char* wmemmove(char* _S1, char* _S2, ulong _N)
    {
        return (char*)memmove(_S1, _S2, _N * 2UL);
    }

    static internal char* MoveChars(char* _First1, char* _First2, ulong _Count)
    {
        return (char*)memmove(_First1, _First2, _Count * 2UL);
    }

    /// <summary>
    /// These MaxSize overloads return fixed limits. This one returns long.MaxValue, and the std.cx
    /// overload returns one less than long.MaxValue.
    /// </summary>
    static internal ulong MaxSize(std.gp* other)
    {
        return long.MaxValue;
    }

    static internal std.gp* GetAllocator(std.gq* self)
    {
        return (std.gp*)self;
    }

    static internal std.gp* GetAllocator(std.gr* self)
    {
        return (std.gp*)self;
    }

    /// <summary>
    /// On ties the left pointer is returned, because the test passes when the two values are equal.
    /// </summary>
    static internal ulong* Min(ulong* _Left, ulong* _Right)
    {
        return *_Right >= *_Left ? _Left : _Right;
    }

    static internal long MaxDifference()
    {
        return long.MaxValue;
    }

    static internal ulong MaxSize(std.cx* self)
    {
        return 9223372036854775806UL;
    }

    /// <summary>
    /// Also returns the left pointer on ties, so Min and Max both favour _Left when the values are
    /// equal.
    /// </summary>
    static internal ulong* Max(ulong* _Left, ulong* _Right)
    {
        return *_Left >= *_Right ? _Left : _Right;
    }

    static internal void* NewBytes(ulong _Bytes)
    {
        return @new(_Bytes);
    }

    /// <summary>
    /// Requests of 4096 bytes or more use the manually aligned path, requests from 1 to 4095 bytes
    /// use plain new, and 0 returns null without allocating.
    /// </summary>
    static internal void* AllocateBytes(ulong _Bytes)
    {
        void* ptr;
        if (_Bytes >= 4096UL)
        {
            ptr = _Allocate_manually_vector_aligned(_Bytes);
        }
        else if (_Bytes != 0UL)
        {
            ptr = @new(_Bytes);
        }
        else
        {
            ptr = null;
        }

        return ptr;
    }

    /// <summary>
    /// Converts a character count to bytes. A count above long.MaxValue would wrap when doubled;
    /// for example, 2^63 doubles to 0. Such counts are replaced by ulong.MaxValue so the later
    /// request fails instead of being small.
    /// </summary>
    static internal ulong CharByteCount(ulong _Count)
    {
        ulong val = _Count * 2UL;
        val = long.MaxValue >= _Count ? val : ulong.MaxValue;
        return val;
    }

    /// <summary>
    /// Repeats the CharByteCount overflow rule and then the AllocateBytes size thresholds in one
    /// method. For example, 100 characters become 200 bytes through plain new, 3000 characters
    /// become 6000 bytes through the aligned path, and 0 returns null.
    /// </summary>
    static internal char* AllocateChars(std.gp* self, ulong _Count)
    {
        ulong val = _Count * 2UL;
        void* ptr;
        if (long.MaxValue < _Count)
        {
            val = ulong.MaxValue;
            ptr = _Allocate_manually_vector_aligned(val);
        }
        else if (val >= 4096UL)
        {
            ptr = _Allocate_manually_vector_aligned(val);
        }
        else if (val != 0UL)
        {
            ptr = @new(val);
        }
        else
        {
            ptr = null;
        }

        return (char*)ptr;
    }

    /// <summary>
    /// This placement form allocates nothing and returns _Where, so the caller supplies the
    /// storage.
    /// </summary>
    static internal void* @new(ulong _Size, void* _Where)
    {
        return _Where;
    }

    static internal char** Forward(char** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the pointer value only; the characters it points to are shared, not duplicated.
    /// </summary>
    static internal void ConstructPointer(std.gp* unused, char** _Ptr, char** source)
    {
        *(_Ptr) = *(source);
    }

    static internal std.gs._Bxty* Identity(std.gs._Bxty* self)
    {
        return self;
    }

    static internal std.gp* Forward(std.gp* _Arg)
    {
        return _Arg;
    }

    static internal std.gp* Move(std.gp* _Arg)
    {
        return _Arg;
    }

    static internal std.gs* Identity(std.gs* _Val)
    {
        return _Val;
    }

    static internal std.cx* Forward(std.cx* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// This Destroy and the other empty Destroy, Cleanup and DestroyPointer overloads release
    /// nothing. Memory behind those objects has to be freed by a Deallocate or free call elsewhere.
    /// </summary>
    static internal void Destroy(std.gs._Bxty* self)
    {
    }

    static internal void Destroy(std.gs* self)
    {
    }

    static internal void Destroy(std.gq* self)
    {
    }

    static internal void Destroy(std.gr* self)
    {
    }

    static internal void Destroy(std._Container_base0* self)
    {
    }

    static internal void Cleanup(std.gr* self)
    {
    }

    static internal std.gs* GetValue(std.gq* self)
    {
        return (std.gs*)self;
    }

    static internal std.gs* GetValue(std.gr* self)
    {
        return (std.gs*)self;
    }

    static internal std.gp* GetAllocator2(std.gq* self)
    {
        return (std.gp*)self;
    }

    static internal std.gp* GetAllocator2(std.gr* self)
    {
        return (std.gp*)self;
    }

    static internal void DestroyPointer(std.gp* unused, char** _Ptr)
    {
    }

    static internal char** Move(char** _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Copies a single character.
    /// </summary>
    static internal void AssignChar(char* _Left, char* _Right)
    {
        *(_Left) = *(_Right);
    }

    static internal char* Identity(char* _Ptr)
    {
        return _Ptr;
    }

    static internal std.gs* GetValue2(std.gq* self)
    {
        return (std.gs*)self;
    }

    static internal std.gs* GetValue2(std.gr* self)
    {
        return (std.gs*)self;
    }

    /// <summary>
    /// Returns the enumerator's underlying integer without range checks.
    /// </summary>
    static internal int LongSectionTypeValue(DexLongSection.ELSType enumerator)
    {
        return (int)enumerator;
    }

    /// <summary>
    /// ExtractRoads, ExtractSurfaces and ExtractItems each build one extractor over the same items
    /// list and dataset and run it once through op_FunctionCall.
    /// </summary>
    static internal void ExtractRoads(System.Collections.Generic.List<IExportItem> items, DexDataset* ds)
    {
        new RoadExtractor(items, ds).op_FunctionCall();
    }

    static internal void ExtractSurfaces(System.Collections.Generic.List<IExportItem> items, DexDataset* ds)
    {
        new SurfaceExtractor(items, ds).op_FunctionCall();
    }

    static internal void ExtractItems(System.Collections.Generic.List<IExportItem> items, DexDataset* ds)
    {
        new ItemExtractor(items, ds).op_FunctionCall();
    }

    /// <summary>
    /// Returns null when either the symbol or its Level is null.
    /// </summary>
    static internal Level GetLevel(BaseSymb symb)
    {
        return symb != null && symb.Level != null ? symb.Level : null;
    }

    /// <summary>
    /// Checks the point symbol, then the polyline symbol, then the area symbol. The first one that
    /// has a level decides the result by comparing its Id with 64, and later symbols are not
    /// consulted. For example, a point level of 7 returns false even if the area level is 64. A
    /// layer with no levels returns false.
    /// </summary>
    static internal bool UsesDefaultLevel(layer.Layer lay)
    {
        Level level = GetLevel(lay.PointSymb);
        if (level != null)
        {
            return level.Id == 64U;
        }
        Level level2 = GetLevel(lay.PolyLineSymb);
        if (level2 != null)
        {
            return level2.Id == 64U;
        }
        Level level3 = GetLevel(lay.AreaSymb);
        if (level3 != null)
        {
            return level3.Id == 64U;
        }
        return false;
    }

    /// <summary>
    /// Walks the controller's import table in enumeration order and skips null layers. Layers that
    /// do not use level 64 always become draws. A level-64 layer is added only while GetDefaultDraw
    /// still returns null, so later level-64 layers are dropped once a default draw exists.
    /// </summary>
    static internal DexDrawDictionary* CreateDrawDictionary(icm.Controller controller, DexParsersLoader* loc_loader)
    {
        System.Collections.Generic.Dictionary<string, Layer> dictionary = controller.importTable();
        DexDrawDictionary* result = NewDrawDictionary(GetDataset(loc_loader));
        foreach (System.Collections.Generic.KeyValuePair<string, Layer> current in dictionary)
        {
            Layer value = current.Value;
            if (value != null)
            {
                if (UsesDefaultLevel(value))
                {
                    if (GetDefaultDraw(result) == null)
                    {
                        AddDraw(result, NewDraw(value));
                    }
                }
                else
                {
                    AddDraw(result, NewDraw(value));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Runs the parsed command without the log and session setup that main performs first.
    /// </summary>
    static internal void test(string[] args)
    {
        Parser.Parse(args).op_FunctionCall();
    }

    static internal void debug()
    {
    }

    /// <summary>
    /// Order matters here: the log is initialised and the arguments recorded before the session is
    /// created and the command runs. Any exception from these steps is logged with its full text
    /// and turned into exit code 1; success returns 0.
    /// </summary>
    static internal int main(string[] args)
    {
        try
        {
            icm.Log.Init();
            icm.Log.Access(args);
            icm.Application.CreateSession();
            Parser.Parse(args).op_FunctionCall();
        }
        catch (Exception ex)
        {
            icm.Log.Error(string.Format("Error while run program! [{0}]", ex.ToString()));
            return 1;
        }
        return 0;
    }

    static internal void DestroyExceptionPtr(std.exception_ptr* self)
    {
        __ExceptionPtrDestroy(self);
    }

    /// <summary>
    /// Copies through the runtime helper and returns self so assignments can be chained.
    /// </summary>
    static internal std.exception_ptr* CopyExceptionPtr(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(self, _Rhs);
        return self;
    }

    /// <summary>
    /// The count here is already in bytes, unlike the character-based move helpers.
    /// </summary>
    static internal sbyte* MoveBytes(sbyte* _First1, sbyte* _First2, ulong _Count)
    {
        return (sbyte*)memmove(_First1, _First2, _Count);
    }

    static internal void AssignByte(sbyte* _Left, sbyte* _Right)
    {
        *(_Left) = *(_Right);
    }

    /// <summary>
    /// A copy never shares the source's proxy; it always starts with _Myproxy null.
    /// </summary>
    static internal std._Container_base12* CopyContainerBase(std._Container_base12* self, std._Container_base12* other)
    {
        self->_Myproxy = null;
        return self;
    }

    /// <summary>
    /// A null parent leaves self's proxy as it was.
    /// </summary>
    static internal void AdoptContainer(std._Iterator_base12* self, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            self->_Myproxy = _Parent->_Myproxy;
        }
    }

    static internal ulong ToCount(ulong _Count)
    {
        return _Count;
    }

    static internal ulong ToLength(ulong _Len)
    {
        return _Len;
    }

    /// <summary>
    /// Values greater than zero as a signed int keep their low 16 bits and gain the fixed high
    /// bits. Zero and values whose top bit is already set pass through unchanged. For example, 5
    /// becomes 5 ORed with 2147942400.
    /// </summary>
    static internal int HRESULT_FROM_WIN32(uint x)
    {
        uint result = (int)x > 0 ? (x & 65535U | 2147942400U) : x;
        return (int)result;
    }

    static internal std.ik* Assign(std.ik* self, std.ik* other)
    {
        return self;
    }

    /// <summary>
    /// The product is formed in 64 bits so it cannot wrap. For example, 70000 * 70000 =
    /// 4,900,000,000 exceeds uint.MaxValue, so the error code is returned and *piResult is left
    /// unchanged. On success *piResult holds the product and 0 is returned.
    /// </summary>
    static internal int MultiplyUInt(uint* piResult, uint iLeft, uint iRight)
    {
        ulong num = (ulong)iLeft * (ulong)iRight;
        if (num > uint.MaxValue)
        {
            return -2147024362;
        }
        *(piResult) = (uint)num;
        return 0;
    }

    /// <summary>
    /// Raises the exception with no arguments; only the code and flags are passed on.
    /// </summary>
    static internal void AtlRaiseException(uint dwExceptionCode, uint dwExceptionFlags)
    {
        RaiseException(dwExceptionCode, dwExceptionFlags, 0U, null);
    }

    static internal ATL.CAtlException* InitAtlException(ATL.CAtlException* self, int hr)
    {
        self->m_hr = hr;
        return self;
    }

    static internal void Destroy(ATL.CComCriticalSection* self)
    {
    }

    /// <summary>
    /// Returns 0 on success. If InitializeCriticalSectionEx reports failure, the result is the last
    /// Win32 error mapped through HRESULT_FROM_WIN32.
    /// </summary>
    static internal int InitCriticalSection(ATL.CComCriticalSection* self)
    {
        int hr = 0;
        if (InitializeCriticalSectionEx((_RTL_CRITICAL_SECTION*)self, 0U, 0U) == 0)
        {
            hr = HRESULT_FROM_WIN32(GetLastError());
        }
        return hr;
    }

    /// <summary>
    /// Always reports 0; DeleteCriticalSection gives no status.
    /// </summary>
    static internal int TermCriticalSection(ATL.CComCriticalSection* self)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
        return 0;
    }

    /// <summary>
    /// Applies the same mapping as HRESULT_FROM_WIN32 to GetLastError, so it must run before any
    /// other call that can change the last error.
    /// </summary>
    static internal int HResultFromLastError()
    {
        uint result;
        uint lastError = GetLastError();
        if ((int)lastError <= 0)
        {
            result = lastError;
        }
        else
        {
            result = (lastError & 65535U | 2147942400U);
        }
        return (int)result;
    }

    /// <summary>
    /// A null BSTR stays null. Otherwise a new BSTR is allocated with the same byte length, so
    /// contents after an embedded NUL are kept. The caller owns the copy.
    /// </summary>
    static internal char* CopyBstr(ATL.CComBSTR* self)
    {
        char* str = self->m_str;
        if (str == null)
        {
            return null;
        }
        return SysAllocStringByteLen((sbyte*)str, SysStringByteLen(str));
    }

    /// <summary>
    /// Only a null string counts as empty; an allocated zero-length string does not.
    /// </summary>
    static internal bool IsBstrEmpty(ATL.CComBSTR* self)
    {
        return self->m_str == null;
    }

    static internal int CopyVariant(ATL.CComVariant* self, tagVARIANT* pSrc)
    {
        return VariantCopy((tagVARIANT*)self, pSrc);
    }

    /// <summary>
    /// Ownership moves to self and h is left empty. Any handle self held before is overwritten here
    /// without CloseHandle being called on it.
    /// </summary>
    static internal ATL.CHandle* MoveHandle(ATL.CHandle* self, ATL.CHandle* h)
    {
        void* m_h = h->m_h;
        h->m_h = null;
        self->m_h = m_h;
        return self;
    }

    /// <summary>
    /// Clearing m_h after CloseHandle makes a second Close, or a later Destroy, do nothing.
    /// </summary>
    static internal void Close(ATL.CHandle* self)
    {
        if (self->m_h != null)
        {
            CloseHandle((ulong)self->m_h);
            self->m_h = null;
        }
    }

    static internal void AttachHandle(ATL.CHandle* self, void* h)
    {
        self->m_h = h;
    }

    /// <summary>
    /// Hands ownership to the caller and leaves self empty, so Destroy will not close the returned
    /// handle.
    /// </summary>
    static internal void* DetachHandle(ATL.CHandle* self)
    {
        void* m_h = self->m_h;
        self->m_h = null;
        return m_h;
    }

    static internal void Destroy(ATL.CHandle* self)
    {
        if (self->m_h != null)
        {
            CloseHandle((ulong)self->m_h);
            self->m_h = null;
        }
    }

    static internal ATL.CAtlReleaseManagedClassFactories* Identity(ATL.CAtlReleaseManagedClassFactories* self)
    {
        return self;
    }

    /// <summary>
    /// Registers ReleaseClassFactories with _atexit_m so it runs during process exit.
    /// </summary>
    static internal void RegisterReleaseFactories()
    {
        _atexit_m((delegate*<void>)&ReleaseClassFactories);
    }

    /// <summary>
    /// Stores the manager pointer in the first field of the nil string data.
    /// </summary>
    static internal void SetStringManager(ATL.CNilStringData* self, ATL.IAtlStringMgr* pMgr)
    {
        *(ATL.IAtlStringMgr**)self = pMgr;
    }

    static internal ATL.IAtlStringMgr* GetStringManager(ATL.CAtlStringMgr* self)
    {
        return (ATL.IAtlStringMgr*)self;
    }

    static internal void NoOperation()
    {
    }

    static internal void Destroy(ATL.CAtlStringMgr* self)
    {
    }

    /// <summary>
    /// Creates the string manager as part of constructing the initializer and returns the
    /// initializer unchanged.
    /// </summary>
    static internal ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* ConstructStringMgrInitializer(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* self)
    {
        CreateStringManager();
        return self;
    }

    static internal void InitializeStringManager()
    {
        CreateStringManager();
    }

    /// <summary>
    /// Copies the span as one 64-bit value.
    /// </summary>
    static internal ATL.CFileTimeSpan* AssignFileTimeSpan(ATL.CFileTimeSpan* self, ATL.CFileTimeSpan* span)
    {
        *(long*)self = *(long*)span;
        return self;
    }

    /// <summary>
    /// The handle is read before h is cleared, so when self and h are the same object the handle
    /// survives the move.
    /// </summary>
    static internal ATL.CEvent* MoveHandle(ATL.CEvent* self, ATL.CEvent* h)
    {
        void* m_h = *(void**)h;
        *(void**)h = null;
        *(void**)self = m_h;
        return self;
    }

    /// <summary>
    /// Uses the same read-then-clear order as the CEvent overload, and the CSemaphore overload
    /// below does the same.
    /// </summary>
    static internal ATL.CMutex* MoveHandle(ATL.CMutex* self, ATL.CMutex* h)
    {
        void* m_h = *(void**)h;
        *(void**)h = null;
        *(void**)self = m_h;
        return self;
    }

    static internal ATL.CSemaphore* MoveHandle(ATL.CSemaphore* self, ATL.CSemaphore* h)
    {
        void* m_h = *(void**)h;
        *(void**)h = null;
        *(void**)self = m_h;
        return self;
    }

    static internal void NoOperation2()
    {
    }

    /// <summary>
    /// Copies through AssignUtf8 and returns self for chaining.
    /// </summary>
    static internal CTpsStringUtf8* AssignString(CTpsStringUtf8* self, CTpsStringUtf8* stringSrc)
    {
        AssignUtf8((tps_text.Utf8String*)self, (tps_text.Utf8String*)stringSrc);
        return self;
    }

    static internal boost.container.js* Assign(boost.container.js* self, boost.container.js* other)
    {
        return self;
    }

    /// <summary>
    /// Copies bov into the static bip.
    /// </summary>
    static internal void InitializeStatic()
    {
        bip = bov;
    }

    /// <summary>
    /// Both GetX overloads read the first double stored in the structure.
    /// </summary>
    static internal double GetX(C2dPos* self)
    {
        return *(double*)self;
    }

    static internal double GetX(C2dLine* self)
    {
        return *(double*)self;
    }

    static internal AlntElementFlags* ConstructFlags(AlntElementFlags* self)
    {
        self->m_flags = 0;
        return self;
    }

    /// <summary>
    /// The uint is reinterpreted bit for bit, so a flag word with its top bit set is stored as a
    /// negative int.
    /// </summary>
    static internal void SetFlags(AlntElementFlags* self, uint flags)
    {
        self->m_flags = (int)flags;
    }

    /// <summary>
    /// Both AssignVector overloads copy the elements through CopyVector and return self.
    /// </summary>
    static internal TObjIds* AssignVector(TObjIds* self, TObjIds* aOther)
    {
        CopyVector((std.vector<int>*)self, (std.vector<int>*)aOther);
        return self;
    }

    static internal void DestroyVector(ka* self)
    {
        FreeVector((std.vector<int>*)self);
    }

    static internal void Destroy(CGenericIp* self)
    {
        DestroySegment((CGenericSegment*)self);
    }

    static internal int ErrorValue(boost.system.error_code* self)
    {
        return self->m_val;
    }

    static internal void DestroyVector(std.vector<int>* self)
    {
        FreeVector(self);
    }

    static internal ka* AssignVector(ka* self, ka* _Right)
    {
        CopyVector((std.vector<int>*)self, (std.vector<int>*)_Right);
        return self;
    }

    static internal boost.exception_detail.error_info_container* GetInfoContainer(boost.exception_detail.refcount_ptr* self)
    {
        return *(boost.exception_detail.error_info_container**)self;
    }

    /// <summary>
    /// Hands x's container pointer to adopt; self then refers to the same container as x.
    /// </summary>
    static internal boost.exception_detail.refcount_ptr* CopyInfoContainerRef(boost.exception_detail.refcount_ptr* self, boost.exception_detail.refcount_ptr* x)
    {
        adopt(self, *(boost.exception_detail.error_info_container**)x);
        return self;
    }

    /// <summary>
    /// Stores null directly; no release of the previous container happens here.
    /// </summary>
    static internal boost.exception_detail.refcount_ptr* ResetInfoContainerRef(boost.exception_detail.refcount_ptr* self)
    {
        *(boost.exception_detail.error_info_container**)self = null;
        return self;
    }

    /// <summary>
    /// Transfers ownership of the buffer to the caller and clears m_ptr, so a later FreeBuffer call
    /// gets null instead of the handed-out buffer.
    /// </summary>
    static internal sbyte* ReleaseBuffer(msclr.interop.details.char_buffer* self)
    {
        sbyte* m_ptr = self->m_ptr;
        self->m_ptr = null;
        return m_ptr;
    }

    static internal sbyte* GetBuffer(msclr.interop.details.char_buffer* self)
    {
        return self->m_ptr;
    }

    /// <summary>
    /// m_ptr is not cleared after DeleteArray, so the buffer must not be used or freed again
    /// through this object.
    /// </summary>
    static internal void FreeBuffer(msclr.interop.details.char_buffer* self)
    {
        DeleteArray(self->m_ptr);
    }

    /// <summary>
    /// Replaces m_ptr with a new array of _size bytes; a previous buffer is not freed here.
    /// </summary>
    static internal msclr.interop.details.char_buffer* AllocateBuffer(msclr.interop.details.char_buffer* self, ulong _size)
    {
        self->m_ptr = (sbyte*)NewArray(_size);
        return self;
    }

    static internal std.hw* CopyAllocator(std.hw* self, std.hw* _Right)
    {
        return ConstructAllocatorCopy(self, _Right);
    }

    static internal void Destroy(std.ot* self)
    {
    }

    static internal void Destroy(std.ow* self)
    {
    }

    static internal void Destroy(std.oz* self)
    {
    }

    static internal void Destroy(std.oz._Bxty* self)
    {
    }

    static internal std.ps* CopyAllocator(std.ps* self, std.ps* _Al)
    {
        return self;
    }

    static internal std.oz* GetValue(std.ot* self)
    {
        return (std.oz*)self;
    }

    static internal std.oz* GetValue2(std.ot* self)
    {
        return (std.oz*)self;
    }

    static internal std.ps* GetAllocator(std.ot* self)
    {
        return (std.ps*)self;
    }

    static internal std.ps* GetAllocator2(std.ot* self)
    {
        return (std.ps*)self;
    }

    static internal void Cleanup(std.ot* self)
    {
    }

    static internal ulong MaxSize(std.hw* self)
    {
        return long.MaxValue;
    }

    /// <summary>
    /// Uses the same thresholds as the untyped AllocateBytes: 4096 or more is aligned, 1 to 4095
    /// uses plain new, and 0 gives null.
    /// </summary>
    static internal sbyte* AllocateBytes(std.ps* self, ulong _Count)
    {
        void* ptr6;
        if (_Count >= 4096UL)
        {
            ptr6 = _Allocate_manually_vector_aligned(_Count);
        }
        else if (_Count != 0UL)
        {
            ptr6 = @new(_Count);
        }
        else
        {
            ptr6 = null;
        }

        return (sbyte*)ptr6;
    }

    static internal tps_mem.ql* CopyAllocator(tps_mem.ql* self, tps_mem.ql* _Al)
    {
        return self;
    }

    static internal int** GetFirst(std.qp* self)
    {
        return (int**)self;
    }

    static internal int** GetFirst2(std.qp* self)
    {
        return (int**)self;
    }

    static internal tps_mem.ql* GetAllocator(std.qp* self)
    {
        return (tps_mem.ql*)self;
    }

    static internal tps_mem.ql* GetAllocator2(std.qp* self)
    {
        return (tps_mem.ql*)self;
    }

    static internal void Destroy(std.qp* self)
    {
    }

    static internal void DestroyRange(std.vector<int>* self, int* _First, int* _Last)
    {
    }

    static internal void Deallocate(tps_mem.ql* self, int* Ptr, ulong count)
    {
        tps_operator_delete(Ptr);
    }

    /// <summary>
    /// The string data header sits 24 bytes before the character pointer stored in the string's
    /// first field.
    /// </summary>
    static internal ATL.CStringData* GetStringData(ATL.CSimpleStringT* self)
    {
        return (ATL.CStringData*)(*(long*)self - 24L);
    }

    static internal std.gp* CopyAllocator(std.gp* self, std.gp* _Al)
    {
        return self;
    }

    static internal std.oz* GetValue(std.ow* self)
    {
        return (std.oz*)self;
    }

    static internal std.oz* GetValue2(std.ow* self)
    {
        return (std.oz*)self;
    }

    static internal std.ps* GetAllocator(std.ow* self)
    {
        return (std.ps*)self;
    }

    static internal std.ps* GetAllocator2(std.ow* self)
    {
        return (std.ps*)self;
    }

    static internal ulong MaxSize(std.ps* other)
    {
        return ulong.MaxValue;
    }

    static internal tps_mem.ql* GetAllocator(std.qy* self)
    {
        return (tps_mem.ql*)self;
    }

    static internal tps_mem.ql* GetAllocator2(std.qy* self)
    {
        return (tps_mem.ql*)self;
    }

    static internal tps_mem.ql* CopyAllocator(tps_mem.ql* self, tps_mem.ql* _Al, std.bc unused)
    {
        return self;
    }

    static internal std.qz* GetValue(std.qp* self)
    {
        return (std.qz*)self;
    }

    static internal std.qz* GetValue2(std.qp* self)
    {
        return (std.qz*)self;
    }

    /// <summary>
    /// 4611686018427387903 is ulong.MaxValue / 4, the largest int count whose byte size still fits
    /// in a ulong, matching the 4-byte elements requested by Allocate below.
    /// </summary>
    static internal ulong MaxSize(std.vector<int>* self)
    {
        return 4611686018427387903UL;
    }

    /// <summary>
    /// Requests Count * 4 bytes, one int per element.
    /// </summary>
    static internal int* Allocate(tps_mem.ql* self, ulong Count)
    {
        return (int*)tps_operator_new(Count * 4UL);
    }

    /// <summary>
    /// Throws through AtlThrow with a fixed error code and does not return normally.
    /// </summary>
    static internal void ThrowOutOfMemory()
    {
        AtlThrow(-2147024882);
    }

    /// <summary>
    /// Both lengths are given in characters and doubled to bytes, so nDestLen is the destination
    /// capacity in characters. memcpy_s checks the source size against that capacity.
    /// </summary>
    static internal void CopyChars(char* pchDest, ulong nDestLen, char* pchSrc, int nChars)
    {
        memcpy_s(pchDest, nDestLen * 2UL, pchSrc, (ulong)nChars * 2UL);
    }

    static internal std.qz* GetValue(std.qy* self)
    {
        return (std.qz*)self;
    }

    static internal std.qz* GetValue2(std.qy* self)
    {
        return (std.qz*)self;
    }

    static internal ulong MaxSize(tps_mem.ql* _Al)
    {
        return 4611686018427387903UL;
    }

    static internal tps_mem.ql* AssignAllocator(tps_mem.ql* self, tps_mem.ql* other)
    {
        return self;
    }

    static internal ulong MaxSize(tps_mem.ql* _Al, std.bb unused)
    {
        return 4611686018427387903UL;
    }

    static internal ulong MaxCount(tps_mem.ql* self)
    {
        return 4611686018427387903UL;
    }

    /// <summary>
    /// The test subtracts before adding so it cannot wrap. For example, tLeft = ulong.MaxValue - 1
    /// and tRight = 2 give 1 &lt; 2, so the error code is returned and *ptResult is not written.
    /// </summary>
    static internal int AddULong(ulong* ptResult, ulong tLeft, ulong tRight)
    {
        if (ulong.MaxValue - tLeft < tRight)
        {
            return -2147024362;
        }
        *(ptResult) = tLeft + tRight;
        return 0;
    }

    /// <summary>
    /// Each InitCategory overload ignores pszCategoryName and returns self unchanged.
    /// </summary>
    static internal ATL.re* InitCategory(ATL.re* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.rg* InitCategory(ATL.rg* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.ri* InitCategory(ATL.ri* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.rk* InitCategory(ATL.rk* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.rm* InitCategory(ATL.rm* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.ro* InitCategory(ATL.ro* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.rq* InitCategory(ATL.rq* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.rs* InitCategory(ATL.rs* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.ru* InitCategory(ATL.ru* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.rw* InitCategory(ATL.rw* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.ry* InitCategory(ATL.ry* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.sa* InitCategory(ATL.sa* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.sc* InitCategory(ATL.sc* self, char* pszCategoryName)
    {
        return self;
    }

    static internal ATL.se* InitCategory(ATL.se* self, char* pszCategoryName)
    {
        return self;
    }
}
