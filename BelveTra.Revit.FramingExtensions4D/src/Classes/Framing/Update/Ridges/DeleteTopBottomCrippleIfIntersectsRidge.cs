using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    /// <summary>
    /// Deletes the top and bottom cripples of the openings being framed that run into a ridge stud.
    /// </summary>
    public class DeleteTopBottomCrippleIfIntersectsRidge
    {
        public void Delete(FamilyInstance ridgeStud)
        {
            if (ridgeStud != null)
            {
                OpeningUpdater.OverlayManagerSingelton?.DeleteIntersectingTopBottomCripples(ridgeStud);
            }
        }
    }
}
