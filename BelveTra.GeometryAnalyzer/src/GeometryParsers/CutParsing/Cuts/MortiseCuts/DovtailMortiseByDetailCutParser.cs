/*
 * Turns a dovetail mortise detail family instance into at most one DovetailMortise cut on a parsed
 * beam. Calculate first checks the cutting element with IsDovtailMortiseElement, then
 * CreateDovtailTenonFromElement locates the detail against the beam's planes. That method finds
 * the beam face nearest the detail's connector point and the side plane that the negated length
 * direction points at most directly, then reads the cut sizes from the family's "CNC …"
 * parameters. FindDovtailMortises and IsPossibleDovtailMortiseCuts are static checks built on the
 * same name test, and every failure gives an empty list, null or false instead of an exception.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Autodesk.Revit.DB;

using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.ElementUtils;

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.ElementExtentions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
    public class DovtailMortiseByDetailCutParser : ICutParser
    {
        DocumentContainer _docH;
        public DovtailMortiseByDetailCutParser(DocumentContainer docH)
        {
            _docH = docH;
        }

        /// <summary>
        /// Returns a list with the one DovetailMortise built from the cutting element, or an empty
        /// list when the element is not a dovetail mortise, when CreateDovtailTenonFromElement
        /// gives null, or when anything throws.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            {
                try
                {
                    // The "as" cast turns a cutting element that is not a FamilyInstance into
                    // null, which IsDovtailMortiseElement rejects.
                    if (cut != null && cut.CuttingElement != null && IsDovtailMortiseElement(cut.CuttingElement as FamilyInstance))
                    {
                        var cuts = new List<ICut>();
                        DovetailMortise dovetailCut = CreateDovtailTenonFromElement(beam, cut.CuttingElement as FamilyInstance);
                        if (dovetailCut != null)
                        {
                            cuts.Add(dovetailCut);
                        }

                        return cuts;
                    }
                }
                catch { }

                // Reached both when the checks fail and when the empty catch has swallowed an
                // exception, so callers never see an error.
                return new List<ICut>();
            }
        }

        /// <summary>
        /// Needs a connector point, a nearest face, a side plane for the length direction that is
        /// not that face, and left and right side planes for the face; any missing piece returns
        /// null.
        /// </summary>
        public DovetailMortise CreateDovtailTenonFromElement(IParsedElement beamM, FamilyInstance tenon)
        {
            try
            {
                if (beamM != null && tenon != null)
                {
                    XYZ itenonpoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon);

                    if (itenonpoint != null)
                    {
                        XYZ tenonLengthDir = CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon);
                        XYZ tenonWidthDir = CutsByDetailsHelperUtils.GetDetailWidthDirection(tenon);

                        // The plane nearest the connector point is taken as the face the cut is
                        // placed on; its normal gives the cut's Position.
                        Plane posPlane = beamM.BP.FindNearestPlaneToPoint(itenonpoint);

                        if (posPlane != null)
                        {
                            CutPosition posPlanePossition = beamM.BP.FindPositionByNormal(posPlane.Normal);
                            CutPosition sidePlaneOpposite = CutPosition.None;
                            // The length direction is negated so the plane found is the side the
                            // detail starts from; the out value is that plane's position and stays
                            // None when no plane matches.
                            Plane lenghtDirPlane = beamM.BP.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(tenonLengthDir.Negate(), out sidePlaneOpposite, null, true);

                            if (sidePlaneOpposite != CutPosition.None)
                            {
                                // A length plane equal to the face itself cannot serve as the
                                // start side, so that case is dropped.
                                if (sidePlaneOpposite != posPlanePossition && lenghtDirPlane != null)
                                {
                                    Plane leftSide = null;
                                    Plane rightSide = null;
                                    beamM.BP.FindLeftRightSidePlanesForCutPossition(posPlane, ref leftSide, ref rightSide);
                                    if (leftSide != null && rightSide != null)
                                    {
                                        // Only a length plane that is the face's left or right
                                        // side plane, compared with a tolerance, is accepted,
                                        // which also sets ReferenceEdge below.
                                        if (PointUtils.IsTwoPointsEqualByDoubleComparison(lenghtDirPlane.Normal, leftSide.Normal) || PointUtils.IsTwoPointsEqualByDoubleComparison(lenghtDirPlane.Normal, rightSide.Normal))
                                        {
                                            double lenghtSizeTenon = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Length"));
                                            

                                            // ínit point
                                            var intercectionWithLenghtPlane = LineUtils.NewLineUnbound(itenonpoint, tenonLengthDir).CurvePlaneIntersection(lenghtDirPlane);
                                            // The insertion point is moved to the middle of the
                                            // cut: with CNC Length 0.4, it lies 0.2 along the
                                            // length direction from where the detail's axis meets
                                            // the side plane.
                                            itenonpoint = intercectionWithLenghtPlane + tenonLengthDir * (lenghtSizeTenon / 2);

                                            // Far end of the cut, a full CNC Length from the
                                            // side-plane intersection.
                                            XYZ p1 = intercectionWithLenghtPlane + tenonLengthDir * lenghtSizeTenon;


                                            // The plane with the opposite normal is the far side;
                                            // Offset is the distance from the cut's far end to it.
                                            var secondPlane = beamM.BP.FindPlaneByNormal(lenghtDirPlane.Normal.Negate());
                                            // ReferenceEdge repeats the left/right comparison
                                            // above: Left when the length plane matches the left
                                            // side, otherwise Right.
                                            DovetailMortise cut = new DovetailMortise
                                            {
                                                DistanceFromStart1 = itenonpoint.DistanceTo(beamM.BP.StartPlaneForDistance),
                                                Position = posPlanePossition,

                                                CutLength = lenghtSizeTenon,


                                                Offset = p1.DistanceTo(secondPlane),
                                                AddDepth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                    ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Add. depth")),

                                                Rotation =ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                    ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Rotation")),
                                                CutWidth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                    ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Width")),


                                                Cone = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                    ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Cone")),
                                                CutDepth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                    ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Depth")),


                                                MiddlePlane = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                    ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Center run")),


                                                SplinterFree = ParameterUtilsAc.GetParameterValueString(
                                                    ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Splinter free"), false),

                                                ReferenceEdge = PointUtils.IsTwoPointsEqualByDoubleComparison(lenghtDirPlane.Normal, leftSide.Normal) ? ReferenceEnumerationType.Left : ReferenceEnumerationType.Right
                                            };
                                            return cut;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            // Reached when any check fails or after a swallowed exception.
            return null;
        }

        /// <summary>
        /// Adds to the name test a check that the cut was already typed as DovetailMortise; the
        /// beam argument is not read.
        /// </summary>
        public static bool IsPossibleDovtailMortiseCuts(IParsedElement beam, CutInfo cut)
        {
            return cut != null && cut.CuttingElement != null && IsDovtailMortiseElement(cut.CuttingElement as FamilyInstance)
                && cut.Type == CutType.DovetailMortise;
        }

        /// <summary>
        /// Returns the dovetail mortise family instances from the list, or an empty list for null
        /// or empty input.
        /// </summary>
        public static List<FamilyInstance> FindDovtailMortises(List<Element> elements)
        {
            List<FamilyInstance> dovtailMortises = new List<FamilyInstance>();

            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                foreach (Element e in elements)
                {
                    // Duplicates are detected by location point with a tolerance, so of several
                    // instances at the same point only the first one met is kept.
                    if (IsDovtailMortiseElement(e as FamilyInstance) && !dovtailMortises.Any(c => c.GetLocationPointPoint().IsTwoPointsEqualByDoubleComparison(e.GetLocationPointPoint())))
                    {
                        dovtailMortises.Add(e as FamilyInstance);
                    }
                }
            }

            return dovtailMortises;
        }

        /// <summary>
        /// True only for a FamilyInstance whose detail command name, lower-cased, equals "dovetail
        /// mortise" exactly; null gives false.
        /// </summary>
        public static bool IsDovtailMortiseElement(FamilyInstance e)
        {
            try
            {
                if (e != null)
                {
                    List<string> detailsNames = new List<string>()
                    {
                        "dovetail mortise"
                    };
                    // A null command name makes ToLower throw inside the lambda, and the catch
                    // below turns that into false.
                    return detailsNames.Any(c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e).ToLower());
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
