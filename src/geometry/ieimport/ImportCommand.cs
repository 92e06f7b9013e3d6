using System;

namespace geometry.ieimport;

internal sealed class ImportCommand(string file) : handler.Command
{
    internal override void op_FunctionCall()
    {
        throw new NotImplementedException();
    }
}
