namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    /// <summary>
    /// A placed additional vertical block: its settings and the segment its members were made on.
    /// </summary>
    public class AdditionalVerticalBlock
    {
        public AdditionalVerticalBlockSettings Settings { get; set; } = new AdditionalVerticalBlockSettings();
        public FrameSegment CreatedSegment { get; set; }

        public AdditionalVerticalBlock()
        {
        }
    }
}
