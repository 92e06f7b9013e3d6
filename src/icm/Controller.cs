using System;
using System.Collections.Generic;

namespace icm;

internal sealed class Controller
{
    /// <summary>
    /// The layer table that importTable reads.
    /// </summary>
    internal string TableFile { get; set; }

    internal Dictionary<string, layer.Layer> importTable()
    {
        throw new NotImplementedException();
    }
}
