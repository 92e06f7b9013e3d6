using System;
using System.Collections.Generic;
using tps.ie;

namespace geometry.ieexport;

/// <summary>
/// Appends one item per long section, with its name and type value.
/// </summary>
internal sealed unsafe class RoadExtractor(List<IExportItem> items, DexDataset* ds)
{
    internal void op_FunctionCall()
    {
        for (ulong i = 0; i < (ulong)(ds->longSections._Mylast - ds->longSections._Myfirst); i++)
        {
            DexLongSection* section = *Module1.LongSectionAt(&ds->longSections, i);
            items.Add(new LongSectionItem(Module1.toGCString(&section->name), Module1.LongSectionTypeValue(section->type)));
        }
    }
}

/// <summary>
/// Appends one item per breakline, with its type and points.
/// </summary>
internal sealed unsafe class SurfaceExtractor(List<IExportItem> items, DexDataset* ds)
{
    internal void op_FunctionCall()
    {
        for (long i = 0; i < ds->breaklineCount; i++)
        {
            DexBreakline* breakline = Module1.BreaklinePtr(&ds->breaklines[i]);
            items.Add(new BreaklineItem(breakline->type.ToString(), new ReadOnlySpan<tps.C2dPos>(breakline->points, (int)breakline->count).ToArray()));
        }
    }
}

/// <summary>
/// Appends one item per point.
/// </summary>
internal sealed unsafe class ItemExtractor(List<IExportItem> items, DexDataset* ds)
{
    internal void op_FunctionCall()
    {
        for (long i = 0; i < ds->pointCount; i++)
        {
            items.Add(new PointItem(Module1.GetX(&ds->points[i]), ds->points[i].y));
        }
    }
}
