namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Settings of one framed opening that are not taken from its configuration.
    /// </summary>
    public class OpeningInstanceSettings
    {
        public OpeningFrameEndIntersectsResolveType FrameEndIntersectionResolveType { get; set; } = OpeningFrameEndIntersectsResolveType.None;
    }
}
