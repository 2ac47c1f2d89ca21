/*
 * Two element filters decide membership by reading layout-curve data stored on an element through
 * a persistence schema. The first accepts any element that carries that data, and when given a
 * host id, only elements whose stored host guid equals it. The second accepts elements that have a
 * host guid and whose stored UID differs from the element's own unique id. Both treat any
 * exception as "does not belong" and keep no changing state, so Reset has nothing to clear.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Providers
{
    public class LayotCurveInfoFilter : IFilter<Element>
    {
        public string Name { get; set; }
        public string Guid { get; set; }

        private LayoutCurvePersistanceSchema _layoutCurveSchema;
        private string _hostId;

        public LayotCurveInfoFilter(LayoutCurvePersistanceSchema layoutCurveSchema)
        {
            _layoutCurveSchema = layoutCurveSchema;
        }

        public LayotCurveInfoFilter(LayoutCurvePersistanceSchema layoutCurveSchema, string hostId) : this(layoutCurveSchema)
        {
            _hostId = hostId;
        }

        public bool Belongs(Element element)
        {
            try
            {
                var lc = LayoutCurve.GetLayoutCurveInfoFromElement(element, _layoutCurveSchema);
                if (lc != null)
                {
                    // A null or whitespace host id turns the host check off, so the one-argument
                    // constructor matches on the presence of layout-curve data alone.
                    if (!string.IsNullOrWhiteSpace(_hostId) && lc.HostGuid != _hostId) return false;
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public void Reset()
        {
        }
    }

    public class LayotCurveInfoFilterUidNotEqual : IFilter<Element>
    {
        public string Name { get; set; }
        public string Guid { get; set; }

        private LayoutCurvePersistanceSchema _layoutCurveSchema;

        public LayotCurveInfoFilterUidNotEqual(LayoutCurvePersistanceSchema layoutCurveSchema)
        {
            _layoutCurveSchema = layoutCurveSchema;
        }

        public bool Belongs(Element element)
        {
            try
            {
                var lc = LayoutCurve.GetLayoutCurveInfoFromElement(element, _layoutCurveSchema);
                if (lc != null)
                {
                    // A stored curve without a host guid never passes.
                    if (string.IsNullOrWhiteSpace(lc.HostGuid)) return false;
                    // The comparison ignores case, so a UID that differs from the unique id only
                    // in letter case counts as equal and gives false.
                    if (lc.UID.ToLower() != element.UniqueId.ToLower()) return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public void Reset()
        {
        }
    }
}
