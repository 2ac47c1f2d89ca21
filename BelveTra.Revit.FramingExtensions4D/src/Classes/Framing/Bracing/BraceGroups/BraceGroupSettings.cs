using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups
{
    /// <summary>
    /// Settings of a group of braces between two studs: the diagonal type (this), the horizontal
    /// type, the spacings at the ends and what the braces cut.
    /// </summary>
    public class BraceGroupSettings : BracingInfo
    {
        public BracingInfo HorizontalType { get; set; } = new BracingInfo();
        public bool AddBridgingNogging { get; set; }
        public BridgingCutType CutStuds { get; set; }
        public BridgingCutType CutStudsHorizontal { get; set; }
        public bool DeleteGroup { get; set; }
        public bool AutomaticallyRotateStuds { get; set; }
        public bool MeasureFromBottomPlateAxis { get; set; }
        public double StartSpacing { get; set; }
        public double EndSpacing { get; set; }

        public BraceGroupSettings()
        {
        }

        /// <summary>
        /// The side of the first (1) or second (2) brace of a pair. Braces added to both sides of
        /// the center put the first to the external side and the second to the internal side.
        /// </summary>
        public BraceAddPossiton GetAddToSide(int index)
        {
            if (AddToSide == BraceAddPossiton.ToCenterSided)
            {
                return index == 1 ? BraceAddPossiton.ToExternalSide : BraceAddPossiton.ToInternalSide;
            }
            return AddToSide;
        }
    }
}
