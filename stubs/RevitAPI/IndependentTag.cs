// Stand-in for the Revit host (RevitAPI): tags. IndependentTag.Create adds a tag of the referenced
// element to a view at the head position; subelements of elements (the stand-in's elements have none).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TagMode { TM_ADDBY_CATEGORY = 0, TM_ADDBY_MULTICATEGORY = 1, TM_ADDBY_MATERIAL = 2 }

    public enum TagOrientation { Horizontal = 0, Vertical = 1, AnyModelDirection = 2 }

    public class IndependentTag : Element
    {
        private IndependentTag(Document document) : base(document) { }

        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt) =>
            new IndependentTag(document) { OwnerViewId = ownerDBViewId, TaggedReference = referenceToTag, HasLeader = addLeader, TagMode = tagMode, TagOrientation = tagOrientation, TagHeadPosition = pnt };

        public Reference TaggedReference { get; private set; }
        public TagMode TagMode { get; private set; }
        public bool HasLeader { get; set; }
        public TagOrientation TagOrientation { get; set; }
        public XYZ TagHeadPosition { get; set; }

        /// <summary>The box of the tag's head in the view: one foot wide and half a foot high around the head.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            XYZ right = (view?.RightDirection ?? XYZ.BasisX) * 0.5, up = (view?.UpDirection ?? XYZ.BasisY) * 0.25;
            var corners = new[] { TagHeadPosition + right + up, TagHeadPosition + right - up, TagHeadPosition - right + up, TagHeadPosition - right - up };
            return new BoundingBoxXYZ
            {
                Min = new XYZ(corners.Min(c => c.X), corners.Min(c => c.Y), corners.Min(c => c.Z)),
                Max = new XYZ(corners.Max(c => c.X), corners.Max(c => c.Y), corners.Max(c => c.Z))
            };
        }
    }

    public class Subelement
    {
        internal Subelement(Element element) { Element = element; }
        public Element Element { get; }
        public Reference GetReference() => new Reference(Element);
    }

    public partial class Element
    {
        public IList<Subelement> GetSubelements() => new List<Subelement>();
    }
}
