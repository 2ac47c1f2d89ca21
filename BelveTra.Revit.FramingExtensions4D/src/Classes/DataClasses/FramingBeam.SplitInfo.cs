using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Why a split piece starts or ends where it does, kept in the member's settings so the plate
    /// updaters and BeamCreator can tell split ends from ordinary ones.
    /// </summary>
    public partial class FramingBeam
    {
        private const string StartSplitInfoKey = "StartSplitInfo";
        private const string EndSplitInfoKey = "EndSplitInfo";
        private const string StartGapInLayerSplitInfoKey = "StartGapInLayerSplitInfo";
        private const string EndGapInLayerSplitInfoKey = "EndGapInLayerSplitInfo";
        private const string TJoinSimpleStartSplitInfoKey = "TJoinSimpleStartSplitInfo";
        private const string TJoinSimpleEndSplitInfoKey = "TJoinSimpleEndSplitInfo";

        public void SetStartSplitInfo(StudsSplitsPlateInfo info) => SetSetting(StartSplitInfoKey, info);

        public void SetEndSplitInfo(StudsSplitsPlateInfo info) => SetSetting(EndSplitInfoKey, info);

        public bool HasStartSplitInfo() => HasSetting(StartSplitInfoKey);

        public bool HasEndSplitInfo() => HasSetting(EndSplitInfoKey);

        public void SetStarGapInLayertSplitInfo(StudsSplitsPlateInfo info) => SetSetting(StartGapInLayerSplitInfoKey, info);

        public void SetEndGapInLayerSplitInfo(StudsSplitsPlateInfo info) => SetSetting(EndGapInLayerSplitInfoKey, info);

        public void SetTJoinSimpleStartSplitInfo() => SetSetting(TJoinSimpleStartSplitInfoKey, true);

        public void SetTJoinSimpleEndSplitInfo() => SetSetting(TJoinSimpleEndSplitInfoKey, true);

        public bool HasTJoinSimpleStartSplitInfo() => HasSetting(TJoinSimpleStartSplitInfoKey);

        public bool HasTJoinSimpleEndSplitInfo() => HasSetting(TJoinSimpleEndSplitInfoKey);

        /// <summary>
        /// The split info stored for one end: the plate split info, or with gapInLayer the info of
        /// a gap in the layer at a T join; null when that end has none.
        /// </summary>
        public StudsSplitsPlateInfo GetSplitInfo(bool atStart, bool gapInLayer)
        {
            var key = gapInLayer ? (atStart ? StartGapInLayerSplitInfoKey : EndGapInLayerSplitInfoKey) : (atStart ? StartSplitInfoKey : EndSplitInfoKey);
            GetSetting(key, out StudsSplitsPlateInfo info);
            return info;
        }

        /// <summary>
        /// A split piece worked out again in place: it keeps its instance, tag and saved settings,
        /// and takes the new piece's curve, end joins and split info.
        /// </summary>
        public void UpdateFrom(FramingBeam other)
        {
            if (other == null) return;

            LocationCurve = other.LocationCurve;
            JoinstoOnStart = other.JoinstoOnStart;
            JoinstoOnEnd = other.JoinstoOnEnd;
            AdditionalSettings = other.AdditionalSettings;
        }

        /// <summary>
        /// True when uid is this member's instance or one of its split pieces'.
        /// </summary>
        public bool IsBeamPresent(string uid)
        {
            return !string.IsNullOrEmpty(uid) && (UID == uid || SplittedBeams?.Any(x => x?.UID == uid) == true);
        }

        /// <summary>
        /// Attaches the placed instance to this member.
        /// </summary>
        public void Initalize(Element beam, string tag)
        {
            UID = beam?.UniqueId ?? "";
            Tag = tag;
        }
    }
}
