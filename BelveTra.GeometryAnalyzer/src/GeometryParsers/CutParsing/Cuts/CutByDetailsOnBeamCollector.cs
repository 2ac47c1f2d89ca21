/*
 * Collects every element that may shape a beam and records which of them act as detail cuts on it.
 * Candidates come from the beam's subcomponents, its solid and void cutting elements, its hosted
 * elements and elements whose location point lies inside its boundary. Each candidate then goes
 * through an ordered chain of detail-type tests that appends a CutInfo to
 * parsedBeam.InitialCutouts. Rectangle dovetail tenons are also filed into the beam's start or end
 * detail lists. Every matched element is finally handed to parsedBeam.DetailsOnBeam, but an
 * exception anywhere ends the search silently; cutouts added before it stay on the beam and
 * DetailsOnBeam is not called.
 */
#region NameSpaces

using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ArcCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseShoulderCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ShoulderCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SlotCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    /// <summary>
    /// Stateless; all results are written into the IParsedBeam passed to
    /// SearchForStructuralConnectorsOnBeam, so one instance can serve any number of beams.
    /// </summary>
    public class CutByDetailsOnBeamCollector : ICutsByDetailOnBeamCollector
    {
        /// <summary>
        /// Expects parsedBeam.E, BP, LC_by_Solids and InitialCutouts to be usable; InitialCutouts
        /// is appended to, never cleared, so calling this twice for one beam adds duplicate
        /// cutouts.
        /// </summary>
        public void SearchForStructuralConnectorsOnBeam(IParsedBeam parsedBeam)
        {
            try
            {
                // Candidate order is subcomponents, solid cutters, void cutters, hosted elements,
                // then boundary matches; an element found by several sources keeps its first
                // position.
                var elements = new List<Element>();

                var subcomponents = (parsedBeam.E as FamilyInstance).GetSubComponents();
                // Subcomponents are added without any UniqueId check, since the list is still
                // empty.
                if (!subcomponents.IsNullOrEmptyIList()) elements.AddRange(subcomponents);

                // The UniqueId filter runs over the whole source list before AddRange, so it
                // compares only against elements from earlier sources; repeats inside a single
                // source are kept.
                elements.AddRange(parsedBeam.E.GetSolidCuttingElements()
                    .FindAll(x => !elements.Any(e => e.UniqueId == x.UniqueId)));

                elements.AddRange(parsedBeam.E.GetInstanceVoidCuttingElements()
                    .FindAll(x => !elements.Any(e => e.UniqueId == x.UniqueId)));

                elements.AddRange(ElementInfoCS.GetHostedElements(parsedBeam.E, true)
                    .FindAll(x => !elements.Any(e => e.UniqueId == x.UniqueId)));

                // Boundary matches come last and so only add elements that no direct relation to
                // the beam has already supplied.
                elements.AddRange(parsedBeam.FindElementsByLocationPointInsideBoundary()
                    .FindAll(x => !elements.Any(e => e.UniqueId == x.UniqueId)));

                // Gathers every element that gets matched below, whatever its cut type, for
                // DetailsOnBeam at the end.
                var connectedElements = new List<Element>();

                if (!elements.IsNullOrEmptyIList())
                {
                    foreach (Element element in elements)
                    {
                        // Checked before the else-if chain, and continue skips the chain, so a
                        // rip-cut element is never also given another cut type.
                        if (LongitudinalRipCutBtlParser.IsLongitudinalRipCutElement(element as FamilyInstance))
                        {
                            parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.LongitudinalRipCut });
                            connectedElements.Add(element);
                            continue;
                        }

                        // From here the tests form one else-if chain, so the first branch that
                        // matches decides the type and later tests are not tried; changing the
                        // order can change how an element is classified. A slot detail counts only
                        // when the element itself is in the structural framing category.
                        if (SlotCutParserByDetail.IsSlotCutElement(element) && element.Category.Id?.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                        {
                            parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.SlotByStructuralFramingDetail });
                            connectedElements.Add(element);
                        }
                        else if (DovtailMortiseByDetailCutParser.IsDovtailMortiseElement(element as FamilyInstance) &&
                            CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element))
                        {
                            // Dovetail mortises and most later types count only when hosted on or
                            // nested in this beam, so details sitting on neighbouring beams are
                            // ignored.
                            parsedBeam.InitialCutouts.Add(new CutInfo()
                            { CuttingElement = element, Type = CutType.DovetailMortise });
                            connectedElements.Add(element);
                        }
                        else if (BlockHouseHalfLapBTL.IsBlockHouseHalfLapElement(element) && CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element))
                        {
                            parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.BlockHouseHalfLapBTLByDetail });
                            connectedElements.Add(element);
                        }
                        else if (DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(element as FamilyInstance) &&
                            (CutsByDetailsHelperUtils.HostId(element) != parsedBeam.E.Id.IntegerValue ||
                            parsedBeam.BP.IsPointInside(CutsByDetailsHelperUtils.GetLocationPointByConnector(element as FamilyInstance), true, 0.017)))
                        {
                            XYZ intersectionPont = CutsByDetailsHelperUtils.GetLocationPointByConnector(element as FamilyInstance);
                            XYZ detailNormal = CutsByDetailsHelperUtils.GetDetailNormal(element as FamilyInstance);
                            // A long segment is cast from the connector point along the detail
                            // normal and intersected with the beam's Left and Right planes;
                            // hitting either one sends the element down the tenon path, missing
                            // both makes it a mortise.
                            XYZ intersectionPointToLeft = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineBound(intersectionPont, intersectionPont + detailNormal * 100000), parsedBeam.BP.Left, false);
                            XYZ intersectionPointToRight = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineBound(intersectionPont, intersectionPont + detailNormal * 100000), parsedBeam.BP.Right, false);

                            if (intersectionPointToLeft != null || intersectionPointToRight != null)
                            {
                                XYZ beamLocationPointStart = CurveUtils.GetEndPoint(parsedBeam.LC_by_Solids, 0);
                                XYZ beamLocationPointEnd = CurveUtils.GetEndPoint(parsedBeam.LC_by_Solids, 1);
                                // When either end of LC_by_Solids cannot be read, no cutout is
                                // recorded, yet the element is still added to connectedElements
                                // below.
                                if (beamLocationPointStart != null && beamLocationPointEnd != null)
                                {
                                    // The nearer beam end decides the side: 0.5 from start and 3.0
                                    // from end gives Left; equal distances give Right.
                                    CutPosition position = (intersectionPont.DistanceTo(beamLocationPointStart) <
                                        intersectionPont.DistanceTo(beamLocationPointEnd)) ? CutPosition.Left : CutPosition.Right;

                                    if (position == CutPosition.Left)
                                    {
                                        // The start list is read, extended and written back, since
                                        // DetailsOnStart is read and set through calls rather than
                                        // exposed as a shared list.
                                        var detailsOnStart = parsedBeam.DetailsOnStart();
                                        detailsOnStart.Add(element);
                                        parsedBeam.DetailsOnStart(detailsOnStart);
                                    }
                                    else if (position == CutPosition.Right)
                                    {
                                        var detailsOnEnd = parsedBeam.DetailsOnEnd();
                                        detailsOnEnd.Add(element);
                                        parsedBeam.DetailsOnEnd(detailsOnEnd);
                                    }
                                    parsedBeam.InitialCutouts.Add(new CutInfo()
                                    {
                                        CuttingElement = element,
                                        Position = position,
                                        Type = CutType.DovetailRectangleTenon
                                    });
                                }
                            }
                            else
                            {
                                // No side plane was hit, so the detail is taken as a mortise cut
                                // into this beam and carries no Position.
                                parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.DovetailRectangleMortise });
                            }

                            // Runs for the tenon, mortise and unreadable-endpoint outcomes alike.
                            connectedElements.Add(element);
                        }
                        else if (MortiseByMortiseDetailCutParser.IsMortiseElement(element as FamilyInstance) &&
                            CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element))
                        {
                            // A plain mortise detail is recorded as RoundedTenonMortise, the same
                            // type used for rounded tenons hosted elsewhere below.
                            parsedBeam.InitialCutouts.Add(new CutInfo()
                            {
                                CuttingElement = element,
                                Type = CutType.RoundedTenonMortise
                            });
                            connectedElements.Add(element);
                        }
                        else if (ArcCutByDetailParser.IsArcCutByDetail(element as FamilyInstance) &&
                            CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element))
                        {
                            parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.ArcCut });
                            connectedElements.Add(element);
                        }
                        else if (TenonByDetailCutParser.IsRoundedTenon(element as FamilyInstance) &&
                            (CutsByDetailsHelperUtils.HostId(element) != parsedBeam.E.Id.IntegerValue ||
                            (parsedBeam.E as FamilyInstance).IsSubcomponent(element)))
                        {
                            // Subcomponent is tested first, so a rounded tenon nested in this beam
                            // is built by the parser even when its host id also differs from the
                            // beam.
                            if ((parsedBeam.E as FamilyInstance).IsSubcomponent(element))
                            {
                                var cutInfo = TenonByDetailCutParser.CreateInitialCutInfo(parsedBeam, element as FamilyInstance);
                                // CreateInitialCutInfo may return null; the element is then
                                // neither recorded nor treated as connected.
                                if (cutInfo != null)
                                {
                                    parsedBeam.InitialCutouts.Add(cutInfo);
                                    connectedElements.Add(element);
                                }
                            }
                            else if (CutsByDetailsHelperUtils.HostId(element) != parsedBeam.E.Id.IntegerValue)
                            {
                                // A rounded tenon hosted on another element marks the matching
                                // mortise in this beam.
                                parsedBeam.InitialCutouts.Add(new CutInfo()
                                {
                                    CuttingElement = element,
                                    Type = CutType.RoundedTenonMortise
                                });
                                connectedElements.Add(element);
                            }
                        }
                        else if (DrillCutByDetailParser.IsDrillElement(element as FamilyInstance) &&
                            (CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element) ||
                            CutsByDetailsHelperUtils.IsWithoutHostAndInsideBounding(parsedBeam, element)))
                        {
                            // Drills also count when they have no host and sit inside the beam's
                            // bounding, so free-standing drill details are caught.
                            parsedBeam.InitialCutouts.Add(new CutInfo()
                            {
                                CuttingElement = element,
                                Type = CutType.DrillByDetail
                            });
                            connectedElements.Add(element);
                        }
                        else if (HousingCutByDetailParser.IsHousingElement(element as FamilyInstance) &&
                            ( CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element) ||
                             CutsByDetailsHelperUtils.IsCutting(parsedBeam.E, element)))
                        {
                            // Housings also count when the element is found to cut the beam, which
                            // catches details placed on other beams.
                            parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.HousingByDetail });
                            connectedElements.Add(element);
                        }
                        else if (SeatCutByDetailParser.IsLapElement(element as FamilyInstance) &&
                            (CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element) ||
                             CutsByDetailsHelperUtils.IsCncCommandConnectorAndInsideBoundings(parsedBeam, element)))
                        {
                            // Laps also count when the element is a CNC command connector inside
                            // the beam's boundings.
                            parsedBeam.InitialCutouts.Add(new CutInfo()
                            {
                                CuttingElement = element,
                                Type = CutType.LapByDetail
                            });
                            connectedElements.Add(element);
                        }
                        else if (ShoulderSeatCutByDetailParser.IsShoulderLapElement(element as FamilyInstance) &&
                            CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element))
                        {
                            // Tested after the plain lap test, so an element that passes both
                            // becomes LapByDetail.
                            parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.ShoulderLapByDetail });
                            connectedElements.Add(element);
                        }
                        else if (MortiseShoulderCutByDetailParser.IsMortiseShoulderElement(element as FamilyInstance) &&
                            CutsByDetailsHelperUtils.IsHostedOrNested(parsedBeam.E, element))
                        {
                            // Last test in the chain; an element that passes no test gets no
                            // cutout and stays out of connectedElements.
                            parsedBeam.InitialCutouts.Add(new CutInfo() { CuttingElement = element, Type = CutType.MortiseShoulder });
                            connectedElements.Add(element);
                        }
                    }
                }

                // Replaces the beam's detail list with all matched elements, including start and
                // end tenons and any rectangle dovetail whose beam endpoints could not be read.
                parsedBeam.DetailsOnBeam(connectedElements);
            }
            catch { }
        }
    }
}
