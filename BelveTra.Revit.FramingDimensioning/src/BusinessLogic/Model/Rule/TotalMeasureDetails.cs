/*
 * Options for the total dimensions: which totals to draw, on which side, with which dimension
 * types and text notes, and whether linked models are included. The constructor enables horizontal
 * and vertical totals but not diagonal ones. It puts horizontal totals on top and vertical ones on
 * the right, and fills every type and text-note slot with a new object.
 */
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class TotalMeasureDetails
    {
        public bool MeasureVerticalTotal { get; set; }
        public bool MeasureHorizontalTotal { get; set; }
        public bool MeasureDiagonalTotal { get; set; }
        public bool MeasureElementsFromLinkedModels { get; set; }
        public VerticalDirection HorizontalTotalDimensionSide { get; set; }
        public HorizontalDirection VerticalTotalDimensionSide { get; set; }
        public DisplayModel HorizontalDimensionType { get; set; }
        public DisplayModel VerticalDimensionType { get; set; }
        public DisplayModel DiagonalDimensionType { get; set; }

        public TextNoteText HorizontalTextNote { get; set; }
        public TextNoteText VerticalTextNote { get; set; }

        public bool MoveOutIntersectedDimensionText { get; set; } = false;
        public TotalMeasureDetails()
        {
            HorizontalTotalDimensionSide = VerticalDirection.Top;
            VerticalTotalDimensionSide = HorizontalDirection.Right;

            // These empty placeholders are later replaced by document types through the refresh
            // helper's Id, then name, then first-type lookup.
            HorizontalDimensionType = new DisplayModel();
            VerticalDimensionType = new DisplayModel();
            DiagonalDimensionType = new DisplayModel();

            MeasureVerticalTotal = true;
            MeasureHorizontalTotal = true;

            HorizontalTextNote = new TextNoteText();
            VerticalTextNote = new TextNoteText();

        }
    }
}
