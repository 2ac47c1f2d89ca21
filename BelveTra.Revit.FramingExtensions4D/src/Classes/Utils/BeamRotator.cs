/*
 * Orients framing beams (family instances) according to the join customization settings Rotate90,
 * Rotate180 and Flip. Most entry points first clear any facing flip and then rotate the beam
 * through CommonTypeInfoBase or UtilsWallPlus. Some of them use GLOBAL_STATE to check whether the
 * wall or steel tool is active. They finish with Flip, which threads a boolean through the
 * sequence: the value is toggled each time a facing flip is actually applied. The entry points
 * that return bool pass this value back, so callers can set the sign of the top/bottom slope.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class BeamRotator
    {
        /// <summary>
        /// Rotation errors, including those from a null item, are caught and ignored, and Flip
        /// still runs afterwards. With a null item or definition, the null-conditional chain passes
        /// null to Flip, which then does nothing.
        /// </summary>
        public static void Rotate(FamilyInstance beam, CustomJoinItemAnalyzed item, TotalFrame frame)
        {
            try
            {
                if (item.Item.JoinItemDefinition.Rotate90)
                {
                    CommonTypeInfoBase.RotateBeamByParameterToRotate90Possition(frame.GetCreateBeamData(), beam, item.Item.JoinItemDefinition.Rotate180, true);
                }
                else
                {
                    CommonTypeInfoBase.RotateBeamByParameter(frame.GetCreateBeamData(), beam, item.Item.JoinItemDefinition.Rotate180, false);
                }
            }
            catch
            {

            }
            Flip(beam, item?.Item?.JoinItemDefinition);
        }

        public static void Flip(FamilyInstance beam, ItemInJoinVm item)
        {
            Flip(beam, item, false, false);
        }

        /// <summary>
        /// Returns setTopBottomSlopeWithMinusSign, inverted when a facing flip is actually
        /// performed and unchanged when beam or item is null. If another flip already happened, a
        /// requested flip is forced with FlipFacing and nothing is unflipped. Otherwise the beam is
        /// flipped only if needed, or unflipped when the item does not ask for a flip. Example:
        /// input false, item.Flip true, FlipFacingIfNeeded returns true, so the result is true.
        /// </summary>
        public static bool Flip(FamilyInstance beam, ItemInJoinVm item, bool setTopBottomSlopeWithMinusSign, bool otherIndependentFlipOccuredBeforeThisFlip)
        {
            if (item != null && beam != null)
            {
                if (otherIndependentFlipOccuredBeforeThisFlip)
                {
                    if (item.Flip)
                    {
                        if (BeamUtils.FlipFacing(beam))
                        {
                            setTopBottomSlopeWithMinusSign = !setTopBottomSlopeWithMinusSign;
                        }
                    }
                }
                else
                {
                    if (item.Flip)
                    {
                        if (BeamUtils.FlipFacingIfNeeded(beam))
                        {
                            setTopBottomSlopeWithMinusSign = !setTopBottomSlopeWithMinusSign;
                        }
                    }
                    else
                    {
                        BeamUtils.UnFlipFacingIfNeeded(beam);
                    }
                }
            }
            return setTopBottomSlopeWithMinusSign;
        }

        static void RemoveFlip(FamilyInstance beam)
        {
            CommonTypeInfoBase.RemoveFacingFlip(beam);
        }

        /// <summary>
        /// Beams whose location line is collinear with the frame's BottomToTop vector are treated
        /// like studs: they are turned to face outside the frame, or sent to RotateStud when
        /// Rotate90 is set. Other beams are rotated by parameter. Any exception is caught and the
        /// value computed so far is returned, so a null item throws at its first read and yields
        /// false.
        /// </summary>
        public static bool RotateTopBottomPlate(WallFramingManager frameManager, ItemInJoinVm item,
          FamilyInstance beam, TotalFrame.CreateBeamSettings settings, FrameVectorBase fv, bool top = true)
        {
            var fliped = false;
            try
            {
                if (beam != null)
                {
                    // Read before RemoveFlip, so the result reports a requested flip on a beam
                    // that supports flipping, not the facing state left after rotation.
                    fliped = item.Flip && beam.CanFlipFacing;
                    RemoveFlip(beam);

                    XYZ curveVector = LocationUtils.GetVectorOfElementLocationLine(beam);
                    var curveVectorTransformed = fv.BottomToTop;
                    var isVectorsEquals = VectorUtils.IsCollinearVectors(curveVectorTransformed, curveVector);
                    if (isVectorsEquals)
                    {
                        if (item.Rotate90 == false)
                        {
                            CommonTypeInfoBase.RotateStudLikeElementToFaceOutsideOfFrame(
                                beam, top, curveVector, fv, settings);
                            Flip(beam, item);
                        }
                        else
                            RotateStud(frameManager, beam, null, item);
                    }
                    else
                    {
                        if (item.Rotate90)
                        {
                            CommonTypeInfoBase.RotateBeamByParameterToRotate90Possition(settings, beam, item.Rotate180, true);
                            Flip(beam, item);
                        }
                        else
                        {
                            CommonTypeInfoBase.RotateBeamByParameter(settings, beam, item.Rotate180, false);
                            Flip(beam, item);
                        }
                    }
                }
            }
            catch
            {
            }
            return fliped;
        }

        /// <summary>
        /// Rotate Sill or Sill Header aldo its include customization rotate proccess
        /// </summary>
        /// <param name="item">customization model</param>
        /// <param name="beam">sill or sill header instance</param>
        public static void RotateSillSillHeader(WallFramingManager frameManager, CustomJoinItemAnalyzed item,
            XYZ pushToSideVec, FamilyInstance beam, bool isCustomSill)
        {
            RemoveFlip(beam);
            if (item.Item.JoinItemDefinition.Rotate90)
            {
                RotateRotatedSillHeader(frameManager, item, pushToSideVec, beam);
            }
            else
            {
                var rot180 = item.Item.JoinItemDefinition.Rotate180;
                // The non-short-circuit & still evaluates both operands. With the steel tool and a
                // custom sill, the Rotate180 setting is inverted: a definition with Rotate180
                // false is rotated as if it were true, and the reverse.
                if (GLOBAL_STATE.IsSteelTool() & isCustomSill)
                {
                    rot180 = !rot180;
                }
                CommonTypeInfoBase.RotateBeamByParameter(frameManager.Frame.GetCreateBeamData(), beam, rot180, false);
                Flip(beam, item?.Item?.JoinItemDefinition);
            }
        }

        public static void RotateRotatedSillHeader(WallFramingManager frameManager, CustomJoinItemAnalyzed item,
            XYZ pushToSideVec, FamilyInstance beam)
        {
            CommonTypeInfoBase.RotateBeamByParameterToRotate90Possition(
                frameManager.Frame.GetCreateBeamData(), beam, item.Item.JoinItemDefinition.Rotate180, true);
            Flip(beam, item?.Item?.JoinItemDefinition);
        }

        /// <summary>
        /// The FlipStudService result sets the 180 option of the rotation; fb may be null, as
        /// RotateTopBottomPlate passes it. With Rotate90 the beam turns about the frame normal: the
        /// wall tool passes the negated normal to RotateBeamY, while other tools pass its double
        /// negation (the normal itself) to RotateBeamRevit, and needToFlip stays false. Without
        /// Rotate90 the rotate vector is LeftToRight, or on arc datum planes the datum's vector at
        /// the beam's start point, and needFlipTemp seeds the Flip input.
        /// </summary>
        public static bool RotateStud(WallFramingManager frameManager, FamilyInstance beam, FramingBeam fb,
          ItemInJoinVm item)
        {
            RemoveFlip(beam);

            bool needToFlip = false;
            var needFlipTemp = FlipStudService.CalculateFlipIfHasSettings(fb, item.Rotate180);
            //if has rotate90 setting rotateBy90 in other path
            if (item.Rotate90)
            {
                var negatedNormal = frameManager.FrameHost.Fv.Normal.Negate();

                if (GLOBAL_STATE.IsWall())
                {
                    UtilsWallPlus.RotateBeamY(frameManager.Frame.Get180(), null, beam, needFlipTemp, negatedNormal);
                }
                else
                {
                    CommonTypeInfoBase.RotateBeamRevit(frameManager.Frame.GetCreateBeamData(), beam, negatedNormal.Negate(), needFlipTemp);
                }
            }
            else
            {
                var rotateVec = frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight;
                if (frameManager.DatumPlane.CurrentArc != null)
                {
                    rotateVec = frameManager.DatumPlane.GetRotateVector(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam), 0));
                }
                CommonTypeInfoBase.RotateBeamRevit(frameManager.Frame.GetCreateBeamData(), beam, rotateVec, needFlipTemp);

                needToFlip = needFlipTemp;
            }

            needToFlip = Flip(beam, item, needToFlip, false);

            return needToFlip;
        }

        /// <summary>
        /// Without Rotate90, the side-based rotation returns the slope sign and reports through
        /// needFlip whether it already flipped the beam. That flag becomes Flip's independent-flip
        /// argument, so a requested flip is forced rather than applied only when needed.
        /// </summary>
        public static bool RotateOpeningVertical(WallFramingManager frameManager, FamilyInstance beam, FramingBeam fb,
          ItemInJoinVm item, FrameSide side)
        {
            if (item.Rotate90)
            {
                return RotateStud(frameManager, beam, fb, item);
            }
            else
            {
                bool needFlip = false;
                var rotated = CommonTypeInfoBase.RotateByRightSideRotateType(
                  frameManager.Frame, beam, side, item.Rotate180, out needFlip);

                rotated = Flip(beam, item, rotated, needFlip);

                return rotated;
            }
        }

        /// <summary>
        /// The rotate vector is taken from the datum plane at the insert line's start. For Rotate90
        /// it is crossed with the datum BottomToTop, which gives a direction perpendicular to both,
        /// before the rotation with Rotate180 and the framing beam.
        /// </summary>
        public static void RotateVerticalNogging(WallFramingManager frameManager, FamilyInstance beam,
          FramingBeam fb, CustomJoinItemAnalyzed item, Curve insertLine)
        {
            RemoveFlip(beam);

            var rotateVec = frameManager.DatumPlane.GetRotateVector(
              CurveUtils.GetEndPoint(insertLine, 0));

            if (item.Item.JoinItemDefinition.Rotate90)
            {
                rotateVec =
                  rotateVec.CrossProduct(frameManager.DatumPlane.BottomToTop);
            }
            CommonTypeInfoBase.RotateBeamRevit(
              frameManager.Frame.GetCreateBeamData(), beam, rotateVec,
              item.Item.JoinItemDefinition.Rotate180, fb);

            Flip(beam, item?.Item?.JoinItemDefinition);
        }

        /// <summary>
        /// In the Rotate90 branch the return value of Flip is not assigned, so the method returns
        /// false there. Otherwise, the document is first regenerated when roof span rotation by 90
        /// degrees clockwise is set. The side rotation's result and out flag then feed Flip, as in
        /// RotateOpeningVertical.
        /// </summary>
        public static bool RotateFrameEnds(TotalFrame frame, FamilyInstance beam,
         ItemInJoinVm item, XYZ rotateYDirection, Document doc, EndFrameSegment segment)
        {
            bool needToFlip = false;
            CommonTypeInfoBase.RemoveFacingFlip(beam);

            if (item.Rotate90)
            {
                if (GLOBAL_STATE.IsWall())
                {
                    UtilsWallPlus.RotateBeamY(frame.Get180(), null, beam, item.Rotate180, rotateYDirection);
                }
                else
                {

                    CommonTypeInfoBase.RotateBeamRevit(frame.GetCreateBeamData(), beam,
                        rotateYDirection.Negate(), item.Rotate180);
                }
                Flip(beam, item);
            }
            else
            {
                if (RoofUtilities.RotateRoofSpanDirection90DegreeClockwise)
                {
                    DocumentRefreshUtils.RegenerateDocument(doc);
                }
                bool needFlipTemp = false;
                needToFlip = CommonTypeInfoBase.RotateByRightSideRotateType(frame, beam, segment.Side, item.Rotate180, out needFlipTemp);

                needToFlip = Flip(beam, item, needToFlip, needFlipTemp);
            }
            return needToFlip;
        }

        /// <summary>
        /// Without Rotate90, the rotation direction is negated for Rotate180 and negated again with
        /// the steel tool when vectorFromThisToJoiner equals the wall orientation. Example:
        /// Rotate180 true with a matching orientation gives two negations, so the beam rotates
        /// along the original rotateDirection. In that branch needToFlip starts as Rotate180. In
        /// the Rotate90 branch it starts as false, and the beam rotates through RotateBeamY with
        /// the wall.
        /// </summary>
        public static bool RotateTJoin(TotalFrame frame, FamilyInstance beam, VerticalFrameSegment segment, CustomJoinItemAnalyzed item,
          XYZ rotateDirection, XYZ rotateYDirection, XYZ vectorFromThisToJoiner, Wall wall)
        {
            RemoveFlip(beam);
            bool needToFlip = false;

            if (item.Item.JoinItemDefinition.Rotate90 == false)
            {
                var rot = rotateDirection;
                if (item.Item.JoinItemDefinition.Rotate180)
                {
                    rot = rot.Negate();
                }


                if (GLOBAL_STATE.IsSteelTool())
                {
                    var isRotDirectionEqualsToWall = VectorUtils.IsVectorsEqual(vectorFromThisToJoiner, wall.Orientation);
                    if (isRotDirectionEqualsToWall)
                    {
                        rot = rot.Negate();
                    }

                }

                // The frame's create settings carry Get180() as RotateFacingLeftToRight.
                BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.CommonTypeInfoBase.RotateBeam(beam, rot, frame.GetCreateBeamData());

                needToFlip = item?.Item?.JoinItemDefinition?.Rotate180 == true ? true : false;
            }
            else
            {
                UtilsWallPlus.RotateBeamY(frame.Get180(), wall, beam, item.Item.JoinItemDefinition.Rotate180,
                    rotateYDirection);
            }

            needToFlip = Flip(beam, item?.Item?.JoinItemDefinition, needToFlip, false);

            return needToFlip;
        }

        /// <summary>
        /// Rotates only when the pitch of the left or right segment, taken relative to BottomToTop,
        /// is perpendicular. The location line vector then becomes that segment's curve direction,
        /// with the right segment winning when both qualify. The beam is turned to face outside the
        /// frame, toward the top unless isBottom is set. Returns whether any rotation happened.
        /// </summary>
        public static bool RotateIfRidgeIsPartOfProfile(bool rotateBySlope,ProfileSegment leftSegment, FrameVectors fv,
          bool isBottom, ProfileSegment rightSegment, FamilyInstance beam, 
          TotalFrame.CreateBeamSettings settings)
        {
            bool rotated = false;
            var currentPitchIsPerpendicularTobottomToTop = ProfileSegment.CurrentPitchIsPerpendicular(
              leftSegment.GetRealPitch(rotateBySlope, fv.BottomToTop));
            var nextPitchIsPerpendicularTobottomToTop = ProfileSegment.CurrentPitchIsPerpendicular(
              rightSegment.GetRealPitch(rotateBySlope, fv.BottomToTop));
            var curOrNextIsPerpendicular = currentPitchIsPerpendicularTobottomToTop |
              nextPitchIsPerpendicularTobottomToTop;

            if (curOrNextIsPerpendicular)
            {
                var locationLineVector = fv.BottomToTop;
                if (currentPitchIsPerpendicularTobottomToTop)
                {
                    locationLineVector = leftSegment.ProfileCurve.GetVector();
                }
                if (nextPitchIsPerpendicularTobottomToTop)
                {
                    locationLineVector = rightSegment.ProfileCurve.GetVector();
                }

                CommonTypeInfoBase.RotateStudLikeElementToFaceOutsideOfFrame(
                  beam, !isBottom, locationLineVector, fv, settings);
                rotated = true;
            }
            return rotated;
        }
    }
}
