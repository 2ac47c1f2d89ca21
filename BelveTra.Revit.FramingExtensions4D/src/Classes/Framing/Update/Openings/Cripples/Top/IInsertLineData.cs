using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    /// Insert line of a stud or cripple, with the flag that lets the element move when it meets another one.
    /// </summary>
    public interface IInsertLineData
    {
        Line InsertLine { get; set; }

        bool ElementIsMovedWhenIntersectsWithOtherElement { get; set; }

        IInsertLineData Transform(Transform t);
    }
}
