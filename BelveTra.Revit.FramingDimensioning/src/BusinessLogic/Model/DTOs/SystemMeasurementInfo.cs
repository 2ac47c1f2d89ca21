/*
 * Groups the per-rule MeasurementInfo items of one system with the settings for its total
 * dimensions. These cover which totals to add (horizontal, vertical, diagonal), the dimension and
 * text note types and texts for them, and the side each total goes on. They also cover whether
 * same-direction dimensions are joined across categories. The constructor copies the measure infos
 * into a list but keeps TotalMeasurables as the sequence it was given.
 */
using System.Linq;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class SystemMeasurementInfo
    {
        public SystemMeasurementInfo(
            IEnumerable<ElementMeasureBase> totalMeasurables,
            IEnumerable<MeasurementInfo> measureInfos,
            bool addHorizontalTotal,
            bool addVerticalTotal,
            bool addDiagonalTotal,
            DimensionType verticalDimensionType,
            DimensionType horizontalDimensionType,
            DimensionType diagonalDimensionType,
            TextNoteType verticalTextNoteType,
            TextNoteType horizontalTextNoteType,
            TextNoteText verticalTextNoteText,
            TextNoteText horizontalTextNoteText,
            MainTextNoteSettings mainTextNoteSettings,
            HorizontalDirection verticalTotalDirection,
            VerticalDirection horizontalTotalDirection,
            bool joinSameDirectionDimensionsAcrossCategories
        )
        {
            // Stored without copying: if the argument is a deferred query, every read of
            // TotalMeasurables enumerates it again against current source data.
            TotalMeasurables = totalMeasurables;
            // ToList takes a snapshot, so later additions to the caller's collection do not change
            // MeasureInfos.
            MeasureInfos = measureInfos.ToList();
            AddHorizontalTotal = addHorizontalTotal;
            AddVerticalTotal = addVerticalTotal;
            AddDiagonalTotal = addDiagonalTotal;
            VerticalDimensionType = verticalDimensionType;
            HorizontalDimensionType = horizontalDimensionType;
            DiagonalDimensionType = diagonalDimensionType;
            VerticalTextNoteType = verticalTextNoteType;
            HorizontalTextNoteType = horizontalTextNoteType;
            // The direction types are crossed. The vertical total takes a HorizontalDirection,
            // with left and right members, and the horizontal total takes a VerticalDirection,
            // with top and bottom members.
            VerticalTotalDirection = verticalTotalDirection;
            HorizontalTotalDirection = horizontalTotalDirection;
            VerticalTextNoteText = verticalTextNoteText;
            HorizontalTextNoteText = horizontalTextNoteText;
            MainTextNoteSettings = mainTextNoteSettings;
            JoinSameDirectionDimensionsAcrossCategories = joinSameDirectionDimensionsAcrossCategories;
        }

        public IEnumerable<ElementMeasureBase> TotalMeasurables { get; private set; }
        public List<MeasurementInfo> MeasureInfos { get; private set; }
        public bool AddHorizontalTotal { get; private set; }
        public bool AddVerticalTotal { get; private set; }
        public bool AddDiagonalTotal { get; private set; }
        public DimensionType VerticalDimensionType { get; private set; }
        public DimensionType HorizontalDimensionType { get; private set; }
        /// <summary>
        /// Diagonal totals get a dimension type but no text note type or text of their own.
        /// </summary>
        public DimensionType DiagonalDimensionType { get; private set; }
        public TextNoteType VerticalTextNoteType { get; private set; }
        public TextNoteType HorizontalTextNoteType { get; private set; }
        public TextNoteText VerticalTextNoteText { get; private set; }
        public TextNoteText HorizontalTextNoteText { get; private set; }
        public MainTextNoteSettings MainTextNoteSettings { get; set; }
        public HorizontalDirection VerticalTotalDirection { get; private set; }
        public VerticalDirection HorizontalTotalDirection { get; private set; }
        public bool JoinSameDirectionDimensionsAcrossCategories { get; set; }
    }
}
