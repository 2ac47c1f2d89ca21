/*
 * Holds a frame's brace groups with the settings new groups are given, and collects the beams of
 * all its groups into one list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups
{
    /// <summary>
    /// The brace groups of a frame and the settings new groups get.
    /// </summary>
    public class BraceGroupManager
    {
        public BraceGroupSettings Settings { get; set; }
        public List<BraceGroup> Groups { get; set; } = new List<BraceGroup>();

        public BraceGroupManager()
        {
        }

        public BraceGroupManager(BraceGroupSettings settings)
        {
            Settings = settings;
        }

        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            // Each group flattens its own items' beams, so the result lists beams group by group
            // in list order; with no groups it is empty.
            return Groups.SelectMany(x => x.GetAllBeams(doc)).ToList();
        }
    }
}
