namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings
{
    /// <summary>
    /// Keeps settings of which elements we want to get their vertical axis
    /// </summary>
    public class FetchCustomElementsAxisSettings
    {
        /// <summary>
        /// When there is wall below a vertical nogging, and we need the nogging through it - block center axis is taken.
        /// This appears with vertical lock nogginings over a wall opening
        /// </summary>
        public bool VerticalNoggingGetBlockCenterAxis { get; set; } = false;
    }
}
