/*
 * Bundles a host object with a transform and a selected planar face as one record.
 */
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Models
{
    public class HostSplitMSelectionData
    {
        public HostObject Host { get; set; }

        public Autodesk.Revit.DB.Transform Transform { get; set; }

        public Autodesk.Revit.DB.PlanarFace SelectedFace { get; set; }
    }
}
