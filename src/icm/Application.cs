namespace icm;

internal static class Application
{
    /// <summary>
    /// The session's controller; null until CreateSession runs.
    /// </summary>
    internal static Controller Controller { get; private set; }

    internal static void CreateSession()
    {
        Controller = new Controller();
    }
}
