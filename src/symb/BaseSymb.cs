/*
 * A symbology may carry a level whose id is unsigned; Level stays null when unset.
 */
namespace symb;

internal class BaseSymb
{
    internal Level Level { get; init; }
}

internal sealed class Level
{
    internal uint Id { get; init; }
}
