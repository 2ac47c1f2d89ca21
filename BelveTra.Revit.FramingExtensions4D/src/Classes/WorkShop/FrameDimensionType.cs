namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// The dimension rows of a framing workshop view: overall width (horizontal), heights
    /// (vertical), the studs along the frame and the additional studs.
    /// </summary>
    public enum FrameDimensionType
    {
        Horizontal,
        Vertical,
        Studs,
        AdditionalStuds
    }

    /// <summary>
    /// The side of the frame a dimension row is placed on.
    /// </summary>
    public enum FrameDimensionPositionType
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// Where the studs are measured: on their location line (centres) or on their facing side.
    /// </summary>
    public enum StudsDimensioningType
    {
        OnFacingSide,
        OnLocationLine
    }
}
