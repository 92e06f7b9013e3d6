using System;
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
    internal static int anj;

    internal static int bip, bov;

    internal static DexDraw* cuf(layer.Layer lay)
    {
        throw new NotImplementedException();
    }
}
