using System;

namespace geometry.ieexport;

internal sealed class ExportCommand(string file) : handler.Command
{
    internal override void op_FunctionCall()
    {
        throw new NotImplementedException();
    }
}
