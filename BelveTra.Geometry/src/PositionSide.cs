/*
 * Flags for relative position; each member that is not an alias is a distinct power of two, so
 * members combine with OR.
 */
using System;



namespace BelveTra.Geometry
{
    [Flags]
    public enum PositionSide
    {
        Undefined = 0, // 0000
        Right = 1, // 0001
        Left = 2, // 0010
        Bottom = 4, // 0100
        Top = 8, // 1000
        Center = 16,
        None = Undefined,
        NoSide = Undefined,
        NotCalculated = 32,
        Start = 64,
        End = 128
    }
}
