/*
 * Makes a Revit Part usable as an insert host by handing facing, flip state, direction and left
 * side to a host built once, on first use, for the element the part was made from. Its location
 * line starts from that host's line. For wall parts it is replaced by the center curve of the
 * layer bound to the part, and it is then clipped to the part's own extent along the direction. A
 * failure in either step keeps the line from the step before. Bottom placements are mirrored only
 * when the shared switch on FamilyInstanceHost is off.
 */
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.PartUtilities;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class PartHost : ElementHost
    {
        private ElementHost _partElementHost;

        public PartHost(Part part) : base(part, false, false) { }

        /// <summary>
        /// All members that delegate go through this property, so the source host is looked up once
        /// and then reused.
        /// </summary>
        public ElementHost PartElementHost => GetElementHost();

        public override bool IsFacingFlipped()
        {
            return PartElementHost.IsFacingFlipped();
        }

        public override XYZ GetFacingOrientation()
        {
            return PartElementHost.GetFacingOrientation();
        }

        public override Line GetLocationLine()
        {
            return GetPartLocationLine();
        }

        public override XYZ GetLocationLineDirection()
        {
            return PartElementHost.GetLocationLineDirection();
        }

        protected override void SetDimensionLines()
        {
            base.SetDimensionLines();
        }

        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, Location location,
            IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            XYZ referenceDirection =
                base.GetReferenceDirection(faceSearchingDirection, lengthCurve, heightCurve, location, placeOnHostSideValidator, topByProject);

            if (!FamilyInstanceHost.PlaceOnBottomSameRotatedAsOnTop)
            {
                if (faceSearchingDirection.IsAlmostEqualTo(-heightCurve.Direction))
                {
                    return -referenceDirection;
                }
            }

            return referenceDirection;
        }

        public override XYZ FacingToLeft => PartElementHost.FacingToLeft;

        private ElementHost GetElementHost()
        {
            if (_partElementHost == null)
            {
                Part part = (Part)_element;
                Element partsHost = part.GetPartsHost();
                // The source element found by GetPartsHost is wrapped through GetObjectHost and
                // cached in _partElementHost.
                _partElementHost = GetObjectHost(partsHost, false);
            }
            return _partElementHost;
        }

        private Line GetPartLocationLine()
        {
            Line loc = PartElementHost.GetLocationLine();
            try
            {
                // _partElementHost is read directly here; it is already set because
                // PartElementHost was read just above.
                if (_partElementHost.Element is Wall)
                {
                    var data = new FramingHost(Element).GetLayersWithPartsBinding();
                    // Picks the layer whose bound parts include this part by element id; any
                    // exception in this lookup leaves the source host's line in place.
                    var part = data.Find(x => x.Item2.Any(y => y.Id == Element.Id));
                    if (part?.Item1?.CenterCurve is Line line)
                    {
                        loc = line;
                    }
                }
            }
            catch { }

            Line locClipped;
            try
            {
                locClipped = GetPartLocationLineClippedToPartDimensions(loc);
            }
            catch
            {
                locClipped = loc;
            }

            return locClipped;
        }

        private Line GetPartLocationLineClippedToPartDimensions(Line partHostLocLine)
        {
            // The part's extreme points along the direction are projected onto the unbounded host
            // line, so a 10 ft wall line with a part spanning 2–5 ft gives a 3 ft line.
            ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(Element, GetLocationLineDirection(), out XYZ min, out XYZ max);
            if (min != null && max != null)
            {
                min = partHostLocLine.MakeUnbound().GetPointProjected(min);
                max = partHostLocLine.MakeUnbound().GetPointProjected(max);
                return LineUtils.NewLineBound(min, max);
            }
            // If either extreme point is missing, the unclipped line is returned.
            return partHostLocLine;
        }
    }
}
