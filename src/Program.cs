/// <summary>
/// Passes the arguments to Module1.main and exits with its result.
/// </summary>
internal static class Program
{
    static int Main(string[] args)
    {
        return Module1.main(args);
    }
}
