using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom
{
    /// <summary>
    /// Creates or updates the bottom cripples of an opening, or of one side under a sill line.
    /// </summary>
    public interface IBottomCrippleUpdater
    {
        void CreateUpdateBottomCrippleStuds(bool headerFrameExists);

        void CreateUpdateBottomCrippleBySide(CripplePlacementData placementData, Line sillLine, bool updatingJoinedOpening = false);
    }
}
