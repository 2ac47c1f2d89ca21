namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums
{
    /// <summary>
    /// Where a tag goes across the tagged element in the view. PositionByHost is offered only to
    /// point-based rules (TaggingRule).
    /// </summary>
    public enum TagginRulePositionHorizontal
    {
        Center,
        Centered,
        Left,
        Right,
        PositionByHost,
        BeginningOfFaceAsLeftOfFace,
        BeginningOfFaceAtRightOfFace,
        ToTheRightPartOfTheFace
    }

    /// <summary>Where a tag goes up or down the tagged element in the view.</summary>
    public enum TagginRulePositionVertical
    {
        Center,
        Top,
        Bottom,
        PositionByHost,
        BeginningOfFaceAsTopOfFace,
        BeginningOfFaceAsBottomOfFace,
        ToTheRightPartOfTheFace
    }

    /// <summary>The view direction along which a tag is moved off other tags.</summary>
    public enum TagginRulePositionCorrection
    {
        Horizontal,
        Vertical
    }
}
