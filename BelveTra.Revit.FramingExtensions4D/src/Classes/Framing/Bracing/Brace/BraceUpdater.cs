/*
 * Recomputes the geometry and parameters of existing diagonal brace beams in a wall frame.
 * UpdateBracing walks the frame's brace segments and calls UpdateBraceSegment for each one. A
 * segment and its beams are removed when its end references or corner beams can't be resolved,
 * when no line can be built, or when the new line crosses an opening box that the settings forbid.
 * For each kept segment, the corner intersection points are computed and offset, and the resulting
 * line is stored on the segment's profile curve. Each unlocked beam then receives location, type,
 * start/end data, side offset, rotation, coping, slopes and copied parameters. The document is
 * regenerated between some of these writes, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace {
    public class BraceUpdater {
        /// <summary>
        /// Supplies the datum plane, layer width and framing symbols; the document is taken from
        /// its frame host once, in the constructor.
        /// </summary>
        private readonly WallFramingManager _framingManager;
        private readonly Document _doc;

        public BraceUpdater(WallFramingManager framingManager) {
            _framingManager = framingManager;
            _doc = _framingManager.FrameHost.Document;
        }
        
        /// <summary>
        /// Does nothing when the frame has no brace list. An exception anywhere ends the pass, and
        /// any braces not yet visited are left unchanged.
        /// </summary>
        public void UpdateBracing(TotalFrame frame, List<OrientedXYZBox> openingBoxes) {
            try {
                if (frame.BracingManager.Braces != null) {
                    // Runs from last to first so that RemoveAt(b) only shifts entries already
                    // handled; with three braces, removing index 2 leaves indices 0 and 1 still to
                    // be visited.
                    for (int b = frame.BracingManager.Braces.Count - 1; b >= 0; b--) {
                        DiagonalFrameSegment diagonalFrameSegment = frame.BracingManager.Braces[b];
                        bool deleteBrace;
                        bool res = UpdateBraceSegment(diagonalFrameSegment, frame, openingBoxes, out deleteBrace);

                        // UpdateBraceSegment returns true only when the user stopped the progress
                        // bar, so the remaining braces keep their old state.
                        if (res) {
                            return;
                        }

                        if (deleteBrace) {
                            // The beams are deleted from the document before the segment leaves
                            // the list, so no beam is left without a segment.
                            diagonalFrameSegment.RemoveAllBeams(_doc);
                            frame.BracingManager.Braces.RemoveAt(b);
                        }
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Returns true only on user cancellation and false in every other case. deleteBrace is set
        /// only on the early exits below, so if an exception is caught, the segment is kept.
        /// </summary>
        public bool UpdateBraceSegment(DiagonalFrameSegment braceSegment,
            TotalFrame frame, List<OrientedXYZBox> openingBoxes, out bool deleteBrace) {
            deleteBrace = false;

            try {
                BracingInfo bracingSettings = braceSegment.GetBraceSettings(frame);
                
                FrameVectors frameVectors = frame.CommonWallFrameInfo.FrameV;
                
                XYZ leftToRight = frameVectors.LeftToRight;

                // Fetched before validation. A null result is handled only after the line is
                // built, where it also marks the segment for deletion.
                List<FamilyInstance> braces = braceSegment.GetAllBeams(_doc);

                // Both ends need a picked segment and a closest intersecting segment, each with a
                // non-blank beam UID. If any of the four is missing, the segment can't be rebuilt.
                if (braceSegment.StartInfo?.PickedSegment == null || 
                    string.IsNullOrWhiteSpace(braceSegment.StartInfo.PickedSegment.SegmentBeamUID) || 
                    braceSegment.StartInfo.ClosestIntersectingSegment == null ||
                    string.IsNullOrWhiteSpace(braceSegment.StartInfo.ClosestIntersectingSegment.SegmentBeamUID) || 
                    braceSegment.EndInfo?.PickedSegment == null || 
                    string.IsNullOrWhiteSpace(braceSegment.EndInfo.PickedSegment.SegmentBeamUID) || 
                    braceSegment.EndInfo.ClosestIntersectingSegment == null ||
                    string.IsNullOrWhiteSpace(braceSegment.EndInfo.ClosestIntersectingSegment.SegmentBeamUID)) {
                    deleteBrace = true;
                    return false;
                }

                FamilyInstance left = null, top = null;
                FamilyInstance rightTop = null, bottomRight = null;

                // The start info yields the left and top beams, and the end info yields the
                // right-top and bottom-right beams. The end lookup runs only when the start
                // succeeded, so a failed start leaves the end beams null and leads to deletion.
                braceSegment.StartInfo.GetCornerBeams(_doc, out left, out top);

                if (top != null && left != null) {
                    braceSegment.EndInfo.GetCornerBeams(_doc, out rightTop, out bottomRight);
                }

                if (left == null || top == null || rightTop == null || bottomRight == null) {
                    deleteBrace = true;
                    return false;
                }

                XYZ pointTopRight;
                XYZ pointBottomRight;
                // For a support brace, the frame vectors are copied before being passed by ref, so
                // the frame's shared vectors stay untouched while the left-to-right direction is
                // replaced by the one derived from the support plane.
                if (braceSegment.BracingSettings.IsFrameSupportBrace) {
                    frameVectors = new FrameVectors(frameVectors);
                    Plane plane =
                        FrameSupportBraceCreator.GetSupportPlaneAndFakeLeftDirection(top.GetLocationCurveCurve(), rightTop.GetLocationCurveCurve(), 
                            ref frameVectors);
                    leftToRight = frameVectors.LeftToRight;

                    // Both points start at the same intersection of the left and top lines, made
                    // unbound and projected on the support plane. Unbound lines meet even when the
                    // beams stop short of each other; the support offsets below receive both
                    // points by ref together with the four curves.
                    pointTopRight = pointBottomRight = IntersectionUtils.GetCurvesIntersectionPoint(
                        CurveUtils.MakeUnbound(left.GetLocationCurveLineAsCopy()).CurveProjectionOnPlane(plane),
                        CurveUtils.MakeUnbound(top.GetLocationCurveLineAsCopy())
                            .CurveProjectionOnPlane(plane)
                    );
                } else {
                    // Each line is lengthened by this amount at both ends, so beams that meet end
                    // to end or stop slightly short still yield an intersection.
                    const double val = 0.05;

                    // Corner braces intersect the beams' horizontal curves, while other braces use
                    // copies of their location lines. In both cases the lines are first projected
                    // on the datum plane, so that each pair lies in one plane.
                    if (braceSegment.BracingSettings.IsCornerBrace) {
                        // The left/top pair gives the start point, and the right-top/bottom-right
                        // pair gives the end point.
                        pointTopRight = IntersectionUtils.GetCurvesIntersectionPoint(
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                (IntersectingVerticalElementsProvider.GetHorizontalCurve(left) as Line).LengthenLine(val, val)
                            ),
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                (IntersectingVerticalElementsProvider.GetHorizontalCurve(top) as Line).LengthenLine(val, val)
                            )
                        );

                        pointBottomRight = IntersectionUtils.GetCurvesIntersectionPoint(
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                (IntersectingVerticalElementsProvider.GetHorizontalCurve(rightTop) as Line).LengthenLine(val, val)
                            ),
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                (IntersectingVerticalElementsProvider.GetHorizontalCurve(bottomRight) as Line).LengthenLine(val, val)
                            )
                        );
                    } else {
                        pointTopRight = IntersectionUtils.GetCurvesIntersectionPoint(
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                left.GetLocationCurveLineAsCopy().LengthenLine(val, val)
                            ),
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                top.GetLocationCurveLineAsCopy().LengthenLine(val, val)
                            )
                        );

                        pointBottomRight = IntersectionUtils.GetCurvesIntersectionPoint(
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                rightTop.GetLocationCurveLineAsCopy().LengthenLine(val, val)
                            ),
                            _framingManager.DatumPlane.LineProjectationOnPlane(
                                bottomRight.GetLocationCurveLineAsCopy().LengthenLine(val, val)
                            )
                        );
                    }
                }

                Line newLine = null;
                
                // If either intersection was not found, newLine stays null and the segment is
                // deleted just below.
                if (pointTopRight != null && pointBottomRight != null) {
                    if (braceSegment.BracingSettings.IsFrameSupportBrace) {
                        XYZ vector = pointTopRight.GetVector(pointBottomRight);
                        XYZ vector2DXY = vector.Get2DVector();
                        BracingManager.ApplyBraceOffsetsForSupports(frame, vector, vector2DXY,
                            braceSegment.StartInfo, braceSegment.EndInfo, ref pointTopRight, ref pointBottomRight,
                            left.GetLocationCurveCurve(), top.GetLocationCurveCurve(), rightTop.GetLocationCurveCurve(), bottomRight.GetLocationCurveCurve(),
                            bracingSettings, braceSegment.BraceDrawDirectionIsFromTopToBottom);
                    }
                    else {
                        XYZ vector = pointTopRight.GetVector(pointBottomRight);
                        XYZ vector2DXY = vector.Get2DVector();
                        BracingManager.ApplyBraceOffsets(frame, vector, vector2DXY,
                            braceSegment.StartInfo, braceSegment.EndInfo, 
                            ref pointTopRight, ref pointBottomRight,
                            left, top, rightTop, bottomRight,
                            bracingSettings, braceSegment.BraceDrawDirectionIsFromTopToBottom);
                    }

                    // Built from the top-right point to the bottom-right point. Non-corner braces
                    // are then reversed to run upward; for example, with points at Z 10 and Z 2,
                    // the line runs from the Z 2 point to the Z 10 point.
                    newLine = pointTopRight.NewLineBound(pointBottomRight);

                    if (pointTopRight.Z > pointBottomRight.Z) {
                        if (!bracingSettings.IsCornerBrace) {
                            newLine = pointBottomRight.NewLineBound(pointTopRight);
                        }
                    }

                    // The beams below read their location back from this stored curve through
                    // ProfileCurve.GetLine().
                    braceSegment.ProfileCurve.SetCurve(newLine);
                }

                if (braces == null || newLine == null) {
                    deleteBrace = true;
                    return false;
                }
                
                // Checked only when boxes exist and the tool settings forbid crossing openings. A
                // single intersecting box removes the whole segment.
                if (openingBoxes != null && openingBoxes.Count > 0 && 
                    !frame.CommonWallFrameInfo.ToolsSettings.AllowBraceAnOpeningIntersection) {
                    if (openingBoxes.Any(x => x.IsIntersecting(newLine))) {
                        deleteBrace = true;
                        return false;
                    }
                }
            
                // Locked beams keep their old geometry and parameters, but the segment's profile
                // curve has already been updated above.
                foreach (FamilyInstance brace in braces) {
                    if (brace.IsBeamLocked()) {
                        continue;
                    }

                    // The symbol depends on the brace settings and on the manager's current layer
                    // width.
                    FamilySymbol symbol = bracingSettings.GetFramingSymbol(_doc, _framingManager.CurrentLayerWidth);
                    
                    // Cancellation is checked before this beam is changed. Beams earlier in this
                    // loop, and braces handled earlier in UpdateBracing, keep their updates.
                    if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser) {
                        return true;
                    }

                    if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser) {
                        return true;
                    }

                    // Joins are allowed or disallowed according to the tool settings.
                    brace.AssignLocationCurve(braceSegment.ProfileCurve.GetLine(), symbol,
                        braceSegment.ProfileCurve.FramingBeamsMngr, frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
                    
                    // ChangeTypeId takes an Element by ref, so the instance is held in a local of
                    // that type.
                    Element braceElement = brace;
                    
                    if (brace.Symbol.Id != symbol.Id) {
                        ElementInfoUtils.ChangeTypeId<Element>(ref braceElement, symbol.Id);
                    }

                    brace.SetCenterAndOtherCommonParameters(frame.GetCreateBeamData(), false);
                    
                    // Regenerates so that the type change and common parameters take effect before
                    // the insert parameter is reset and the start/end data are read.
                    brace.Document.RegenerateDocument();
                    
                    brace.ResetBraceInsertLeftRightParameter();
                   
                    // The argument order maps top to the start horizontal beam, left to the start
                    // vertical beam, bottomRight to the end horizontal beam and rightTop to the
                    // end vertical beam.
                    SetBraceStartEndData(braceSegment, brace, top, left, bottomRight, rightTop, frame);
                 
                    // Regenerates before the side offset and rotation, which read the brace's
                    // location curve.
                    brace.Document.RegenerateDocument();
                    
                    SetLeftRightAndSideOffsetAndRotate(brace, braceSegment, frame, _framingManager.FramingSymbols.VerticalStudSymbol.Symbol, bracingSettings);

                    // Copes the brace against the frame's opening nogging beams and its other
                    // bracing beams. A failure here is ignored so that the remaining parameters
                    // are still written.
                    try {
                        double frameCopingDistance = frame.CommonWallFrameInfo.ToolsSettings.CopingDistance;
                        List<FamilyInstance> cutWithBeams = frame.GetCutOpeningNoggingBeams(_doc); 
                        List<FamilyInstance> bracingBeams = frame.GetBracingBeams(_doc);
                        
                        TotalFrameCutUtils.CopeBracingWithSearch(_doc, brace, frameCopingDistance,
                            PlateFrameExtensionUtils.GetCutOnEndsSearchDistance(frame),
                            bracingSettings, frame, cutWithBeams, bracingBeams);
                    } catch {
                    }

                    // ROOF_SLOPE receives the angle between the brace and the left-to-right
                    // direction. A result equal to π or π/2 is written as 0, and the sign is
                    // negative when the brace points against left-to-right; for example, an angle
                    // of 0.6 with a negative dot product becomes -0.6.
                    try {
                        XYZ braceVector = newLine.GetVectorOfCurve();
                        double angleNormal = AngleUtils.GetMinAngle(braceVector, leftToRight);

                        if (DoubleUtilities.IsDoublesEqual(angleNormal, Math.PI) || 
                            DoubleUtilities.IsDoublesEqual(angleNormal, Math.PI / 2)) {
                            angleNormal = 0;
                        }

                        try {
                            XYZ ftr = leftToRight;
                            if (ftr.DotProduct(braceVector) < 0) {
                                angleNormal = -angleNormal;
                            }
                        } catch {
                        }

                        brace.SetParameterValue(GLOBAL_PARAMETERS.ROOF_SLOPE, angleNormal);
                    } catch {
                    }

                    // Fills LeftUID and RightUID on the segment, which UpdateBraceParameters reads
                    // next, so this call must come first.
                    FindLeftRightPlatesForBrace(frame, braceSegment, _doc);
                    UpdateBraceParameters(brace, braceSegment, frame, frameVectors);
                    
                    // The bottom slope follows the left beam when the start was picked on a
                    // vertical member and the top beam otherwise. The top slope follows rightTop
                    // or bottomRight in the same way.
                    if (braceSegment.StartInfo.PickedSegmentType == BracePickedType.Vertical) {
                        SetBracingBottomSlope(brace, left, frame);
                    } else {
                        SetBracingBottomSlope(brace, top, frame);
                    }

                    if (braceSegment.EndInfo.PickedSegmentType == BracePickedType.Vertical) {
                        SetBracingTopSlope(brace, rightTop, frame);
                    } else {
                        SetBracingTopSlope(brace, bottomRight, frame);
                    }
                    
                    // Parameters are copied first from the vertical stud symbol and then from the
                    // element the brace starts on.
                    NoggingUpdaterUtils.CopyParameters(_framingManager.FramingSymbols.VerticalStudSymbol.Symbol, null, brace);
                    
                    if (braceSegment.StartInfo.PickedSegmentType == BracePickedType.Vertical) {
                        NoggingUpdaterUtils.CopyParameterFromJoinedElement(brace, left);
                    } else {
                        NoggingUpdaterUtils.CopyParameterFromJoinedElement(brace, top);
                    }

                    BeamCreator.SetBuildInPlace(brace, bracingSettings.BuildInPlace);
                }
            } catch {
            }

            return false;
        }

        /// <summary>
        /// Chooses the insert side, side offset and rotation of a brace from its drawn direction
        /// and its settings. isLeft comes from the brace direction relative to left-to-right, is
        /// flipped for top-to-bottom drawing and is forced true for corner braces.
        /// </summary>
        public static void SetLeftRightAndSideOffsetAndRotate(FamilyInstance bracing, DiagonalFrameSegment braceSegment, 
            TotalFrame frame, FamilySymbol attachesToSymbol, BracingInfo bracingSettings) {
            XYZ frameLeftDir = frame.CommonWallFrameInfo.FrameV.LeftToRight;
            XYZ manualLeftDir = bracing.GetLocationCurveCurve().GetVectorOfCurve();

            bool isLeft = frameLeftDir.IsVectorPointingToSide(manualLeftDir);

            if (braceSegment.BraceDrawDirectionIsFromTopToBottom) {
                isLeft = !isLeft;
            }

            if (bracingSettings.IsCornerBrace) {
                isLeft = true;
            }
            
            // When the floor/roof rotation setting is off and a vertical-stud end qualifies, the
            // brace direction is negated for the insert side, and the negation of the Rotate180
            // setting is passed to the rotation call.
            bool isAnyBraceEndPointConnectedToVerticalStud = IsAnyBraceEndPointConnectedToVerticalStud(braceSegment, frame) &&
                                                             !BraceUtils.RotateBracesInFloorRoofSimmilarLogicAsWall();

            if (isAnyBraceEndPointConnectedToVerticalStud) {
                manualLeftDir = manualLeftDir.Negate();
            }
            
            BraceUtils.SetBraceInsertLeftRight(bracing, braceSegment.GetBraceSettings(frame).AddToSide,
                manualLeftDir, frameLeftDir);

            // The side offset is measured against the given attach symbol, which
            // UpdateBraceSegment passes as the vertical stud symbol.
            SetSideOffset(bracing, braceSegment, attachesToSymbol, frame);

            try {
                if (isAnyBraceEndPointConnectedToVerticalStud) {
                    bracingSettings.RotateBeamByParameterBrace(bracing, isLeft, frame.CommonWallFrameInfo.FrameV, 
                        !bracingSettings.Rotate180, frame.GetCreateBeamData());
                } else {
                    bracingSettings.RotateBeamByParameterBrace(bracing, isLeft, frame.CommonWallFrameInfo.FrameV, frame.GetCreateBeamData());
                }

                // The rotation flags are stored from the settings as they are, even when the
                // inverted value was used for the rotation above.
                bracing.SetIsRotated180(bracingSettings.Rotate180);
                
                bracing.SetIsRotatedWhenByDefaultElementIsRotated90(bracingSettings.Rotate90);
            } catch {
            }
        }

        /// <summary>
        /// True only when at least one end was picked on a vertical member, the wood tool is active
        /// and the brace's vertical offset is non-zero.
        /// </summary>
        private static bool IsAnyBraceEndPointConnectedToVerticalStud(DiagonalFrameSegment braceSegment, TotalFrame totalWallFrame) {
            bool isAnyBraceEndPointConnectedToVerticalStud = (braceSegment.StartInfo.PickedSegmentType == BracePickedType.Vertical ||
                                                              braceSegment.EndInfo.PickedSegmentType == BracePickedType.Vertical) &&
                                                             GLOBAL_STATE.IsWoodTool() &&
                                                             !DoubleUtilities.IsZero(braceSegment.GetBraceSettings(totalWallFrame).VerticalOffset);
            return isAnyBraceEndPointConnectedToVerticalStud;
        }
        
        /// <summary>
        /// A horizontal start writes start data from startBeamH, and a vertical start writes bottom
        /// data from startBeamV; the end works the same way. The plate-segment lookups always use
        /// the horizontal beams' UniqueId, so startBeamH and endBeamH must not be null.
        /// </summary>
        public static void SetBraceStartEndData(DiagonalFrameSegment braceSegment, FamilyInstance bracing, 
            FamilyInstance startBeamH, FamilyInstance startBeamV, FamilyInstance endBeamH, FamilyInstance endBeamV, TotalFrame frame) {
            if (braceSegment.StartInfo.PickedSegmentType == BracePickedType.Horizontal) {
                BeamCreator.SetStartData(bracing, startBeamH, true, false, false, false, false, true);
            } else {
                BeamCreator.SetBottomData(bracing, startBeamV);
            }

            if (braceSegment.EndInfo.PickedSegmentType == BracePickedType.Horizontal) {
                BeamCreator.SetEndData(bracing, endBeamH, true, false, false, false, false);
            } else {
                BeamCreator.SetTopData(bracing, endBeamV);
            }
            
            BeamCreator.SetFmStart(bracing, braceSegment.StartInfo.PickedSegmentType == BracePickedType.Horizontal,
                frame, frame.SearchAnyPlateSegment(startBeamH.UniqueId));
            BeamCreator.SetFmEnd(bracing, braceSegment.EndInfo.PickedSegmentType == BracePickedType.Horizontal,
                frame, frame.SearchAnyPlateSegment(endBeamH.UniqueId));
        }
        
        /// <summary>
        /// "Brace" is set for every tool. Extended ends, the plate-cut flag, slope angles and
        /// lengthening are written only for the wood tool, and "Top Direction" is written in a
        /// separate try, so a failure above does not skip it.
        /// </summary>
        public static void UpdateBraceParameters(FamilyInstance brace, DiagonalFrameSegment braceSegment, 
            TotalFrame frame, FrameVectors frameVectors) {

            try {
                brace.SetParameterValue("Brace", true);
                 
                if (brace != null && GLOBAL_STATE.IsWoodTool()) {
                    BracingInfo bracingSettings = braceSegment.GetBraceSettings(frame);
                    bracingSettings.SetExtendedEnds(brace);

                    if (!frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements) {
                        brace.SetParameterValueInstanceOrType(GLOBAL_PARAMETERS.BRACE_TOP_BOTTOM_PLATES, bracingSettings.CutTopBottomPlates);
                    }

                    XYZ vectorOfBrace = brace.GetVectorOfElementLocationLine();
                    double slopAngle = AngleUtils.GetMinAngle(vectorOfBrace, frameVectors.LeftToRight);
                    // Both angles fall back to the angle against left-to-right. Support braces
                    // always keep this fallback, and other braces use it when the bottom segment
                    // (LeftUID) or top segment (RightUID) is not found.
                    double slopAngleStart = slopAngle, slopAngleEnd = slopAngle; 

                    try {
                        if (!braceSegment.BracingSettings.IsFrameSupportBrace) {
                            ProfileSegment leftSegment = frame.SearchBottomProfileSegment(braceSegment.LeftUID);

                            if (leftSegment != null) {
                                slopAngleStart = AngleUtils.GetMinAngle(vectorOfBrace,
                                    leftSegment.ProfileCurve.GetLine().GetVectorOfCurve());
                            }

                            TopProfileSegment rightSegment =
                                frame.SearchTopProfileSegment(braceSegment.RightUID);

                            if (rightSegment != null) {
                                slopAngleEnd = AngleUtils.GetMinAngle(vectorOfBrace,
                                    rightSegment.ProfileCurve.GetLine().GetVectorOfCurve());
                            }
                        }
                    } catch {
                    }

                    bool isAnyBraceEndPointConnectedToVerticalStud =
                        IsAnyBraceEndPointConnectedToVerticalStud(braceSegment, frame);
                    
                    // An end picked on a vertical stud is measured against the bottom-to-top
                    // direction instead.
                    if (isAnyBraceEndPointConnectedToVerticalStud) {
                        if (braceSegment.StartInfo.PickedSegmentType == BracePickedType.Vertical) {
                            slopAngleStart = AngleUtils.GetMinAngle(vectorOfBrace, frameVectors.BottomToTop);
                        }

                        if (braceSegment.EndInfo.PickedSegmentType == BracePickedType.Vertical) {
                            slopAngleEnd = AngleUtils.GetMinAngle(vectorOfBrace, frameVectors.BottomToTop);
                        }
                    }

                    // With a 180° rotation, each angle is replaced by its complement; for example,
                    // 0.5 rad becomes π/2 − 0.5 ≈ 1.0708 rad.
                    if (bracingSettings.Rotate180) {
                        slopAngleStart = Math.PI / 2 - slopAngleStart;
                        slopAngleEnd = Math.PI / 2 - slopAngleEnd;
                    }

                    brace.SetParameterValue(GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_START, slopAngleStart);
                    brace.SetParameterValue(GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_END, slopAngleEnd);

                    // Each end is lengthened by half the flange of the last connectable element,
                    // on the bottom plate at the start and the top plate at the end. In all other
                    // cases both lengthening values are reset to 0.
                    if (bracingSettings.CutTopBottomPlates && GLOBAL_STATE.IsWoodTool() && 
                        !frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements) {
                        
                        brace.SetParameterValue(GLOBAL_PARAMETERS.BRACE_LENGTHEN_START,
                            BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(frame, brace.Document,
                                braceSegment.StartInfo.PickedSegment.GetHorizontalSegment(frame, brace.Document), true) / 2d);

                        brace.SetParameterValue(GLOBAL_PARAMETERS.BRACE_LENGTHEN_END,
                            PlateFrameExtensionUtils.GetLastConnectableElementFlangeTopPlate(frame,
                                braceSegment.EndInfo.PickedSegment.GetHorizontalSegment(frame, brace.Document), brace.Document, 
                                true) / 2d);
                    } else {
                        brace.SetParameterValue(GLOBAL_PARAMETERS.BRACE_LENGTHEN_START, 0);
                        brace.SetParameterValue(GLOBAL_PARAMETERS.BRACE_LENGTHEN_END, 0);
                    }
                }
            } catch {
            }

            try {
                // True when the brace's location direction points to the same side as
                // bottom-to-top.
                brace.SetParameterValue("Top Direction",
                    brace.GetVectorOfElementLocationLine()
                        .IsVectorPointingToSide(frameVectors.BottomToTop));
            } catch {
            }
        }
        
        /// <summary>
        /// Exceptions are caught here, while SetBracingBottomSlope lets them reach the caller's
        /// catch.
        /// </summary>
        public static void SetBracingTopSlope(Element bracing, Element endBeamH, TotalFrame frame) {
            try {
                BeamCreator.SetTopSlopeFromElementOnTop(bracing, endBeamH, frame,
                    frame.CommonWallFrameInfo.FrameV, false, false);
            } catch {
            }
        }

        public static void SetBracingBottomSlope(Element bracing, Element startBeamV, TotalFrame frame) {
            BeamCreator.SetBottomSlopeFromElementOnBottom(bracing, startBeamV, frame,
                frame.CommonWallFrameInfo.FrameV, false, false);
        }

        /// <summary>
        /// Looks up the top segment connected at the curve's end point and the bottom segment
        /// connected at its start point. Blank results fall back to the first segment of the
        /// top-left or bottom-left group, and an empty group leaves the UID blank.
        /// </summary>
        public static void FindLeftRightPlatesForBrace(TotalFrame frame, HorizontalFrameSegment sideSegment, Document _doc) {
            try {
                if (sideSegment != null) {
                    ConnectsToTopBottomProfileHelper helper = ConnectsToTopBottomProfileHelper.GetFromFrame(frame);
                    
                    sideSegment.RightUID = helper.GetConnectedTopSegmentUid(sideSegment.ProfileCurve.GetEndPoint());
                    sideSegment.LeftUID = helper.GetConnectedBottomSegmentUid(sideSegment.ProfileCurve.GetStartPoint());

                    if (string.IsNullOrWhiteSpace(sideSegment.RightUID)) {
                        try {
                            sideSegment.RightUID = frame.TopLeftProfileSegmentGroup.Segments[0].UID;
                        } catch {
                        }
                    }

                    if (string.IsNullOrWhiteSpace(sideSegment.LeftUID)) {
                        try {
                            sideSegment.LeftUID = frame.BottomLeftProfileSegmentGroup.Segments[0].UID;
                        } catch {
                        }
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// For the wood tool, the offset is half the stud depth minus half the brace width; for
        /// other tools, it is the sum. For example, a stud H of 0.5 and a brace B of 0.125 give
        /// 0.1875 for wood and 0.3125 otherwise. Centered braces always get 0.
        /// </summary>
        public static void SetSideOffset(FamilyInstance bracing, DiagonalFrameSegment braceSegment,
            FamilySymbol attachesToSymbol, TotalFrame totalWallFrame) {
            double braceBeamHeight = bracing.Symbol.GetB();
            double attachesToBeamWidth = attachesToSymbol.GetH();

            double braceOffset = attachesToBeamWidth / 2 - braceBeamHeight / 2;

            if (!GLOBAL_STATE.IsWoodTool()) {
                braceOffset = attachesToBeamWidth / 2 + braceBeamHeight / 2;
            }

            if (braceSegment.GetBraceSettings(totalWallFrame).AddToSide != BraceAddPossiton.ToCenter) {
                bracing.SetParameterValue(GLOBAL_PARAMETERS.BRACE_SIDE_OFFSET, braceOffset);
            } else {
                bracing.SetParameterValue(GLOBAL_PARAMETERS.BRACE_SIDE_OFFSET, 0);
            }
        }
    }
}
