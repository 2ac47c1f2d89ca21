using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Rebuilds the framing of a frame; returns true when the user cancelled.
    /// </summary>
    public interface IFrameUpdate
    {
        bool Update(TotalFrame frame);
    }
}
