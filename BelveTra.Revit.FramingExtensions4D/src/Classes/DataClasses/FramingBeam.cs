using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// One framing member of a profile curve as kept in the frame data: the UniqueId of its
    /// structural framing instance, the pieces it was split into, and its per-member settings
    /// (deleted, flipped, moved, ...) kept in its serialized settings.
    /// </summary>
    public partial class FramingBeam : AdditionalSettingsBase
    {
        /// <summary>
        /// UniqueId of the family instance; empty for a member not placed yet.
        /// </summary>
        public string UID { get; set; } = "";

        /// <summary>
        /// Members of one row share a tag.
        /// </summary>
        public string Tag { get; set; } = "";

        public List<FramingBeam> SplittedBeams { get; set; }

        public SerializableCurve LocationCurve { get; set; }

        [XmlIgnore]
        public PointAndElement JoinstoOnStart { get; set; }

        [XmlIgnore]
        public PointAndElement JoinstoOnEnd { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public FramingBeam() { }

        public FramingBeam(Element beam, string tag = "")
        {
            UID = beam?.UniqueId ?? "";
            Tag = tag;
        }

        /// <summary>
        /// A member that replaces an earlier one keeps its settings and split pieces.
        /// </summary>
        public FramingBeam(Element beam, FramingBeam previous, string tag = "") : this(beam, tag)
        {
            if (previous != null)
            {
                Settings = previous.Settings;
                AdditionalSettings = previous.AdditionalSettings;
                SplittedBeams = previous.SplittedBeams;
            }
        }

        public Element GetBeam(Document doc)
        {
            return string.IsNullOrEmpty(UID) || doc == null ? null : doc.GetElement(UID);
        }

        public bool IsRowBeam()
        {
            return !string.IsNullOrEmpty(Tag);
        }

        public bool HasSplits()
        {
            return SplittedBeams != null && SplittedBeams.Count > 0;
        }

        public List<FamilyInstance> GetBeamAndSplittedBeams(Document doc, bool includeFoamBeam = true)
        {
            var result = new List<FamilyInstance>();
            if (GetBeam(doc) is FamilyInstance fi)
            {
                result.Add(fi);
            }
            if (SplittedBeams != null)
            {
                result.AddRange(SplittedBeams.Where(x => x != null).Select(x => x.GetBeam(doc)).OfType<FamilyInstance>());
            }
            return result;
        }

        public List<FramingBeam> GetFramingBeamAndSplittedFramingBeams()
        {
            var result = new List<FramingBeam> { this };
            if (SplittedBeams != null)
            {
                result.AddRange(SplittedBeams.Where(x => x != null));
            }
            return result;
        }

        /// <summary>
        /// Deletes the instance; the UID stays, so the member is still found by it after its
        /// beams are removed (as deleting a brace looks its segment up).
        /// </summary>
        public void RemoveBeam(Document doc)
        {
            var beam = GetBeam(doc);
            if (beam != null)
            {
                doc.Delete(beam.Id);
            }
        }

        public void RemoveSplittedBeams(Document doc)
        {
            SplittedBeams?.ForEach(x => x?.RemoveBeam(doc));
            SplittedBeams = null;
        }

        /// <summary>
        /// No member holds header or brace pieces of its own (no caller adds any; they are members
        /// of their own rows), so there is nothing more to remove here.
        /// </summary>
        public void RemoveBraceHeaderBeams(Document doc)
        {
        }

        public void RemoveAll(Document doc)
        {
            RemoveBeam(doc);
            RemoveSplittedBeams(doc);
            RemoveBraceHeaderBeams(doc);
        }

        public bool GetBoolSetting(string key)
        {
            return GetSetting(key, out bool value) && value;
        }

        // The member's marks (deleted, flipped, moved, ...) are kept with the frame data it is
        // stored in, as the frame update and the restore tools read them from the stored frame.
        public new bool GetSetting<T>(string key, out T value) => GetSerializedSetting(key, out value);
        public new void SetSetting<T>(string key, T value) => SetSerializedSetting(key, value);
        public new bool HasSetting(string key) => HasSerializedSetting(key);
        public new void RemoveSetting(string key) => RemoveSerializedSetting(key);
    }
}
