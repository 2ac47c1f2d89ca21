using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    /// <summary>
    /// Tells whether the location line of another element connects to the host's line.
    /// </summary>
    public interface IConnectionChecker
    {
        bool HasConnection(Line mainLine, Line otherLine);

        bool HasConnection(Line mainLine, XYZ point);

        bool HasConnectionUnjoined(Line mainLine, Line otherLine, Element otherElement);

        bool HasConnectionUnjoined(Line mainLine, Line otherLine, ElementHost otherElementHost);
    }
}
