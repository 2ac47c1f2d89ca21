// Stand-in for the Revit host (RevitAPI): BoundingBoxXYZ (a box in its own transform) and Outline (an axis-aligned box).
using System;

namespace Autodesk.Revit.DB
{
    public class BoundingBoxXYZ
    {
        public BoundingBoxXYZ() { }
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
        public bool IsSet => true;
        /// <summary>
        /// Always true in this stub, whereas in Revit it turns false once the object has been
        /// disposed.
        /// </summary>
        public bool IsValidObject => true;
        public XYZ get_Bounds(int index) => index == 0 ? Min : Max;
        public void set_Bounds(int index, XYZ value) { if (index == 0) Min = value; else Max = value; }
        private readonly bool[] _minEnabled = { true, true, true }, _maxEnabled = { true, true, true };
        public bool get_MinEnabled(int dim) => _minEnabled[dim];
        public void set_MinEnabled(int dim, bool value) => _minEnabled[dim] = value;
        public bool get_MaxEnabled(int dim) => _maxEnabled[dim];
        public void set_MaxEnabled(int dim, bool value) => _maxEnabled[dim] = value;
        public bool get_BoundEnabled(int bound, int dim) => bound == 0 ? _minEnabled[dim] : _maxEnabled[dim];
        public void set_BoundEnabled(int bound, int dim, bool value) { if (bound == 0) _minEnabled[dim] = value; else _maxEnabled[dim] = value; }
    }

    /// <summary>A box in a view's own UV plane (View.Outline).</summary>
    public class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; set; }
        public UV Max { get; set; }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public Outline(Outline other) : this(other.MinimumPoint, other.MaximumPoint) { }

        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
        public bool IsEmpty => MinimumPoint.X > MaximumPoint.X || MinimumPoint.Y > MaximumPoint.Y || MinimumPoint.Z > MaximumPoint.Z;
        /// <summary>
        /// Fixed at true here as well, unlike Revit, where it turns false after disposal.
        /// </summary>
        public bool IsValidObject => true;

        public void AddPoint(XYZ point)
        {
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
        }

        /// <summary>Scales the box about its center.</summary>
        public void Scale(double scale)
        {
            var center = (MinimumPoint + MaximumPoint) / 2;
            MinimumPoint = center + (MinimumPoint - center) * scale;
            MaximumPoint = center + (MaximumPoint - center) * scale;
        }

        public bool Contains(XYZ point, double tolerance) =>
            point.X >= MinimumPoint.X - tolerance && point.X <= MaximumPoint.X + tolerance &&
            point.Y >= MinimumPoint.Y - tolerance && point.Y <= MaximumPoint.Y + tolerance &&
            point.Z >= MinimumPoint.Z - tolerance && point.Z <= MaximumPoint.Z + tolerance;

        public bool ContainsOtherOutline(Outline outline, double tolerance) =>
            Contains(outline.MinimumPoint, tolerance) && Contains(outline.MaximumPoint, tolerance);

        public bool Intersects(Outline outline, double tolerance) =>
            MinimumPoint.X <= outline.MaximumPoint.X + tolerance && outline.MinimumPoint.X <= MaximumPoint.X + tolerance &&
            MinimumPoint.Y <= outline.MaximumPoint.Y + tolerance && outline.MinimumPoint.Y <= MaximumPoint.Y + tolerance &&
            MinimumPoint.Z <= outline.MaximumPoint.Z + tolerance && outline.MinimumPoint.Z <= MaximumPoint.Z + tolerance;

        public double GetDiagonalLength() => MinimumPoint.DistanceTo(MaximumPoint);
    }
}
