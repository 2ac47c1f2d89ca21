using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.MEP.Connections
{
    /// <summary>Where a balancing section ends and the pressure drop summed along it.</summary>
    public class GetSectionResult
    {
        public ElementId lastId;
        public double sectionDrop;

        public GetSectionResult(ElementId lastId, double sectionDrop)
        {
            this.lastId = lastId;
            this.sectionDrop = sectionDrop;
        }
    }
}
