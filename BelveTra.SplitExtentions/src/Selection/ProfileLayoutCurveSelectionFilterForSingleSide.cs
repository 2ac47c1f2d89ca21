/*
 * Selection filter that lets the user pick only model curves or family instances that carry stored
 * host data and whose host side references all name one side. The schema passed in is used both to
 * test for host data and to read the layout curve info.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities;

namespace BelveTra.SplitExtentions.Selection
{
    public class ProfileLayoutCurveSelectionFilterForSingleSide : ISelectionFilter
    {
        public LayoutCurvePersistanceSchema DataSchema { get; set; }
        public ProfileLayoutCurveSelectionFilterForSingleSide(LayoutCurvePersistanceSchema dataSchema)
        {
            DataSchema = dataSchema;
        }
        public bool AllowElement(Element element)
        {
            if (element is ModelCurve || element is FamilyInstance)
            {
                // Any exception while reading the stored data makes the element fail the filter
                // instead of breaking the pick.
                try
                {
                    if (DataSchema.HasHostInfo(element))
                    {
                        var layoutCurveInfo = LayoutCurve.GetLayoutCurveInfoFromElement(element, DataSchema);
                        // The info must point to at least one host side, main panel or side panel.
                        // A curve tied to none of them is rejected.
                        if (layoutCurveInfo != null &&
                            (!(
                            CollectionUtils.IsNullOrEmptyIList(layoutCurveInfo.HostSideGuids) &&
                            CollectionUtils.IsNullOrEmptyIList(layoutCurveInfo.MainPanelGuids)) ||
                            !CollectionUtils.IsNullOrEmptyIList(layoutCurveInfo.SidePanelGuids)))
                        {
                            string hostSideGuid = layoutCurveInfo.HostSideGuids.FirstOrDefault();
                            // The first host side id must be non-blank and every other entry must
                            // equal it. A curve listing sides A and B is rejected, while one
                            // listing A, A is accepted.
                            if (!string.IsNullOrWhiteSpace(hostSideGuid) && layoutCurveInfo.HostSideGuids.All(x => x == hostSideGuid))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch
                { }
            }

            return false;
        }

        /// <summary>
        /// Returning false means only whole elements can be picked, not faces or edges.
        /// </summary>
        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
