using System;
using tps.ie;
using static icm.UtilityNative;

namespace geometry.ieimport;

/// <summary>
/// Builds the draw dictionary from the layer table and writes its entries and its count.
/// </summary>
internal sealed unsafe class ImportCommand(string file) : handler.Command
{
    internal override void op_FunctionCall()
    {
        controller.TableFile = file;
        DexDrawDictionary* dict = Module1.CreateDrawDictionary(controller, DexParsersLoader.Load(null));
        for (DexDraw* draw = dict->first; draw != null; draw = draw->next)
        {
            Console.WriteLine($"draw {Module1.toGCString(&draw->name)} {draw->level}{(draw == GetDefaultDraw(dict) ? " default" : "")}");
        }
        Console.WriteLine($"count {GetDrawCount(dict)}");
    }
}
