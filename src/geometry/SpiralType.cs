/*
 * Spiral kinds stored as a signed byte: Clothoid 0, Invalid 1.
 */
namespace geometry;

internal enum SpiralType : sbyte
{
    Clothoid,
    Invalid,
}
