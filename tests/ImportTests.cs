/*
 * Checks the import command through Module1.main, and Module1.UsesDefaultLevel directly.
 */
using layer;
using symb;
using Xunit;

public class ImportTests
{
    [Fact]
    public void ImportListsOneDefaultEntryAndSkipsNullLayers()
    {
        (int result, string output, _) = MainTests.Run("import", MainTests.TempFile("Road 64 64 -\nKerb - 64 -\nFence - 10 10\nGhost\n"));
        Assert.Equal(0, result);
        // Expects Road at 64 marked default, Fence at 10 from its polyline, no Kerb or name-only
        // Ghost, and a count of 2.
        Assert.Equal("draw Road 64 default\ndraw Fence 10\ncount 2\n", output.Replace("\r", ""));
    }

    [Fact]
    public void FirstPresentSymbologyDecidesTheDefaultLevel()
    {
        // No point symbology, so the polyline's 64 comes first, ahead of the area's 10.
        var lay = new Layer { PolyLineSymb = new BaseSymb { Level = new Level { Id = 64 } }, AreaSymb = new BaseSymb { Level = new Level { Id = 10 } } };
        Assert.True(Module1.UsesDefaultLevel(lay));
        Assert.False(Module1.UsesDefaultLevel(new Layer { PointSymb = new BaseSymb() }));
    }

    [Fact]
    public void BadLevelFailsAndIsLogged()
    {
        (int result, _, string log) = MainTests.Run("import", MainTests.TempFile("Road 64 high -\n"));
        // uint.Parse rejects "high" with a FormatException, and main returns 1 and logs it.
        Assert.Equal(1, result);
        Assert.Contains("FormatException", log);
    }
}
