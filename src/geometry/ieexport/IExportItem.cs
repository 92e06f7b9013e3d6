/*
 * Formats each exported item as one line, a keyword then its fields, with coordinates in the
 * invariant culture.
 */
using System.Globalization;
using System.Linq;
using tps;

namespace geometry.ieexport;

/// <summary>
/// One item of the data set, as the export writes it out.
/// </summary>
internal interface IExportItem
{
    string Line { get; }
}

internal sealed record LongSectionItem(string Name, int Type) : IExportItem
{
    public string Line => $"longsection {Name} {Type}";
}

internal sealed record BreaklineItem(string Type, C2dPos[] Points) : IExportItem
{
    /// <summary>
    /// Each point appends " x y" with its own leading space, so an empty array leaves just
    /// "breakline Type".
    /// </summary>
    public string Line => $"breakline {Type}" + string.Concat(Points.Select(p => PointItem.Coordinates(p.x, p.y)));
}

internal sealed record PointItem(double X, double Y) : IExportItem
{
    public string Line => "point" + Coordinates(X, Y);

    internal static string Coordinates(double x, double y)
    {
        // The invariant culture keeps the decimal point, giving 1.5 rather than 1,5 whatever the
        // machine's culture.
        return string.Create(CultureInfo.InvariantCulture, $" {x} {y}");
    }
}
