using System;
using System.IO;

namespace icm;

/// <summary>
/// The run's log: converter.log in the working directory. Errors go to standard error too.
/// </summary>
internal static class Log
{
    internal const string FileName = "converter.log";

    static string path = FileName;

    internal static void Init()
    {
        path = Path.GetFullPath(FileName);
    }

    internal static void Access(string[] args)
    {
        Write("access: " + string.Join(" ", args));
    }

    internal static void Error(string message)
    {
        Console.Error.WriteLine(message);
        Write("error: " + message);
    }

    static void Write(string line)
    {
        File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
    }
}
