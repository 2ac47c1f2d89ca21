/*
 * Removes duplicated totals from the dimension lists of an assembly section view. Each side list
 * is scanned for smart dimensions whose settings, resolved through the settings provider, mark
 * them as totals. Every one-value main element dimension in the same list that runs collinear with
 * such a total is deleted from the document and dropped from the list, so the lists still match
 * the document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem;

namespace BelveTra.Revit.SmartAssemblies.SmartDimensions
{
    /// <summary>
    /// Where a side of an assembly section view holds a smart dimension made as a total, the
    /// Smart Assemblies total of the main element on that side (a one-value main element
    /// dimension running the same way) is deleted, so the total is not shown twice.
    /// </summary>
    public class ReplaceSmartAssembliesTotalDimensionsWithSmartDimensions
    {
        private readonly IValueProvider<Element, MeasurementSettingsFromDimensionConfig> _smartDimensionsSettingProvider;
        private readonly XYZ _viewDirection;

        public ReplaceSmartAssembliesTotalDimensionsWithSmartDimensions(IValueProvider<Element, MeasurementSettingsFromDimensionConfig> smartDimensionsSettingProvider, XYZ viewDirection)
        {
            _smartDimensionsSettingProvider = smartDimensionsSettingProvider;
            _viewDirection = viewDirection;
        }

        public void ReplaceSmartAssembliesTotalDimensionsWithSmartDetailsTotalIfAvailble(View view, List<DimensionInfo> top, List<DimensionInfo> bottom, DimensionsPair left, DimensionsPair right,
            Line topLine, Line bottomLine, Line leftLine, Line rightLine)
        {
            // A missing left or right pair gives null entries here, and the next check skips them.
            foreach (var side in new[] { top, bottom, left?.TopOrLeftDimensions, left?.BottomOrRightDimensions, right?.TopOrLeftDimensions, right?.BottomOrRightDimensions })
            {
                if (side == null)
                {
                    continue;
                }

                // When the provider returns no settings, the == true test counts the dimension as
                // not a total.
                var smartTotals = side.Where(x => x.IsSmartDimensionsDimension && x.Dimension?.Curve is Line
                    && _smartDimensionsSettingProvider.Provide(x.Dimension)?.IsTotalDimension == true).ToList();
                foreach (var total in smartTotals)
                {
                    var direction = ((Line)total.Dimension.Curve).Direction;
                    // NumberOfSegments is 0 only for a single-value dimension, so chained main
                    // element dimensions are kept. ToList is needed because the loop below removes
                    // entries from side.
                    var replaced = side.Where(x => !x.IsSmartDimensionsDimension && x.DimensionType == DimensioningType.MainElement && x.Dimension?.Curve is Line line
                        && x.Dimension.NumberOfSegments == 0 && VectorUtils.IsCollinearVectors(line.Direction, direction)).ToList();
                    foreach (var own in replaced)
                    {
                        // Deleting the element needs an open transaction. Once an entry is removed
                        // from side, a second collinear total cannot match it again.
                        view.Document.Delete(own.Dimension.Id);
                        side.Remove(own);
                    }
                }
            }
        }
    }
}
