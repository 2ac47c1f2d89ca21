using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Helpers for placing details on element faces: the justification of a layout direction, the
    /// geometry options faces are read with and the top or bottom face of a set.
    /// </summary>
    public static class InsertElementByFace
    {
        public static Justification SetJustification(LayoutDirection layoutDirection)
        {
            switch (layoutDirection)
            {
                case LayoutDirection.End: return Justification.End;
                case LayoutDirection.StartEnd: return Justification.Start_End;
                case LayoutDirection.Center:
                case LayoutDirection.Middle: return Justification.Center;
                case LayoutDirection.FromGravityToBoth: return Justification.FromGravityToBoth;
            }
            return Justification.Start;
        }

        public static Options GetDetailLevelOptions(Element element)
        {
            return new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine };
        }

        /// <summary>
        /// The highest face for the top, else the lowest; null for none.
        /// </summary>
        public static PlanarFace GetLowerFace(List<PlanarFace> planarFaces, bool top)
        {
            return top ? planarFaces.OrderByDescending(f => f.Origin.Z).FirstOrDefault() : planarFaces.OrderBy(f => f.Origin.Z).FirstOrDefault();
        }
    }
}
