// Stand-in for the Revit host (RevitAPI): a view's crop box and the shape of its crop region
// (the rectangle of the crop box in the view's plane).
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class View
    {
        public bool CropBoxActive { get; set; }
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        /// <summary>The view's extent on paper: its crop box over the scale.</summary>
        public BoundingBoxUV Outline => new BoundingBoxUV(CropBox.Min.X / Scale, CropBox.Min.Y / Scale, CropBox.Max.X / Scale, CropBox.Max.Y / Scale);
        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);
    }

    public class ViewCropRegionShapeManager
    {
        private readonly View _view;
        internal ViewCropRegionShapeManager(View view) { _view = view; }

        /// <summary>The crop box's rectangle at its near plane, in model coordinates.</summary>
        public IList<CurveLoop> GetCropShape()
        {
            BoundingBoxXYZ box = _view.CropBox;
            Transform t = box.Transform;
            XYZ p0 = t.OfPoint(new XYZ(box.Min.X, box.Min.Y, box.Max.Z)), p1 = t.OfPoint(new XYZ(box.Max.X, box.Min.Y, box.Max.Z));
            XYZ p2 = t.OfPoint(new XYZ(box.Max.X, box.Max.Y, box.Max.Z)), p3 = t.OfPoint(new XYZ(box.Min.X, box.Max.Y, box.Max.Z));
            return new List<CurveLoop>
            {
                CurveLoop.Create(new List<Curve> { Line.CreateBound(p0, p1), Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p0) })
            };
        }
    }
}
