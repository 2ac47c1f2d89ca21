namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    /// <summary>
    /// Smaller framing services for selected hosts.
    /// </summary>
    public static class MultiHostMiscServices
    {
        /// <summary>
        /// Window titles of the modify-additional-element dialog, one for each kind of element.
        /// </summary>
        public class ModifyAdditionalCaptions
        {
            public string ModifyAdditionalHorizontal { get; set; }

            public string ModifyAdditionalStud { get; set; }

            public string ModifyAdditionalSupportStud { get; set; }
        }
    }
}
