/*
 * Checks the Module1 helpers that fill Dex records: radius storage, in-place breakline
 * construction, owned copies of id vectors and UTF-8 text, alignment teardown, spiral type names,
 * generated names and tolerance tests. Each test passes raw pointers to locals or native blocks,
 * then changes or inspects the source to show whether the result owns its data.
 */
using System.Runtime.InteropServices;
using geometry;
using tps;
using tps.ie;
using Xunit;

public unsafe class FiguresTests
{
    [Fact]
    public void RadiiAreStoredWithoutSignAndInvalidAsZero()
    {
        DexCurve curve;
        Module1.SetCurveRadius(&curve, DexCurve.ECurveDataType.EndRadius, -250.0);
        Module1.SetCurveRadius(&curve, DexCurve.ECurveDataType.StartRadius, double.MaxValue);
        // Radii are stored as absolute values in the slot their enum names, so -250 for EndRadius
        // lands as 250 in slot 1, while double.MaxValue counts as invalid and stores 0.
        Assert.Equal((0.0, 250.0), (curve.values[0], curve.values[1]));
        DexSpiral spiral;
        Module1.SetSpiralRadius(&spiral, DexSpiral.ESpiralDataType.StartRadius, -250.0);
        Module1.SetSpiralRadius(&spiral, DexSpiral.ESpiralDataType.EndRadius, double.MaxValue);
        Assert.Equal((250.0, 0.0), (spiral.values[0], spiral.values[1]));
    }

    [Fact]
    public void BreaklineIsConstructedInPlaceWithItsTypeAndNoPoints()
    {
        // count is preset to 3 so that the count check proves construction overwrites the whole
        // record, not just its type.
        var breakline = new DexBreakline { count = 3 };
        var type = DexBreakline.EDexBreaklineType.Hard;
        Module1.ConstructBreakline(null, &breakline, &type);
        Assert.Equal((DexBreakline.EDexBreaklineType.Hard, 0L), (breakline.type, breakline.count));
        Assert.True(breakline.points == null);
    }

    [Fact]
    public void AssignedObjectIdsAreOwnCopyUntilDestroyed()
    {
        int* ids = stackalloc int[] { 7, 8 };
        var source = new TObjIds { ids = new std.vector<int> { _Myfirst = ids, _Mylast = ids + 2, _Myend = ids + 2 } };
        var copy = new TObjIds();
        Module1.AssignVector(&copy, &source);
        // Changing the source after the assign proves that the copy has its own storage.
        ids[0] = 9;
        Assert.Equal(new[] { 7, 8 }, new System.Span<int>(copy.ids._Myfirst, (int)(copy.ids._Mylast - copy.ids._Myfirst)).ToArray());
        // DestroyVector takes a ka pointer; ka and TObjIds each hold only one id vector, so the
        // cast reaches the same field.
        Module1.DestroyVector((ka*)&copy);
        Assert.True(copy.ids._Myfirst == null && copy.ids._Mylast == null);
    }

    [Fact]
    public void AssignedUtf8TextIsOwnCopy()
    {
        byte* bytes = stackalloc byte[] { (byte)'a', (byte)'b' };
        var source = new CTpsStringUtf8 { bytes = bytes, length = 2 };
        var copy = new CTpsStringUtf8();
        Module1.AssignString(&copy, &source);
        bytes[0] = (byte)'x';
        // PtrToStringUTF8 reads up to a zero byte, so this also requires the copy to end with one.
        Assert.Equal("ab", Marshal.PtrToStringUTF8((nint)copy.bytes));
    }

    [Fact]
    public void DestroyedAlignmentFreesItsIps()
    {
        var embeded = new Embeded();
        // The ips block comes from tps_operator_new so that Destroy can free it with the matching
        // delete.
        embeded.alignment.ips = (CGenericIp*)icm.UtilityNative.tps_operator_new((ulong)sizeof(CGenericIp));
        embeded.alignment.count = 1;
        int id = 5;
        var ids = new TObjIds { ids = new std.vector<int> { _Myfirst = &id, _Mylast = &id + 1 } };
        embeded.alignment.ips[0] = new CGenericIp();
        Module1.AssignVector(&embeded.alignment.ips[0].segment.objIds, &ids);
        Module1.Destroy(&embeded);
        Assert.True(embeded.alignment.ips == null);
        Assert.Equal(0, embeded.alignment.count);
    }

    [Fact]
    public void SpiralTypesParseIgnoringCaseAndUnknownIsLogged()
    {
        Assert.Equal(SpiralType.Clothoid, Module1.ToSpiralType("clothoid"));
        Assert.Equal(SpiralType.Clothoid, Module1.ToSpiralType("Clothoid"));
        string log = MainTests.Logged(() => Assert.Equal(SpiralType.Invalid, Module1.ToSpiralType("spline")));
        Assert.Contains("Unknown type of spiral(spline).", log);
        Assert.Equal(("clothoid", 0), (Module1.SpiralTypeName(SpiralType.Clothoid), (int)Module1.SpiralTypeValue(SpiralType.Clothoid)));
        log = MainTests.Logged(() => Assert.Equal("unknown", Module1.SpiralTypeName(SpiralType.Invalid)));
        // SpiralType.Invalid has the number 1, which both the log message and SpiralTypeValue
        // show.
        Assert.Contains("Unknown type of SpiralType(1).", log);
        Assert.Equal(1, Module1.SpiralTypeValue(SpiralType.Invalid));
    }

    [Fact]
    public void CreateNameCountsAcrossPrefixes()
    {
        // nameCounter is static and shared by all prefixes, so it is reset first; the third call
        // gets 3 even with a new prefix.
        icm.UtilityNative.nameCounter = 0;
        Assert.Equal(("Road1", "Road2", "Lane3"), (Module1.createName("Road"), Module1.createName("Road"), Module1.createName("Lane")));
    }

    [Fact]
    public void TolerancesAreStrictAtTheirBounds()
    {
        Assert.True(Module1.IsZero(0.0009, 0.001));
        Assert.False(Module1.IsZero(0.001, 0.001));
        // Comparisons are strict: a value equal to the tolerance is not zero, so with tolerance 0
        // nothing is.
        Assert.False(Module1.IsZero(0.0, 0.0));
        Assert.True(Module1.IsEqual(1.0, 1.0009, 0.001));
        Assert.False(Module1.IsEqual(1.0, 1.5, 0.5));
        Assert.True(Module1.IsValidValue(1e300));
        Assert.False(Module1.IsValidValue(double.MaxValue));
        // Both double.MaxValue and the smallest normal positive double are rejected, while 1e300
        // passes.
        Assert.False(Module1.IsValidValue(2.2250738585072014e-308));
    }
}
