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
        long logged = File.Exists(icm.Log.FileName) ? new FileInfo(icm.Log.FileName).Length : 0;
        TextWriter output = Console.Out;
        var written = new StringWriter();
        Console.SetOut(written);
        try
        {
            return (Module1.main(args), written.ToString(), File.ReadAllText(icm.Log.FileName)[(int)logged..]);
        }
        finally
        {
            Console.SetOut(output);
        }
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
