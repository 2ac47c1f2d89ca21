// Stand-in for the Revit host (RevitAPI): detail section views and their viewers. A section view's viewer
// (category Viewers) stands for its crop region: it is drawn in the view while the crop box is shown, and
// moving or rotating it moves or turns the view (crop box transform, origin and directions). The crop box
// transform's axes are the view's right, up and view directions.
namespace Autodesk.Revit.DB
{
    public class Viewer : Element
    {
        internal Viewer(View view) : base(view.Document)
        {
            View = view;
            OwnerViewId = view.Id;
            Category = Category.GetCategory(view.Document, BuiltInCategory.OST_Viewers);
            Name = view.Name;
        }

        internal View View { get; }
    }

    public partial class View
    {
        internal Transform ViewTransform()
        {
            var t = Transform.Identity;
            t.BasisX = RightDirection; t.BasisY = UpDirection; t.BasisZ = ViewDirection; t.Origin = Origin;
            return t;
        }

        /// <summary>Moves or turns the view by the transform (what moving or rotating its viewer does).</summary>
        internal void Turn(Transform transform)
        {
            RightDirection = transform.OfVector(RightDirection);
            UpDirection = transform.OfVector(UpDirection);
            ViewDirection = transform.OfVector(ViewDirection);
            Origin = transform.OfPoint(Origin);
            CropBox = new BoundingBoxXYZ { Min = CropBox.Min, Max = CropBox.Max, Transform = transform.Multiply(CropBox.Transform) };
        }
    }

    public partial class ViewSection
    {
        private ViewSection(Document document, ElementId typeId, BoundingBoxXYZ box) : base(document, ViewType.Detail, typeId)
        {
            Name = "Detail " + Id.IntegerValue;
            RightDirection = box.Transform.BasisX; UpDirection = box.Transform.BasisY; ViewDirection = box.Transform.BasisZ; Origin = box.Transform.Origin;
            CropBox = new BoundingBoxXYZ { Min = box.Min, Max = box.Max, Transform = new Transform(box.Transform) };
            CropBoxActive = true;
            new Viewer(this);
        }

        /// <summary>A detail view of the box: it looks against the box's Z axis, its crop box is the box.</summary>
        public static ViewSection CreateDetail(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox) =>
            new ViewSection(document, viewFamilyTypeId, sectionBox);

        /// <summary>A callout of the parent view: the rectangle of the two points in the parent's plane, as deep as the parent.</summary>
        public static View CreateCallout(Document document, ElementId parentViewId, ElementId viewFamilyTypeId, XYZ point1, XYZ point2)
        {
            var parent = (View)document.GetElement(parentViewId);
            var inverse = parent.CropBox.Transform.Inverse;
            XYZ a = inverse.OfPoint(point1), b = inverse.OfPoint(point2);
            var box = new BoundingBoxXYZ
            {
                Transform = new Transform(parent.CropBox.Transform),
                Min = new XYZ(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), parent.CropBox.Min.Z),
                Max = new XYZ(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), parent.CropBox.Max.Z)
            };
            return new ViewSection(document, viewFamilyTypeId, box);
        }
    }
}
