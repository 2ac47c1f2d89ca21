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
        /// <summary>
        /// Worked out from the host when splitting; not stored (a datum plane has no XML form).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public FrameDatumPlane SplitPlane { get; set; }

        public double SplitOffset { get; set; }

        public SplitReasons SplitReason { get; set; }

        public SplitPlateTypes SplitPlateType { get; set; }

        public SegmentSplitInfo()
        {
            Settings = new SerializableDictionary<string, object>();
        }

        /// <summary>
        /// The setting under the key as text (a wall UID, for example); null when it is not set.
        /// </summary>
        public string GetSetting(string key)
        {
            return Settings != null && Settings.TryGetValue(key, out object value) ? value?.ToString() : null;
        }

        /// <summary>
        /// A number set under the key; -1 when it is not set.
        /// </summary>
        public int GetSettingInt(string key)
        {
            return int.TryParse(GetSetting(key), out int value) ? value : -1;
        }

        public bool HasSetting(string key)
        {
            return Settings != null && Settings.ContainsKey(key);
        }

        /// <summary>
        /// A flag set under the key; false when it is not set (a flag read back from XML is text).
        /// </summary>
        public bool GetSettingBool(string key)
        {
            return bool.TryParse(GetSetting(key), out bool value) && value;
        }

        /// <summary>
        /// How the plate is lengthened at this split (kept with splits at frame ends); null when
        /// none is kept.
        /// </summary>
        public PlateSplitFromFrameEnds.FrameJoinSplitData GetSplitLengtheningData()
        {
            return GetSerializedSetting<PlateSplitFromFrameEnds.FrameJoinSplitData>(SettingsConstants.SplitFromFrameEndSettings);
        }
    }
}
