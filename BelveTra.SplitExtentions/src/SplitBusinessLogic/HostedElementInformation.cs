/*
 * Extends the family-instance data with an axis-aligned Outline built from the instance's model
 * bounding box (get_BoundingBox with a null view). When Revit returns no box, ElementOutline stays
 * null until it is set.
 */
using BelveTra.Revit.Extentions.ExplodeWall;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
    public class HostedElementInformation : FamilyInstanceInformation
    {
        Outline _elementOutline;
        public Outline ElementOutline
        {
            get { return _elementOutline; }
            set { _elementOutline = value; }
        }

        public HostedElementInformation (FamilyInstance fi) : base (fi)
        {
            BoundingBoxXYZ bbox = fi.get_BoundingBox(null);
            if (bbox != null)
            {
                _elementOutline = new Outline(bbox.Min, bbox.Max);
            }
        }

    }
}
