/*
 * Computes the end planes where horizontal plate segments of a wall frame meet a stepped ridge.
 * EndLengthen holds such a plane, its lengthen type and optional serialized settings, and the
 * miter classes assign it to a segment's LeftLengthen or RightLengthen. MiterToSteppedRidge walks
 * adjacent profile segments. Wherever a neighbour's real pitch counts as perpendicular, it asks
 * GetMiterPlane for a plane at the shared end point. GetMiterPlane reads the ridge block's join
 * items to find the connected ridge elements' side width and which ridge sides have elements, then
 * moves the end point along the segment curve by half that width and stores the signed half width
 * in the plane's settings.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    /// <summary>
    /// A cutting plane at a segment end plus how its lengthen is decided. Plane is fixed at
    /// construction, while LengthenType and Settings stay writable.
    /// </summary>
    public class EndLengthen
    {
        public EndLengthenType LengthenType;
        public readonly Plane Plane;

        /// <summary>
        /// Null until SetSetting runs or a caller assigns it. MiterToSteppedRidge puts its
        /// stepped-ridge offset here.
        /// </summary>
        public AdditionalSerializableSettingsBase Settings { get; set; }

        public EndLengthen(Plane plane, EndLengthenType lengthenType = EndLengthenType.AutoCalculatedFromProfile)
        {
            Plane = plane;
            LengthenType = lengthenType;
        }

        /// <summary>
        /// Builds the plane through origin with the given normal. The miter classes pass either a
        /// neighbour's face-plane normal or the frame's left-to-right vector.
        /// </summary>
        public EndLengthen(XYZ normal, XYZ origin, EndLengthenType lengthenType = EndLengthenType.AutoCalculatedFromProfile)
        {
            Plane = Plane.CreateByNormalAndOrigin(normal, origin);
            LengthenType = lengthenType;
        }

        /// <summary>
        /// Returns a new instance marked ExternallyLengthenedByOtherElements, with its origin moved
        /// distance along normal. For example, origin (0,0,0), normal (1,0,0) and distance 2 give a
        /// plane through (2,0,0) facing +X. normal is used as given, so the move scales with its
        /// length.
        /// </summary>
        public static EndLengthen CreateOrSetToPoint(EndLengthen endLengthen, XYZ origin, XYZ normal, double distance)
        {
            return new EndLengthen(normal, origin + normal * distance, EndLengthenType.ExternallyLengthenedByOtherElements);
        }

        /// <summary>
        /// Creates the settings container on first use, so this can be called while Settings is
        /// still null.
        /// </summary>
        public void SetSetting<T>(string key, T value)
        {
            if (Settings == null)
            {
                Settings = new AdditionalSerializableSettingsBase();
            }
            Settings.SetSerializedSetting(key, value);
        }
    }

    /// <summary>
    /// Sets end planes for plate segments that meet a stepped ridge, using the ridge block's join
    /// items and the plate type given at construction.
    /// </summary>
    public class MiterToSteppedRidge : PlatesEndPointMiterBase
    {
        protected readonly RidgeBlock _ridgeBlock;
        protected readonly Document _doc;
        private readonly StudType _plateType;

        public MiterToSteppedRidge(TotalFrame frame, RidgeBlock ridgeBlock, Document doc, StudType plateType) : base(frame)
        {
            _plateType = plateType;
            _ridgeBlock = ridgeBlock;
            _doc = doc;
        }

        /// <summary>
        /// For each adjacent pair, a perpendicular real pitch on one segment sets the other
        /// segment's shared end: the next segment's left end when the current one is perpendicular,
        /// and the current segment's right end when the next one is. A pair can get both ends set.
        /// Lists with fewer than two segments do nothing, and an exception ends the loop with
        /// earlier pairs already set.
        /// </summary>
        public void FillPlanesHorInPerpendicularToRidge<T>(List<T> segments, bool rotateBySlope) where T : ProfileSegment
        {
            try
            {
                // The frame's bottom-to-top vector goes to every GetRealPitch call along with
                // rotateBySlope.
                var ridgeSlopeVect = dic.CommonWallFrameInfo.FrameV.BottomToTop;
                for (int i = 0; i < segments.Count - 1; i++)
                {
                    var currentSegment = segments[i];
                    var nextSegment = segments[i + 1];

                    var connectingFlange = 0d;

                    // Fill next segment
                    if (ProfileSegment.CurrentPitchIsPerpendicular(currentSegment.GetRealPitch(rotateBySlope, ridgeSlopeVect)))
                    {
                        // For the next segment's left end, the flag passed to GetMiterPlane is
                        // false at a 90 degree pitch and true otherwise.
                        if (MitterByParameters.IsAngle90(currentSegment.GetRealPitch(rotateBySlope, ridgeSlopeVect),
                            _plateType == StudType.TopStud))
                        {
                            nextSegment.LeftLengthen = GetMiterPlane(nextSegment, FrameSide.Left, false, out connectingFlange);
                            nextSegment.StartFlange = connectingFlange;
                            nextSegment.StartFlangeType = StartFlangeType.External;
                        }
                        else
                        {
                            nextSegment.LeftLengthen = GetMiterPlane(nextSegment, FrameSide.Left, true, out connectingFlange);
                            nextSegment.StartFlange = connectingFlange;
                            nextSegment.StartFlangeType = StartFlangeType.External;
                        }
                    }

                    // Fill current segment
                    if (ProfileSegment.CurrentPitchIsPerpendicular(nextSegment.GetRealPitch(rotateBySlope, ridgeSlopeVect)))
                    {
                        // For the current segment's right end the flag is the reverse: true at a
                        // 90 degree pitch and false otherwise.
                        if (MitterByParameters.IsAngle90(nextSegment.GetRealPitch(rotateBySlope, ridgeSlopeVect),
                            _plateType == StudType.TopStud))
                        {
                            currentSegment.RightLengthen = GetMiterPlane(currentSegment, FrameSide.Right, true, out connectingFlange);
                            currentSegment.EndFlange = connectingFlange;
                            currentSegment.EndFlangeType = StartFlangeType.External;
                        }
                        else
                        {
                            currentSegment.RightLengthen = GetMiterPlane(currentSegment, FrameSide.Right, false, out connectingFlange);
                            currentSegment.EndFlange = connectingFlange;
                            currentSegment.EndFlangeType = StartFlangeType.External;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a plane whose normal is the frame's left-to-right vector. It passes through the
        /// segment's start point for the left side or its end point for the right, moved along the
        /// chosen ridge direction by half the connected elements' side width. If the try block
        /// fails, the plane keeps the end point and offset reached so far, at worst the plain end
        /// point and 0.
        /// </summary>
        protected EndLengthen GetMiterPlane<T>(T segment, FrameSide miterSide, 
            bool isHorProfileConnectingToVertRidgeOnHigerRidgePoint, out double connectedRidgeElementFlange) where T : ProfileSegment
        {
            connectedRidgeElementFlange = 0d;
            var customOffsetSetting = 0d;
            var PlateV = dic.CommonWallFrameInfo.FrameV.LeftToRight;
            var endPoint = GetProfileEndPointOrigin(segment, miterSide);
            try
            {
                var connectedElementsWidth = GetConnectedSteppedRidgeElementsSideWidth(
                    isHorProfileConnectingToVertRidgeOnHigerRidgePoint, out var hasLowerRidgeElements, out var hasHigherRidgeElements);
                connectedRidgeElementFlange = connectedElementsWidth;
                var vectorToRidge = GetVectorToRidge(segment, miterSide, isHorProfileConnectingToVertRidgeOnHigerRidgePoint,
                    hasLowerRidgeElements, hasHigherRidgeElements);
                // The conversion turns the half width, measured along PlateV, into the step length
                // along vectorToRidge. A zero vector leaves the point where it is.
                endPoint += vectorToRidge * (connectedElementsWidth / 2).ConvertDistanceInSrcVectorToDistanceInDestVector(PlateV, vectorToRidge);
                // Worked example: a side width of 0.4 gives an offset of 0.2. The offset becomes 0
                // when the direction has zero length, and -0.2 when IsVectorPointingToSide reports
                // the direction on PlateV's side.
                customOffsetSetting = connectedElementsWidth / 2;
                if (vectorToRidge.IsZeroLength())
                {
                    customOffsetSetting = 0;
                }
                if (vectorToRidge.IsVectorPointingToSide(PlateV, 0d))
                {
                    customOffsetSetting = -customOffsetSetting;
                }
            }
            catch { }
            var lengthen = new EndLengthen(PlateV, endPoint);
            lengthen.Settings = new AdditionalSerializableSettingsBase();
            // The signed offset is written under the shared key even when it is 0, so the setting
            // is always present on planes built here.
            lengthen.Settings.SetSerializedSetting(SteppedRidgeOffsetFromProfileEndPoint, customOffsetSetting);
            connectedRidgeElementFlange = 0d;
            return lengthen;
        }

        /// <summary>
        /// Left selects the curve's start point and right its end point. This matches how the fill
        /// loop pairs a left end with the next segment's start.
        /// </summary>
        private XYZ GetProfileEndPointOrigin<T>(T segment, FrameSide miterSide) where T : ProfileSegment
        {
            if (miterSide == FrameSide.Left)
            {
                return segment.ProfileCurve.GetStartPoint();
            }
            else
            {
                return segment.ProfileCurve.GetEndPoint();
            }
        }

        /// <summary>
        /// Chooses the move direction. With the higher-point flag, the plate block must have
        /// exactly one beam to move toward the lower ridge, and otherwise there is no move. Without
        /// the flag, both ridge sides having elements moves toward the higher ridge, and the lower
        /// side alone needs one beam to move toward the lower ridge. The higher side alone moves
        /// toward the higher ridge. No elements, or an exception, gives XYZ.Zero.
        /// </summary>
        private XYZ GetVectorToRidge<T>(T segment, FrameSide miterSide, 
            bool isHorProfileConnectingToVertRidgeOnHigerRidgePoint, bool lowerRidgeHasElements, bool higherRidgeHasElements) where T : ProfileSegment
        {
            try
            {
                // Beam count in the block definition of this segment's plate setting for the
                // current plate type.
                var platesRidgeElementsCount = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, dic, _plateType)
                                .Block.Definition.GetTotalBeamCount();
                if (isHorProfileConnectingToVertRidgeOnHigerRidgePoint)
                {
                    if (platesRidgeElementsCount == 1)
                    {
                        return GetVectorToLowerRidge(segment, miterSide);
                    }
                    return XYZ.Zero;
                }
                if (lowerRidgeHasElements)
                {
                    if (higherRidgeHasElements)
                    {
                        return GetVectorToHigherRidge(segment, miterSide);
                    }
                    if (platesRidgeElementsCount == 1)
                    {
                        return GetVectorToLowerRidge(segment, miterSide);
                    }
                    return XYZ.Zero;
                }
                if (higherRidgeHasElements)
                {
                    return GetVectorToHigherRidge(segment, miterSide);
                }
            }
            catch { }
            return XYZ.Zero;
        }

        /// <summary>
        /// For a left end this is the curve vector, and for a right end its negation.
        /// </summary>
        private static XYZ GetVectorToLowerRidge<T>(T segment, FrameSide miterSide) where T : ProfileSegment
        {
            if (miterSide == FrameSide.Left)
            {
                return segment.ProfileCurve.GetVector();
            }
            return segment.ProfileCurve.GetVector().Negate();
        }

        /// <summary>
        /// The opposite of GetVectorToLowerRidge for the same side: the negated curve vector at a
        /// left end and the curve vector at a right end.
        /// </summary>
        private static XYZ GetVectorToHigherRidge<T>(T segment, FrameSide miterSide) where T : ProfileSegment
        {
            if (miterSide == FrameSide.Left)
            {
                return segment.ProfileCurve.GetVector().Negate();
            }
            return segment.ProfileCurve.GetVector();
        }

        /// <summary>
        /// Finds the first ridge join item with a positive count on the needed side and returns its
        /// side width for the current layer width. The two out flags report which sides have such
        /// items. Nothing found, or an exception, returns 0.
        /// </summary>
        double GetConnectedSteppedRidgeElementsSideWidth(bool isHorProfileConnectingToVertRidgeOnHigerRidgePoint,
            out bool lowerRidgeHasElements, out bool higherRidgeHasElements)
        {
            var res = 0d;
            lowerRidgeHasElements = false;
            higherRidgeHasElements = false;
            try
            {
                CustomJoinItemWithType ridgeItem;
                // With the higher-point flag only the higher side is searched, and
                // lowerRidgeHasElements stays false.
                if (isHorProfileConnectingToVertRidgeOnHigerRidgePoint)
                {
                    ridgeItem = _ridgeBlock.Block.Definition.Items.FirstOrDefault(x =>
                    {
                        if (x?.JoinItemDefinition?.Count > 0)
                        {
                            return x.JoinItemDefinition.Position.IsRidgeHigherSide();
                        }
                        return false;
                    });
                    higherRidgeHasElements = ridgeItem != null;
                }
                else
                {
                    // The higher side is preferred. The lower side supplies the width only when no
                    // higher-side item exists.
                    ridgeItem = _ridgeBlock.Block.Definition.Items.FirstOrDefault(x =>
                    {
                        if (x?.JoinItemDefinition?.Count > 0)
                        {
                            return x.JoinItemDefinition.Position.IsRidgeHigherSide();
                        }
                        return false;
                    });
                    higherRidgeHasElements = ridgeItem != null;
                    if (ridgeItem == null)
                    {
                        ridgeItem = _ridgeBlock.Block.Definition.Items.FirstOrDefault(x =>
                        {
                            if (x?.JoinItemDefinition?.Count > 0)
                            {
                                return x.JoinItemDefinition.Position.IsRidgeLowerSide();
                            }
                            return false;
                        });
                        lowerRidgeHasElements = ridgeItem != null;
                    }
                    else
                    {
                        // A higher-side item was found, so the lower side is only checked for
                        // existence and does not change the chosen item.
                        lowerRidgeHasElements = _ridgeBlock.Block.Definition.Items.FirstOrDefault(x =>
                        {
                            if (x?.JoinItemDefinition?.Count > 0)
                            {
                                return x.JoinItemDefinition.Position.IsRidgeLowerSide();
                            }
                            return false;
                        }) != null;
                    }
                }
                if (ridgeItem != null)
                {
                    res = ridgeItem.GetItemSideWidth(_doc, dic.GetCurrentLayerWidth());
                }
            }
            catch { }
            return res;
        }

        /// <summary>
        /// Key under which GetMiterPlane stores the signed offset in EndLengthen.Settings.
        /// </summary>
        public static string SteppedRidgeOffsetFromProfileEndPoint = "SteppedRidgeOffsetFromProfileEndPoint";
    }
}
