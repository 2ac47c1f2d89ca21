/*
 * Turns a slot detail family instance into a single rectangular-hole cut record on a parsed
 * element, and tells whether an element is a slot detail. Calculate reads the slot's width, depth
 * and length from the instance's parameters. It maps the instance's location point and orientation
 * vectors through the element's applied transform. It then finds the matching side plane, that
 * plane's left and right neighbours and its end planes on the element's BP before filling a
 * RectHoleCut. A failed lookup or any exception gives an empty list, never a partial cut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensionMethods;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.Utilities.Extensions;
using BelveTra.ElementExtentions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SlotCuts
{
    public class SlotCutParserByDetail : ICutParser
    {

        private DocumentContainer _docH;
        /// <summary>
        /// When true, the insertion point is moved back along the facing direction by half the slot
        /// length before it is stored.
        /// </summary>
        private bool _moveLpToCenter;

        public SlotCutParserByDetail(DocumentContainer docH, bool moveLpToCenter)
        {
            _docH = docH;
            _moveLpToCenter = moveLpToCenter;
        }

        public List<ICut> Calculate(IParsedElement element, CutInfo cut)
        {
            try
            {
                FamilyInstance fi = cut?.CuttingElement as FamilyInstance;

                if (cut != null
                    && cut.Type == CutType.SlotByDetail
                    && fi != null)
                {
                    // Each value is read from the instance or, failing that, its type; a zero in
                    // any of the three dimensions stops parsing below.
                    double width = fi.GetParameter_InstanceOrType("Cut Width").GetParameterValueAsDoubleNotNullable();
                    double depth = fi.GetParameter_InstanceOrType("Cut Depth").GetParameterValueAsDoubleNotNullable();
                    // Length comes from ##Elevation first; when that reads as zero, CNC Length is
                    // used instead, so an instance with only CNC Length set still parses.
                    double lenght = fi.GetParameter_InstanceOrType("##Elevation").GetParameterValueAsDoubleNotNullable();

                    if (DoubleUtilities.IsDoublesEqual(lenght, 0))
                    {
                        lenght = fi.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable();
                    }

                    if (!width.IsDoubleEqual(0) && !depth.IsDoubleEqual(0) && !lenght.IsDoubleEqual(0))
                    {
                        List<ICut> results = new List<ICut>();

                        // The location point and orientation vectors all pass through spT, so they
                        // are compared with BP in the element's transformed coordinates; spT stays
                        // identity unless the element reports another applied transform.
                        Transform spT = Transform.Identity;
                        if (element.PV.AppliedTransform != Transform.Identity)
                        {
                            spT = element.PV.AppliedTransform;
                        }
                        
                        XYZ lp = spT.OfPoint(fi.GetLocationPointPoint());
                        // A location point outside the element's body, beyond the given tolerance,
                        // produces no cut.
                        if (lp != null && element.BP.IsPointInside(lp, true, 0.017))
                        {
                            // Facing × hand gives the normal of the detail's facing/hand plane.
                            // For example, facing (1,0,0) and hand (0,1,0) give (0,0,1), so d0 is
                            // (0,0,-1). The side plane whose normal is closest in angle to
                            // (0,0,-1) then becomes sideP. A zero cross product means the two
                            // orientations are parallel, and the cut is skipped.
                            XYZ vdir = spT.OfVector(fi.FacingOrientation).GetCrossProduct(spT.OfVector(fi.HandOrientation));

                            if (vdir != null && !vdir.IsTwoPointsEqualByDoubleComparison(XYZ.Zero, 0.0001))
                            {
                                XYZ d0 = vdir.Negate();

                                Plane sideP = element.BP.FindSidePlaneBySmallestAngleToDir(
                                    d0,
                                    element.BP.Right.Normal);

                                if (sideP != null)
                                {
                                    // CutPosition.None means the chosen plane's normal maps to no
                                    // known side, so the slot is dropped.
                                    CutPosition cutP = element.BP.FindPositionByNormal(sideP.Normal);
                                    if (cutP != CutPosition.None)
                                    {
                                        Plane lsP = null;
                                        Plane rsP = null;
                                        // Both neighbour planes are required, because the cut
                                        // stores both and the right one is the reference for
                                        // DistanceFromReferenceSide.
                                        element.BP.FindLeftRightSidePlanesForCutPossition(sideP, ref lsP, ref rsP);

                                        if (lsP != null && rsP != null)
                                        {
                                            Plane esP1 = null;
                                            Plane esP2 = null;
                                            // The end planes are only checked for existence here;
                                            // esP2's normal then serves as the zero direction for
                                            // the slot angle.
                                            element.BP.FindEndSidePlanesForCutPossition(sideP, lsP, ref esP1, ref esP2);
                                            if (esP1 != null && esP2 != null)
                                            {
                                                XYZ cutV = spT.OfVector(fi.FacingOrientation);
                                                if (_moveLpToCenter)
                                                {
                                                    // With length 2.0 and a transformed facing of
                                                    // (1,0,0), lp moves by (-1,0,0), which is half the
                                                    // slot length against the facing direction.
                                                    lp = lp + cutV.Negate() * lenght / 2;
                                                }
                                                XYZ insertionP = lp;
                                                double angle;
                                                // Angle is measured on sideP from esP2's normal to
                                                // the facing vector.
                                                angle = esP2.Normal.GetAngleOnPlane(cutV, sideP, false, false, false);

                                                // Rotation and Bevel are fixed at π/2 for every slot
                                                // parsed this way; only Angle, the points and the
                                                // distances depend on the instance.
                                                RectHoleCut result = new RectHoleCut(cut)
                                                {
                                                    Position = cutP,
                                                    Type = CutType.SlotByDetail,
                                                    InsertionPoint = insertionP,
                                                    CutPositionPlane = sideP,
                                                    LeftSidePlane = lsP,
                                                    RightSidePlane = rsP,
                                                    DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(
                                                            insertionP,
                                                            element.BP.StartPlaneForDistance),
                                                    DistanceFromReferenceSide = insertionP.DistanceTo(rsP, false, 1, -1),

                                                    CutDepth = depth,
                                                    CutWidth = width,
                                                    CutLenght = lenght,
                                                    Angle = angle,
                                                    AngleDir = cutV,
                                                    Rotation = Math.PI / 2,
                                                    Bevel = Math.PI / 2,
                                                };

                                                return new List<ICut>() { result };
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached on any failed check or caught exception; callers get an empty list, not
            // null.
            return new List<ICut>();
        }

        /// <summary>
        /// In the structural connections category a slot is detected by its "btl" command name
        /// alone; in other categories the "bririnex" name must be "slot" and the type must also define
        /// Cut Width and Cut Depth.
        /// </summary>
        public static bool IsSlotCutElement(Element e)
        {
            try
            {
                if (e != null)
                {
                    List<string> cmdNamesSlot = new List<string>()
                    {
                        "slot",
                    };
                    // An element without a category throws on this access, and the catch turns
                    // that into false; the same happens if the command name comes back null and
                    // ToLower throws.
                    if (e.Category.Id?.IntegerValue == (int)BuiltInCategory.OST_StructConnections)
                    {
                        return cmdNamesSlot.Any(c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e, true, "btl").ToLower());
                    }

                    return cmdNamesSlot.Any(c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e, false, "bririnex")
                                                .ToLower())
                           && e.GetTypeElement().GetParameter("Cut Width") != null
                           && e.GetTypeElement().GetParameter("Cut Depth") != null;

                }
            }
            catch
            {
            }
            return false;
        }
    }
}
