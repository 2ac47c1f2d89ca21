/*
 * Treats a floor as an insertion host. Its facing is the host's start-to-end direction and its
 * location line is its length curve. It supplies the validator chain used when inserting against
 * the host, and it implements IPerimeterMeasurable by flattening the outline of one face onto a
 * plane.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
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
    public class FloorHost : ElementHost, IPerimeterMeasurable
    {        
        public FloorHost(Floor element) : base(element) { }

        /// <summary>
        /// Lets subclasses pass hosts that are not typed as Floor, as WallFoundationHost does.
        /// </summary>
        public FloorHost(Element element, bool foundation) : base(element) { }

        public Floor Floor => (Floor)Element;        

        /// <summary>
        /// Left is taken as the reverse of the facing direction.
        /// </summary>
        public override XYZ FacingToLeft => -GetFacingOrientation();

        public override XYZ GetFacingOrientation()
        {            
            return Floor.GetHostObjectStartToEndDirection();
        }        

        public override Line GetLocationLine()
        {
            return LengthCurve;
        }

        public override XYZ GetLocationLineDirection()
        {
            return Floor.GetHostObjectBottomToTopVector();
        }

        /// <summary>
        /// Connection type M gets an empty validator. Every other rule gets the face-direction and
        /// on-side checks combined with AND, wrapped so that end-point and height-point rules are
        /// singled out by the predicate.
        /// </summary>
        public override IInsertionValidator GetInsertionValidator(SDRule rule)
        {
            if (rule.ConnTypeSettings.ConnectionType == ConnectionType.M)
                return new EmptyValidator();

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
            // The plane's normal is the height direction and it passes through Center, so the
            // perimeter lines are flattened onto one level of the host.
            Plane plane = PlaneUtils.NewPlane(HeightCurve.Direction, Center);
            // Picks the first face whose normal matches the height direction under
            // _pointEqualityComparer; when no face matches, the method returns null, not an empty
            // sequence.
            FaceAndTransfom facePattern = AllFaces.FirstOrDefault(f => _pointEqualityComparer.Equals(f.GetNormal(), HeightCurve.Direction));

            if (facePattern != null)
            {
                // The query is deferred: each outer-loop curve is turned into a line and projected
                // only when the caller enumerates the result.
                lines = from loop in facePattern.Face.GetOutsideLoops()
                        from curve in loop
                        select SelectAsLineOrCreate(curve) into l
                        select plane.LineProjectationOnPlane(l);
            }
            return lines;
        }
    }
}
