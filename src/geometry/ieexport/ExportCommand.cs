using System;
using System.Collections.Generic;
using tps.ie;
using static icm.UtilityNative;

namespace geometry.ieexport;

/// <summary>
/// Loads the data set and writes its long sections, breaklines and points, one line an item.
/// </summary>
internal sealed unsafe class ExportCommand(string file) : handler.Command
{
    internal override void op_FunctionCall()
    {
        DexDataset* ds = GetDataset(DexParsersLoader.Load(file));
        var items = new List<IExportItem>();
        Module1.ExtractRoads(items, ds);
        Module1.ExtractSurfaces(items, ds);
        Module1.ExtractItems(items, ds);
        foreach (IExportItem item in items)
        {
            Console.WriteLine(item.Line);
        }
    }
}
