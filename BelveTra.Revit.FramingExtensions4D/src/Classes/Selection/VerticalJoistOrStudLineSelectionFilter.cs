/*
 * Selection filter that accepts a family instance only when its location line runs along its
 * framing host's bottom-to-top direction, in either sense. This picks vertical members relative to
 * the wall's own orientation rather than the global Z axis.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class VerticalJoistOrStudLineSelectionFilter : ISelectionFilter
    {
        private readonly Document _doc;

        public VerticalJoistOrStudLineSelectionFilter(Document doc)
        {
            _doc = doc;
        }

        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                    return false;
                if (element is FamilyInstance)
                {
                    var fam = element as FamilyInstance;
                    if (fam != null)
                    {
                        if (fam != null && _doc != null)
                        {
                            // Instances without a location line vector are rejected. Nothing in
                            // this method catches exceptions, so a failing lookup reaches the
                            // caller.
                            var vec = fam.GetVectorOfElementLocationLine();
                            if (vec != null)
                            {
                                var studInfo = StudInfo.GetStudInfoFromElement(fam);
                                if (studInfo != null)
                                {
                                    // The host is resolved from the stored document, not from the
                                    // element's own. `Fv.BottomToTop` gives the host's vertical
                                    // direction, so in a sloped host a member along that slope
                                    // still passes.
                                    var framingHost = studInfo.GetFrameHost(_doc);
                                    if (framingHost != null)
                                        if (framingHost.Fv.BottomToTop.IsVectorsEqualAnySide(vec))
                                            return true;
                                }
                            }
                        }

                        return false;
                    }
                }

                return false;
            }

            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
