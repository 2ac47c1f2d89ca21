/*
 * Point-based family instance host that only passes false to the FamilyInstanceHost constructor.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class PointBasedFamilyInstanceHeightBasisZ : FamilyInstanceHost
    {
        public PointBasedFamilyInstanceHeightBasisZ(FamilyInstance element) : base(element, false) { }
    }
}
