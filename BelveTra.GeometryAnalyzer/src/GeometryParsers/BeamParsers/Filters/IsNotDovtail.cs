/*
 * Accepts a Revit element only when, cast to a family instance, none of the cut parsers' static
 * checks classes it as a dovetail mortise, a dovetail tenon or a rounded tenon.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Filters
{
    public class IsNotDovtail : IFilter<Element>
    {
        public string Guid { get; set; }
        public string Name { get; set; }

        public bool Belongs(Element item)
        {
            try
            {
                return !DovtailMortiseByDetailCutParser.IsDovtailMortiseElement(item as FamilyInstance)
                    && !DovtailTenonByDovtailDetailCutParser.IsDovtailTenonsElement(item as FamilyInstance)
                    && !TenonByDetailCutParser.IsRoundedTenon(item as FamilyInstance);
            }
            catch
            { }

            // Reached only when a check throws, so an element that cannot be examined is rejected.
            return false;
        }
        public void Reset()
        {
        }
    }
}
