using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// One split of a plate or nogging segment: the plane it is cut at, the gap left there, why,
    /// and which plates of the row it applies to; the rest is kept in Settings (SettingsConstants
    /// keys).
    /// </summary>
    public class SegmentSplitInfo : AdditionalSerializableSettingsBase
    {
        public FrameDatumPlane SplitPlane { get; set; }

        public double SplitOffset { get; set; }

        public SplitReasons SplitReason { get; set; }

        public SplitPlateTypes SplitPlateType { get; set; }

        public SegmentSplitInfo()
        {
            Settings = new SerializableDictionary<string, object>();
        }
    }
}
