namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Enums
{
    /// <summary>What a girder's insertion line is measured from: a distance down from the top of the ridge,
    /// across from the ridge's end, up from the reference level, or across from a chosen wall or beam.</summary>
    public enum PositionBy
    {
        VerticalDistanceFromTopRidge,
        HorizontalDistanceFromTopRidge,
        VerticalDistanceFromLevel,
        HorizontalDistanceFromElement,
    }
}
