using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    /// Gives the insert line of a bottom cripple that starts at a point on the opening profile; the point may be moved.
    /// </summary>
    public interface IBottomCrippleInsertLineProvider
    {
        CrippleInsertLineData GetBottomCrippleInsertLine(ref XYZ startPointOnOpeningProfile);
    }
}
