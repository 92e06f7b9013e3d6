/*
 * Runs Module1.main in-process, capturing standard output and the text the run appends to
 * converter.log; parallelization is off so runs do not share the console and the log at once.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainTests
{
    /// <summary>
    /// Runs the program as its Main does: the exit code, what it wrote to standard output and what
    /// it added to the log.
    /// </summary>
    internal static (int, string, string) Run(params string[] args)
    {
        TextWriter output = Console.Out;
        var written = new StringWriter();
        Console.SetOut(written);
        try
        {
            int result = 0;
            // The Action sets result through the closure, because Logged takes no return value.
            string log = Logged(() => result = Module1.main(args));
            return (result, written.ToString(), log);
        }
        finally
        {
            // Console.Out is process-wide, so restoring it in finally keeps a failed run from
            // capturing later output.
            Console.SetOut(output);
        }
    }

    internal static string TempFile(string text)
    {
        // GetTempFileName creates an empty file, which WriteAllText then overwrites with the table
        // text.
        string file = Path.GetTempFileName();
        File.WriteAllText(file, text);
        return file;
    }

    internal static string Logged(Action action)
    {
        // Only the log's growth is returned: its earlier length is the start offset, 0 when no log
        // exists yet.
        long logged = File.Exists(icm.Log.FileName) ? new FileInfo(icm.Log.FileName).Length : 0;
        action();
        return File.ReadAllText(icm.Log.FileName)[(int)logged..];
    }

    [Fact]
    public void UnknownCommandReturnsOneAndIsLogged()
    {
        (int result, _, string log) = Run("nonsense");
        Assert.Equal(1, result);
        Assert.Contains("access: nonsense", log);
        Assert.Contains("Error while run program! [System.ArgumentException: Usage", log);
    }
}
