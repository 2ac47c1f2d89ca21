using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    // Piece of TotalFrame split off (unchanged): the beam creation settings nested type, which the
    // type infos and BeamCreator use without the rest of the frame.
    public partial class TotalFrame
    {
        public class CreateBeamSettings
        {
            /// <summary>
            /// Settings bundle used when creating a beam.
            /// </summary>
            public bool RotateFacingLeftToRight;
            /// <summary>
            /// what possition of the beam is to this line
            /// </summary>
            public ZJustification ZJusztification;

            public ConfigurationType FrameType;
        }
    }
}
