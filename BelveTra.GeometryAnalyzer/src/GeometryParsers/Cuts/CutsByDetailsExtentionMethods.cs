/*
 * Exposes the detail readers of CutsByDetailsHelperUtils as extension methods on Element and
 * FamilyInstance. Every method forwards its arguments unchanged and returns that helper's result.
 */
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    /// <summary>
    /// Extension forms of the detail readers in CutsByDetailsHelperUtils, as the cut parsers call them.
    /// </summary>
    public static class CutsByDetailsExtentionMethods
    {
        /// <summary>
        /// checkForCncType defaults to false and cncType to a fixed name; both are passed straight
        /// to CutsByDetailsHelperUtils.GetDetailCommandName.
        /// </summary>
        public static string GetDetailCommandName(this Element detail, bool checkForCncType = false, string cncType = "bririnex")
            => CutsByDetailsHelperUtils.GetDetailCommandName(detail, checkForCncType, cncType);

        public static XYZ GetLocationPointByConnector(this FamilyInstance element)
            => CutsByDetailsHelperUtils.GetLocationPointByConnector(element);

        public static XYZ GetDetailLenghtDirection(this FamilyInstance detail)
            => CutsByDetailsHelperUtils.GetDetailLenghtDirection(detail);

        public static XYZ GetDetailWidthDirection(this FamilyInstance detail)
            => CutsByDetailsHelperUtils.GetDetailWidthDirection(detail);

        public static XYZ GetDetailNormal(this FamilyInstance detail)
            => CutsByDetailsHelperUtils.GetDetailNormal(detail);
    }
}
