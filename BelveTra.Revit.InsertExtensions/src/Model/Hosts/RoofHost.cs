/*
 * Roof host built like the floor host. Facing is the roof's start-to-end direction, the location
 * line is its length curve, and the perimeter is the outline of the face pointing along the height
 * direction, flattened onto a plane through Center. Unlike FloorHost, it applies the
 * face-direction and on-side validators for every connection type.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Insertion.Inserters;
using BelveTra.Revit.InsertExtensions.Insertion.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class RoofHost : ElementHost, IPerimeterMeasurable
    {        
        public RoofHost(RoofBase element) : base(element) { }

        public RoofBase Roof => (RoofBase)Element;

        public override XYZ FacingToLeft => -GetFacingOrientation();

        public override XYZ GetFacingOrientation()
        {            
            return Roof.GetHostObjectStartToEndDirection();
        }

        public override Line GetLocationLine()
        {
            return LengthCurve;
        }

        public override XYZ GetLocationLineDirection()
        {
            // The direction comes from the roof's bottom-to-top vector, not from the LengthCurve
            // that GetLocationLine returns.
            return Roof.GetHostObjectBottomToTopVector();
        }

        public override IInsertionValidator GetInsertionValidator(SDRule rule)
        {
            return new IgnoreByRuleValidator(
                new CompositeAndValidator(new IInsertionValidator[]
                {
                    new FaceDirectionValidator(),
                    new OnSideValidator()
                }),
                r => r.IsEndPointRule() || r.IsHeightPointRule());
        }

        public IEnumerable<Line> GetPerimeterLines()
        {
            IEnumerable<Line> lines = null;
            Plane plane = PlaneUtils.NewPlane(HeightCurve.Direction, Center);
            // When no face matches, lines stays null, so callers receive null rather than an empty
            // sequence.
            FaceAndTransfom facePattern = AllFaces.FirstOrDefault(f => _pointEqualityComparer.Equals(f.GetNormal(), HeightCurve.Direction));

            if (facePattern != null)
            {
                // Deferred query: each outer-loop curve becomes a line and is projected only when
                // the result is enumerated.
                lines = from loop in facePattern.Face.GetOutsideLoops()
                        from curve in loop
                        select SelectAsLineOrCreate(curve) into l
                        select plane.LineProjectationOnPlane(l);
            }
            return lines;
        }
    }
}
