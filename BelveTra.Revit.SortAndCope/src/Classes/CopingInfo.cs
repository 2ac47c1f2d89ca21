using Autodesk.Revit.DB;

namespace BelveTra.Revit.SortAndCope.Classes
{
    /// <summary>
    /// A cope made on CutBeam against MainBeam, kept so that it can be removed again.
    /// </summary>
    public class CopingInfo
    {
        public FamilyInstance CutBeam;
        public FamilyInstance MainBeam;

        public CopingInfo(FamilyInstance cutBeam, FamilyInstance mainBeam)
        {
            CutBeam = cutBeam;
            MainBeam = mainBeam;
        }
    }
}
