using System;

namespace handler;

/// <summary>
/// A command of the command line; it runs inside the session that Application.CreateSession made.
/// </summary>
internal abstract class Command
{
    protected readonly icm.Controller controller = icm.Application.Controller ?? throw new InvalidOperationException("No session: the command runs inside one.");

    internal abstract void op_FunctionCall();
}
