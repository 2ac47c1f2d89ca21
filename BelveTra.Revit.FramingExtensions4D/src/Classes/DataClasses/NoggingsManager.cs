using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// One blocking row of a frame: its settings and the nogging segments of its two arrays.
    /// </summary>
    public class NoggingsManager
    {
        public NoggingSettings Settings { get; set; }

        /// <summary>
        /// Settings of frames stored before the join blocks; migrated into Settings on load.
        /// </summary>
        public NoggingInfo NoggingSettings { get; set; }

        /// <summary>
        /// Noggings of the first array.
        /// </summary>
        public List<HorizontalFrameSegment> Noggings { get; set; } = new List<HorizontalFrameSegment>();

        /// <summary>
        /// Noggings of the second array.
        /// </summary>
        public List<HorizontalFrameSegment> Noggings2 { get; set; } = new List<HorizontalFrameSegment>();

        public SegmentSplits Splits { get; set; } = new SegmentSplits();

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public NoggingsManager() { }

        public NoggingsManager(NoggingSettings settings)
        {
            Settings = settings;
        }

        public List<HorizontalFrameSegment> GetAllSegments()
        {
            var all = new List<HorizontalFrameSegment>();
            if (Noggings != null) all.AddRange(Noggings.Where(x => x != null));
            if (Noggings2 != null) all.AddRange(Noggings2.Where(x => x != null));
            return all;
        }

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            return GetAllSegments().SelectMany(x => x.GetAllBeams(doc)).ToList();
        }
    }
}
