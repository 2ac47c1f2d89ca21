using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    /// <summary>
    /// Holds information about nailing info.
    /// What frame is closest to return, where to look for beams,
    /// what are the beams that are intersecting with the part, etc
    /// </summary>
    public class PartNailingInfo
    {
        /// <summary>
        /// Links a part to the beams it is nailed through. PartNailedToFrame is not set by this
        /// constructor.
        /// </summary>
        public PartAnalysisInfo PartInfo { get; set; }
        public List<PartNailingSource> PartNailingSources { get; set; }
        public TotalFrame PartNailedToFrame { get; set; }

        public PartNailingInfo(PartAnalysisInfo partInfo, List<PartNailingSource> partNailingSources)
        {
            this.PartInfo = partInfo;
            this.PartNailingSources = partNailingSources;
        }
    }
}
