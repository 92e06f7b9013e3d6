using System;
using System.Collections.Generic;
using System.IO;
using layer;
using symb;

namespace icm;

internal sealed class Controller
{
    /// <summary>
    /// The layer table that importTable reads.
    /// </summary>
    internal string TableFile { get; set; }

    /// <summary>
    /// Reads the layer table, one layer a line: its name and the levels of its point, polyline and
    /// area symbology, "-" for one it lacks. A name alone is mapped to no layer; "#" starts a comment.
    /// </summary>
    internal Dictionary<string, Layer> importTable()
    {
        var table = new Dictionary<string, Layer>();
        foreach (string line in File.ReadLines(TableFile))
        {
            switch (line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                case [] or [['#', ..], ..]:
                    break;
                case [var name]:
                    table.Add(name, null);
                    break;
                case [var name, var point, var polyLine, var area]:
                    table.Add(name, new Layer { Name = name, PointSymb = Symb(point), PolyLineSymb = Symb(polyLine), AreaSymb = Symb(area) });
                    break;
                default:
                    throw new FormatException($"Bad line in {TableFile}: {line}");
            }
        }
        return table;
    }

    static BaseSymb Symb(string level)
    {
        return level == "-" ? null : new BaseSymb { Level = new Level { Id = uint.Parse(level) } };
    }
}
