/*
 * Top plate frame info that also holds a DefaultTopCover in PadInfo. PadInfo is marked XmlIgnore,
 * so it is not written or read with this object.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate
{
    public class TopPlateFrameInfo : TopPlateFrameInfoSingle
    {
        private DefaultTopCover _padInfo;

        public TopPlateFrameInfo()
        {

        }

        [System.Xml.Serialization.XmlIgnore]
        public DefaultTopCover PadInfo
        {
            get => _padInfo;
            set => _padInfo = value;
        }
    }
}
