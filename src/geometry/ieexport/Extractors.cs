using System;
using System.Collections.Generic;
using tps.ie;

namespace geometry.ieexport;

internal sealed unsafe class RoadExtractor(List<IExportItem> items, DexDataset* ds)
{
    internal void op_FunctionCall()
    {
        throw new NotImplementedException();
    }
}

internal sealed unsafe class SurfaceExtractor(List<IExportItem> items, DexDataset* ds)
{
    internal void op_FunctionCall()
    {
        throw new NotImplementedException();
    }
}

internal sealed unsafe class ItemExtractor(List<IExportItem> items, DexDataset* ds)
{
    internal void op_FunctionCall()
    {
        throw new NotImplementedException();
    }
}
