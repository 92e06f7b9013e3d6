using tps.ie;

namespace icm;

/// <summary>
/// The project's own natives; the stand-ins of the libraries are its other parts, in stubs/.
/// </summary>
internal static unsafe partial class UtilityNative
{
    /// <summary>
    /// The counter of Module1.createName.
    /// </summary>
    internal static int nameCounter;

    internal static int bip, bov;

    /// <summary>
    /// A new draw entry for the layer: its name, the level of its first present symbology (0 when
    /// none) and whether it uses the default level.
    /// </summary>
    internal static DexDraw* NewDraw(layer.Layer lay)
    {
        DexDraw* draw = New<DexDraw>();
        draw->name = Text(lay.Name);
        draw->level = (Module1.GetLevel(lay.PointSymb) ?? Module1.GetLevel(lay.PolyLineSymb) ?? Module1.GetLevel(lay.AreaSymb))?.Id ?? 0U;
        draw->isDefault = Module1.UsesDefaultLevel(lay) ? (byte)1 : (byte)0;
        return draw;
    }
}
