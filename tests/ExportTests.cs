/*
 * Runs export on temporary data files and checks the exit code, the printed records and the log,
 * plus null wide-string conversion.
 */
using Xunit;

public unsafe class ExportTests
{
    [Fact]
    public void ExportWritesEachItemInTheFilesOrder()
    {
        // Types parse ignoring case and print as enum numbers, so Design gives 0 and existing
        // gives 1, and the # line is skipped.
        string file = MainTests.TempFile("# roads\nlongsection Main Design\nlongsection Ground existing\nbreakline Soft 0 0 2.5 1\npoint 1 2\npoint 3 4\n");
        (int result, string output, _) = MainTests.Run("export", file);
        Assert.Equal(0, result);
        Assert.Equal("longsection Main 0\nlongsection Ground 1\nbreakline Soft 0 0 2.5 1\npoint 1 2\npoint 3 4\n", output.Replace("\r", ""));
    }

    [Fact]
    public void UnknownRecordFailsAndIsLogged()
    {
        (int result, string output, string log) = MainTests.Run("export", MainTests.TempFile("point 1 2\ncircle 1 2 3\n"));
        // Loading fails before anything prints, so even the valid point line gives no output.
        Assert.Equal(1, result);
        Assert.Equal("", output);
        Assert.Contains("Bad record", log);
    }

    [Fact]
    public void MissingTextGivesNull()
    {
        var empty = new tps_text.WideString();
        Assert.Null(Module1.toGCString(null));
        Assert.Null(Module1.toGCString(&empty));
    }
}
