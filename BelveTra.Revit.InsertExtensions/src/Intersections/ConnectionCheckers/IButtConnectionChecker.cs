using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    /// <summary>
    /// Tells whether another element's line butts against the host's line at one end point.
    /// </summary>
    public interface IButtConnectionChecker
    {
        bool HasConnection(Line mainLine, Line otherLine, XYZ endPoint);

        bool HasConnectionForUnjoined(Line mainLine, Line otherLine, XYZ endPoint, ElementHost elementHost);
    }
}
