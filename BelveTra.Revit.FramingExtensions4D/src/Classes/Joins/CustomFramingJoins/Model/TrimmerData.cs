using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// Trimmer settings of one item of a trimmer block: from which member to which it spans.
    /// </summary>
    public class TrimmerData
    {
        public TrimmerType TrimmerType { get; set; } = TrimmerType.BottomFrameToHeader;
    }
}
