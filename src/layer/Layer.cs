using symb;

namespace layer;

/// <summary>
/// A layer of the CAD host; a symbology it lacks is null.
/// </summary>
internal sealed class Layer
{
    internal string Name { get; init; }
    internal BaseSymb PointSymb { get; init; }
    internal BaseSymb PolyLineSymb { get; init; }
    internal BaseSymb AreaSymb { get; init; }
}
