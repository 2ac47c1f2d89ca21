using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups
{
    /// <summary>
    /// Braces placed as a group between two members, with the settings they were made by.
    /// </summary>
    public class BraceGroup
    {
        public BraceGroupSettings Settings { get; set; }
        public BraceGroupBoundary Boundary { get; set; }
        public List<BraceGroupItem> Items { get; set; } = new List<BraceGroupItem>();

        public BraceGroup()
        {
        }

        public BraceGroup(BraceGroupSettings settings, BraceGroupBoundary boundary)
        {
            Settings = settings;
            Boundary = boundary;
        }

        /// <summary>
        /// A group is valid while both of its boundary members are still in the model.
        /// </summary>
        public bool IsValid(Document doc)
        {
            return Boundary?.Boundary1 != null && Boundary.Boundary2 != null
                && Boundary.Boundary1.GetSegmentBeamAndRefreshInfo(doc, (DataClasses.TotalFrame)null) != null
                && Boundary.Boundary2.GetSegmentBeamAndRefreshInfo(doc, (DataClasses.TotalFrame)null) != null;
        }

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            return Items.SelectMany(x => x.GetAllBeams(doc)).ToList();
        }

        public void RemoveAllBeams(Document doc)
        {
            Items.ForEach(x => x.RemoveAllBeams(doc));
        }
    }
}
