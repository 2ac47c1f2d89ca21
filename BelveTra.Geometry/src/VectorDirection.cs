/*
 * Names directions and orientations a vector may take; Unknoun aliases Undefined (0), and every
 * other member carries a distinct value from 1 to 16.
 */
namespace BelveTra.Geometry
{
    public enum VectorDirection
    {
        Undefined = 0,
        Right = 1,
        Left = 2,
        Unknoun = Undefined,
        Positive = 3,
        Negative = 4,
        DirPositive = 5,
        DirNegative = 6,
        Width = 7,
        Depth = 8,
        YAxis = 9,
        ZAxis = 10,
        reverse = 11,
        Start = 12,
        End = 13,
        Backward = 14,
        FromLeftToRight = 15,
        FromRghtToLeft = 16,
    }
}
