/*
 * Holds dimension settings taken from a configuration (directions, total and join flags, text note
 * data and split settings) and decides whether a given dimension is placed by measure in a view.
 */
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using Autodesk.Revit.DB;
using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;

public class MeasurementSettingsFromDimensionConfig
{

    public string Tag;
    public VerticalDirection VerticalDirection { get; set; }
    public HorizontalDirection HorizontalDirection { get; set; }

    public bool IsTotalDimension { get; set; }
    public bool IsDiagonalTotalDimension { get; set; }
    public bool JoinMeasures { get; set; }

    public int TotalMeasuredElementWithoutTotal { get; set; } = 1;
    public TextNoteData TextNoteData { get; set; }
    public SplitDimensionOnEqualitySettings SplitSettings { get; set; }
    /// <summary>
    /// Leaves Tag, TextNoteData and SplitSettings null, whereas the other constructor sets Tag to
    /// an empty string when none is passed.
    /// </summary>
    public MeasurementSettingsFromDimensionConfig()
    {

    }
    public MeasurementSettingsFromDimensionConfig(VerticalDirection verticalDirection, HorizontalDirection horizontalDirection,
        TextNoteText textNoteText, MainTextNoteSettings mainTextNoteSettings, bool isTotalDimension, bool joinMeasures = false, bool isDiagonalTotal = false, SplitDimensionOnEqualitySettings splitSettings = null, string tag = "")
    {
        this.Tag = tag;
        IsDiagonalTotalDimension = isDiagonalTotal;
        VerticalDirection = verticalDirection;
        HorizontalDirection = horizontalDirection;
        TextNoteData = new(textNoteText, mainTextNoteSettings);
        IsTotalDimension = isTotalDimension;
        JoinMeasures = joinMeasures;
        SplitSettings = splitSettings;
    }


    public bool IsDimensionByMeasure(Dimension dim, View view)
    {
        if (dim != null && view != null)
        {
            XYZ dimDir = dim.Curve.GetVectorOfCurve(); bool isVertical = dimDir.IsVectorsEqualAnySide(view.UpDirection);
            bool isHorizontal = dimDir.IsVectorsEqualAnySide(view.RightDirection);

            // Directions are crossed: a dimension along the view's up direction is checked against
            // HorizontalDirection, and one along the right direction against VerticalDirection.
            // For example, a dimension parallel to RightDirection with VerticalDirection by
            // measure returns true. The diagonal-total flag, or the tag DiagonalTotalInTab, gives
            // true whatever the direction.
            return
                (isVertical && this.HorizontalDirection.IsByMeasure()) ||
                (isHorizontal && VerticalDirection.IsByMeasure()) ||
                IsDiagonalTotalDimension || (this.Tag != default && this.Tag == "DiagonalTotalInTab");
        }
        return false;
    }

    /// <summary>
    /// Returns a fixed 2 regardless of any setting on the instance.
    /// </summary>
    public double GetOffsetForByMeasureSameNearest()
    {
        return 2;
    }
}
