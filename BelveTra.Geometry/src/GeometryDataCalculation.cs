using System;

namespace BelveTra.Geometry
{
    /// <summary>Angle constants for geometry calculations, in radians.</summary>
    public static class GeometryDataCalculation
    {
        public const double HalfPi = Math.PI / 2;
    }
}
