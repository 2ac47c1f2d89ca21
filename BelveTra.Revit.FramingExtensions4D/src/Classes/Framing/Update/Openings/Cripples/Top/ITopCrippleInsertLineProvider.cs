using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    /// Gives the insert line of a top cripple that starts at a point on the opening profile; the point may be moved.
    /// </summary>
    public interface ITopCrippleInsertLineProvider
    {
        CrippleInsertLineData GetTopCrippleInsertLineData(ref XYZ startPointOnOpeningProfile);
    }
}
