/*
 * Dimensions the rebars shown in a section view and merges the results into the caller's lists.
 * Rows go to top and bottom. Height columns go only to left's first list and right's second list.
 * Every created dimension, including the pair's Others, goes to created.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.HostedElements.Rebars;

namespace BelveTra.Revit.SmartAssemblies.TMP
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// The rebar stage: the bars shown in the view are dimensioned by RebarDimensionManager on
        /// the rebar placeholder lines; its rows join the top and bottom rows, its columns the left
        /// and right ones.
        /// </summary>
        partial void PlaceRebarDimensionsInPlaceholders(ViewSection view, List<DimensionInfo> top, List<DimensionInfo> bottom, DimensionsPair left, DimensionsPair right, Line topLine, Line bottomLine,
            Line leftLine, Line rightLine, List<FaceAndReference> priorityLeftRight, List<FaceAndReference> priorityTopBottom, DimensionType dimensionType, List<Element> createdTags, List<Dimension> created)
        {
            // A collector given the view's id returns only the elements visible in that view.
            var inView = new FilteredElementCollector(view.Document, view.Id).ToElements();
            // _ec is set when the width stage parses the main element. The width stage must
            // therefore run on this view before this one.
            var manager = new RebarDimensionManager(topLine, bottomLine, leftLine, rightLine, _ec.planes, _settings.RebarSettings, priorityLeftRight, priorityTopBottom, dimensionType, _settings);
            manager.DimensionRebars(inView.OfType<RebarContainer>().ToList(), inView.OfType<Rebar>().ToList(), inView.OfType<RebarInSystem>().ToList(), view, out DimensionsPair width, out DimensionsPair height);

            top.AddRange(width.TopOrLeftDimensions);
            bottom.AddRange(width.BottomOrRightDimensions);
            // Here left and right must be non-null, unlike in the total replacement step.
            left.TopOrLeftDimensions.AddRange(height.TopOrLeftDimensions);
            right.BottomOrRightDimensions.AddRange(height.BottomOrRightDimensions);
            // Entries without a dimension, such as placeholders, are left out.
            created.AddRange(new[] { width, height }.SelectMany(x => x.TopOrLeftDimensions.Concat(x.BottomOrRightDimensions).Concat(x.Others)).Select(x => x.Dimension).Where(x => x != null));
            // The text notes are added so they are stored along with the view's dimensions.
            createdTags.AddRange(manager.CreatedTextNotes);
        }
    }
}
