/*
 * Grid axes given as separate bits, with each negative direction apart from its positive one, plus
 * the units that snapping can use.
 */
namespace ProGrids
{
    public enum Axis
    {
        None = 0,
        /// <summary>
        /// Each axis value is its own bit, so values can be combined with bitwise OR; None is zero.
        /// </summary>
        X = 1 << 0,
        Y = 1 << 1,
        Z = 1 << 2,
        NegX = 1 << 3,
        NegY = 1 << 4,
        NegZ = 1 << 5
    }

    public enum SnapUnit
    {
        Meter = 0,
        Centimeter = 1,
        Millimeter = 2,
        Inch = 3,
        Foot = 4,
        Yard = 5,
        Parsec = 6
    }
}
