/*
 * Settable data for one side of a profile: whether to rotate by slope (true unless changed), an
 * offset, the host type and the host slope.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings {
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

    public class ProfileSideData {
        public bool RotateBySlope { get; set; } = true;

        public double Offset { get; set; }

        public FrameHostType FrameHostType { get; set; }

        public double FrameHostSlope { get; set; }

        public double SideWidth {
            get {
                return 0;
            }
        }

        internal double GetTotalHeight() {
            return 0;
        }
    }
}
