/*
 * Adapts family instances, and structural framing through a subclass, to the shared host base by
 * overriding how facing, left side, location line and reference direction are worked out.
 * FamilyInstanceHost negates the raw facing unless the instance is facing-flipped, and mirrors the
 * reference direction for bottom-face searches only when the shared static switch is turned off.
 * StructuralFramingHost reverses hand-flipped location lines and negates reference directions and
 * offsets for left, right and top placements. Outside top-by-project mode it maps the reference
 * direction through the instance transform. After the base sets the dimension curves, it projects
 * the length and height curves onto the beam's mid plane.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class FamilyInstanceHost : ElementHost
    {
        public FamilyInstanceHost(FamilyInstance element, bool topByProject = false) : base(element, topByProject, false) {}

        /// <summary>
        /// Left is the opposite of the facing vector that the base keeps in _facingOrientation.
        /// </summary>
        public override XYZ FacingToLeft { get { return -_facingOrientation; } }
        public override bool IsFacingFlipped()
        {
            return _element.IsFacingFliped();
        }

        public override bool IsHandFlipped()
        {
            return _element.IsHandFliped();
        }
        public override XYZ GetFacingOrientation()
        {
            FamilyInstance fi = _element as FamilyInstance;
            // A flipped instance keeps its raw FacingOrientation and an unflipped one gets the
            // negated vector, so an unflipped instance facing +Y reports −Y.
            return IsFacingFlipped() ? fi.FacingOrientation : -fi.FacingOrientation;
        }

        public override XYZ GetLocationLineDirection()
        {
            FamilyInstance fi = (FamilyInstance) _element;
            // Line-based instances take their location line's direction, and point-placed ones
            // fall back to HandOrientation.
            return fi.Location is LocationCurve ? GetLocationLine().Direction : fi.HandOrientation;
        }

        public override Line GetLocationLine()
        {
            if (_element.Location is LocationCurve)
                return (_element.Location as LocationCurve).Curve as Line;

            // Point-placed instances reuse the length curve built by the base.
            return _lengthCurve;
        }

        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, Location location,
            IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            XYZ referenceDirection =
                base.GetReferenceDirection(faceSearchingDirection, lengthCurve, heightCurve, location, placeOnHostSideValidator,
                    topByProject);

            // While the shared switch keeps its default of true, bottom placements use the base
            // direction unchanged; only when it is false does a search toward −height get the
            // reversed direction.
            if (!PlaceOnBottomSameRotatedAsOnTop)
            {
                if (faceSearchingDirection.IsAlmostEqualTo(-heightCurve.Direction))
                {
                    return -referenceDirection;
                }
            }

            return referenceDirection;
        }

        /// <summary>
        /// PartHost and WallHost read this same field, so changing it alters bottom placement for
        /// all three host kinds at once.
        /// </summary>
        public static bool PlaceOnBottomSameRotatedAsOnTop = true;
    }
    public class StructuralFramingHost : FamilyInstanceHost
    {
        public StructuralFramingHost(FamilyInstance element, bool topByProject) : base(element, topByProject) {}

        /// <summary>
        /// Unlike its parent, left here equals the stored facing when the facing is flipped, and
        /// its opposite otherwise.
        /// </summary>
        public override XYZ FacingToLeft => IsFacingFlipped() ? _facingOrientation : -_facingOrientation;

        public override bool IsFacingFlipped()
        {
            return base.IsFacingFlipped();
        }
        public override XYZ GetFacingOrientation()
        {
            // Starts from the negated raw facing whatever the flip state; with TopByProject this
            // is replaced by direction × Z, so a line along +X gives X×Z = −Y.
            XYZ orientation = -((FamilyInstance) _element).FacingOrientation;
            

            if (TopByProject)
            {
                orientation = GetLocationLineDirection().CrossProduct(XYZ.BasisZ);
            }

            return orientation;
        }

        private Transform _transformInstance;
        /// <summary>
        /// The instance transform is fetched on the first read and reused after that.
        /// </summary>
        protected override Transform _transform
        {
            get
            {
                if (_transformInstance == null)
                {
                    _transformInstance = ((FamilyInstance)Element).GetTransform();
                }
                return _transformInstance;
            }
        }

        public override XYZ GetLocationLineDirection()
        {
            var fi = (FamilyInstance)_element;
            return fi.Location is LocationCurve ? GetLocationLine().Direction : fi.HandOrientation;
        }

        public override Line GetLocationLine()
        {
            if (_element.Location is LocationCurve)
            {
                Line loc = (_element.Location as LocationCurve).Curve as Line;
                // Hand-flipped framing gets its location line reversed, and
                // GetLocationLineDirection reads this override, so its direction is reversed as
                // well.
                if (((FamilyInstance)_element).HandFlipped)
                {
                    return loc.ReverseLine();
                }
                return loc;
            }

            return _lengthCurve;
        }

        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, Location location,
            IPlaceOnHostSideValidator placeOnHostSideValidator, bool topOnProject)
        {
            XYZ refDir = base.GetReferenceDirection(faceSearchingDirection, lengthCurve, heightCurve, location, placeOnHostSideValidator, topOnProject);
            // Left, right and top placements get the base direction reversed, and every other
            // location keeps it.
            switch (location)
            {
                case Location.Left:
                case Location.Right:
                case Location.Top:
                    refDir = -refDir;
                    break;
            }
            
            // Outside top-by-project mode the direction is passed through the instance transform;
            // OfVector applies only the rotation part, not the translation.
            if (!topOnProject)
            {
                Transform tr = ((FamilyInstance) Element).GetTransform();
                refDir = tr.OfVector(refDir);
            }

            return refDir;
        }

        protected override void SetDimensionLines()
        {
            base.SetDimensionLines();
            // With no measures the curves stay as the base left them.
            if (!HasMeasures)
                return;

            Line structLine = LocationExtensionUtils.GetLocationCurveCurveRecalculated(_element) as Line;
            // In top-by-project mode both beam ends are recalculated against the facing and the
            // height direction; if this throws, the recalculated location line taken above is
            // kept.
            if (TopByProject)
            {
                try
                {
                    XYZ insertOrientation = GetFacingOrientation();
                    XYZ insertHandOrientation = _heightCurve.Direction;
                    Curve structCurve = LocationUtils.GetLocationCurveCurve(_element);
                    XYZ structStartPoints = BeamUtils.RecalculateBeamPoint(_element, CurveUtils.GetEndPoint(structCurve, 0), insertOrientation, insertHandOrientation);
                    XYZ structEndPoints = BeamUtils.RecalculateBeamPoint(_element, CurveUtils.GetEndPoint(structCurve, 1), insertOrientation, insertHandOrientation);
                    structLine = LineUtils.NewLineBound(structStartPoints, structEndPoints);
                }
                catch { }
            }

            // Length and height curves are projected onto the plane through the beam center with
            // the facing as normal, which puts both in the beam's mid plane.
            Plane planeByFacingOrientation = PlaneUtils.NewPlane(_facingOrientation, structLine.GetCenter());
            _lengthCurve = planeByFacingOrientation.LineProjectationOnPlane(_lengthCurve);
            _heightCurve = planeByFacingOrientation.LineProjectationOnPlane(_heightCurve);
        }

        /// <summary>
        /// Mirrors the reference-direction rule: left, right and top offsets change sign, and every
        /// other location keeps the offset as given.
        /// </summary>
        public override double GetOldSideOffset(Location insertDirection, double offset)
        {
            switch (insertDirection)
            {
                case Location.Left:
                case Location.Right:
                case Location.Top:
                    return -offset;
            }
            return offset;
        }
    }
}
