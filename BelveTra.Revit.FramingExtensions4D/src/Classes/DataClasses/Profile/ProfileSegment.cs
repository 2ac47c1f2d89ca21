/*
 * One segment of a frame's top or bottom profile. Its curve, side, UID, number, node UIDs and
 * splits are XML-serialized. The many XmlIgnore working values (lengthens, pitches, slopes,
 * flanges, joins, cut flags) are filled during plate updates. UpdateInfo copies that working state
 * from another segment and keeps this segment's identity unless told to take it too. Node lookups
 * use a search function from the caller. Beam queries go through the ProfileCurve, and most
 * members catch exceptions and return null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VJoin;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// Lets XmlSerializer recognise lists of the top and bottom segment subclasses when this type
    /// is serialized.
    /// </summary>
    [XmlInclude(typeof(List<TopProfileSegment>))]
    [XmlInclude(typeof(List<BottomProfileSegment>))]
    public class ProfileSegment : AdditionalSettingsBase, IProfileCurve
    {
        private ProfileCurve _curve;


        private ProfileCurve _originalCounterClockwiseProfileCurve;
        public bool PlaceUncutSegment { get; set; }
        /// <summary>
        /// Another segment object kept alongside this one; UpdateInfo copies the reference, not the
        /// segment.
        /// </summary>
        public ProfileSegment UnCutSegment { get; set; }



        /// <summary>
        /// Per-end lengthen and plane data; UpdateInfo copies all five from the source segment.
        /// </summary>
        [XmlIgnore] public EndLengthen LeftLengthen;
        [XmlIgnore] public EndLengthen RightLengthen;
        [XmlIgnore] public EndLengthen LeftHalfPlane;
        [XmlIgnore] public EndLengthen RightHalfPlane;
        [XmlIgnore] public EndLengthen CurveFacePlane;
        [XmlIgnore] public double LengthenAnalyticalLines1 { get; set; }
        [XmlIgnore] public double LengthenAnalyticalLines0 { get; set; }

        [XmlIgnore] public bool StartIsCuttedByOpening;
        [XmlIgnore] public bool EndIsCuttedByOpening;
        /// <summary>
        /// Created with the segment, so both are not null until reassigned; UpdateInfo replaces
        /// VJoinData with a new copy built from the source.
        /// </summary>
        [XmlIgnore] public DoubleVJoinData VJoinData = new();
        [XmlIgnore] public LengthenPlatesNearSideCutOpening SideCutOpeningConnection = new();

        [XmlIgnore] public bool IsEndLeft { get; set; }
        [XmlIgnore] public bool IsEndRight { get; set; }

        [XmlIgnore] public bool IsTConnectionStart { get; set; }
        [XmlIgnore] public bool IsTConnectionEnd { get; set; }

        [XmlIgnore] public double SlopeP0 { get; set; }
        [XmlIgnore] public double SlopeP1 { get; set; }
        [XmlIgnore] public double SlopeP0onZPlane { get; set; }
        [XmlIgnore] public double SlopeP1onZPlane { get; set; }

        /// <summary>
        /// Flange markers start at -99 and are copied as they stand by UpdateInfo.
        /// </summary>
        [XmlIgnore] public double StartIsCuttedFlange = -99d;
        [XmlIgnore] public double EndIsCuttedByFlange = -99d;

        [XmlIgnore] public FamilyInstance JoinsToOnStart { get; set; }
        [XmlIgnore] public FamilyInstance JoinsToOnEnd { get; set; }

        [XmlIgnore] public double Angle { get; set; }
        [XmlIgnore] public double RoofSlope { get; set; }

        [XmlIgnore] public double StartEndAngle { get; set; }

        [XmlIgnore] public double StartFlange { get; set; } = -99d;
        [XmlIgnore] public StartFlangeType StartFlangeType = StartFlangeType.Default;
        [XmlIgnore] public double EndFlange { get; set; } = -99d;
        [XmlIgnore] public StartFlangeType EndFlangeType = StartFlangeType.Default;

        [XmlIgnore] public string TMP_TAG = "";


        /// <summary>
        /// Identity and node links are serialized, unlike the working values above; UpdateInfo
        /// changes them only when canChangeProfileNodes is true.
        /// </summary>
        public string UID { get; set; }
        public FrameSide Side { get; set; }
        public string LeftNodeUID { get; set; }
        public string RightNodeUID { get; set; }


        /// <summary>
        /// Pitch in radians, used when plates rotate by slope; PitchOnZPlane is used otherwise.
        /// </summary>
        [XmlIgnore] public double Pitch { get; set; }

        [XmlIgnore] public double PitchOnZPlane { get; set; }

        /// <summary>
        /// True when the pitch is about 90 or 270 degrees, as DoubleUtilities judges it.
        /// </summary>
        public static bool CurrentPitchIsPerpendicular(double pitch)
        {
            return DoubleUtilities.Is90Or270AnglePlusOrMinus(pitch);
        }

        /// <summary>
        /// Checks the absolute value against 0, π and 2π within tolerance. For example, -π gives
        /// true and π/2 gives false.
        /// </summary>
        public static bool CurrentPitchIsColinear(double pitch)
        {
            try
            {
                pitch = Math.Abs(pitch);

                if (DoubleUtilities.IsDoublesEqual(pitch, Math.PI) || DoubleUtilities.IsDoublesEqual(pitch, Math.PI * 2) || DoubleUtilities.IsDoublesEqual(pitch, 0)) return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Pitch of beam, depends on rotateBySlope
        /// </summary>
        /// <param name="rotateBySlope">Pitch will be calculated with slope of wall, if rotateBySlope = true</param>
        public double GetRealPitch(bool rotateBySlope, XYZ bottomToTopDirection)
        {
            // Starts from Pitch, or from PitchOnZPlane when rotateBySlope is false.
            var pitch = Pitch;

            if (!rotateBySlope) pitch = PitchOnZPlane;

            try
            {
                // Folds angles above π back, so 3π/2 becomes π/2 and the magnitude never exceeds
                // π.
                if (pitch > Math.PI) pitch = Math.PI * 2 - pitch;

                // If the curve or direction is null, the exception is caught and the folded,
                // unsigned pitch is returned.
                var startV = ProfileCurve.GetVector();
                var dot = startV.DotProduct(bottomToTopDirection);

                // The sign stays positive only when the segment has a component along
                // bottom-to-top. A dot of 0.5 keeps the pitch, while -0.3 or 0 negates it.
                if (DoubleUtilities.IsDoublesEqual(dot, 0))
                {
                    pitch = -pitch;
                }
                else if (ProfileCurve != null && dot < 0) pitch = -pitch;
            }
            catch
            {
            }

            return pitch;
        }

        public ProfileCurve ProfileCurve
        {
            get => _curve;
            set => _curve = value;
        }

        [XmlIgnore] public double Length { get; set; }
        public int Number { get; set; }

        [XmlIgnore] public double LengthDrop { get; set; }


        /// <summary>
        /// Info about splits on the segment
        /// </summary>
        public SegmentSplits Splits { get; set; }

        /// <summary>
        /// Looks up the node by LeftNodeUID through the caller's search; a null search or one that
        /// throws gives null.
        /// </summary>
        public ProfileNode GetLeftNode(Func<string, ProfileNode> topNodeSearch)
        {
            try
            {
                if(topNodeSearch != null)
                {
                    return topNodeSearch(LeftNodeUID);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Same as GetLeftNode, but uses RightNodeUID.
        /// </summary>
        public ProfileNode GetRightNode(Func<string, ProfileNode> topNodeSearch)
        {
            try
            {
                if (topNodeSearch != null)
                {
                    return topNodeSearch(RightNodeUID);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Copies all working values from the source so this segment can take its computed state; a
        /// null source leaves this segment unchanged.
        /// </summary>
        public void UpdateInfo(ProfileSegment updateFromSegment, bool canChangeProfileNodes = false)
        {
            if (updateFromSegment != null)
            {
                LeftLengthen = updateFromSegment.LeftLengthen;
                RightLengthen = updateFromSegment.RightLengthen;
                CurveFacePlane = updateFromSegment.CurveFacePlane;
                LeftHalfPlane = updateFromSegment.LeftHalfPlane;
                RightHalfPlane = updateFromSegment.RightHalfPlane;
                Length = updateFromSegment.Length;
                Pitch = updateFromSegment.Pitch;
                PitchOnZPlane = updateFromSegment.PitchOnZPlane;
                StartEndAngle = updateFromSegment.StartEndAngle;
                RoofSlope = updateFromSegment.RoofSlope;

                UnCutSegment = updateFromSegment.UnCutSegment;
                PlaceUncutSegment = updateFromSegment.PlaceUncutSegment;
                VJoinData = new DoubleVJoinData(updateFromSegment.VJoinData);
                StartIsCuttedByOpening = updateFromSegment.StartIsCuttedByOpening;
                EndIsCuttedByOpening = updateFromSegment.EndIsCuttedByOpening;

                StartIsCuttedFlange = updateFromSegment.StartIsCuttedFlange;
                EndIsCuttedByFlange = updateFromSegment.EndIsCuttedByFlange;
                LengthenAnalyticalLines0 = updateFromSegment.LengthenAnalyticalLines0;
                LengthenAnalyticalLines1 = updateFromSegment.LengthenAnalyticalLines1;

                SlopeP0 = updateFromSegment.SlopeP0;
                SlopeP1 = updateFromSegment.SlopeP1;
                SlopeP0onZPlane = updateFromSegment.SlopeP0onZPlane;
                SlopeP1onZPlane = updateFromSegment.SlopeP1onZPlane;
                IsEndLeft = updateFromSegment.IsEndLeft;
                IsEndRight = updateFromSegment.IsEndRight;
                IsTConnectionStart = updateFromSegment.IsTConnectionStart;
                IsTConnectionEnd = updateFromSegment.IsTConnectionEnd;

                StartFlange = updateFromSegment.StartFlange;
                EndFlange = updateFromSegment.EndFlange;
                StartFlangeType = updateFromSegment.StartFlangeType;
                EndFlangeType = updateFromSegment.EndFlangeType;
                JoinsToOnEnd = updateFromSegment.JoinsToOnEnd;
                JoinsToOnStart = updateFromSegment.JoinsToOnStart;

                // Side, UID and node links move only on request, so by default the segment keeps
                // its place in the profile.
                if (canChangeProfileNodes)
                {
                    Side = updateFromSegment.Side;
                    UID = updateFromSegment.UID;
                    LeftNodeUID = updateFromSegment.LeftNodeUID;
                    RightNodeUID = updateFromSegment.RightNodeUID;
                }

                // Both segments need a ProfileCurve here. This segment's ProfileCurve object is
                // kept and only its curve is set from the source.
                ProfileCurve.SetCurve(updateFromSegment.ProfileCurve.GetCurve());

                if(updateFromSegment.AdditionalSettings != null)
                {
                    try
                    {
                        // A new dictionary means later key changes on one segment do not reach the
                        // other, but the values are shared. If the copy fails, the old settings
                        // stay.
                        AdditionalSettings = new Dictionary<string, object>(updateFromSegment.AdditionalSettings);
                    }
                    catch {
                    }
                }

                // Settings is taken by reference, not copied.
                Settings = updateFromSegment.Settings;
            }
        }

        /// <summary>
        /// Creates Splits on first use, even if splitInfo is null. Only TJoin splits are added, at
        /// most one for each TJoinnerUID; other reasons are ignored.
        /// </summary>
        public void AddSplit(SegmentSplitInfo splitInfo)
        {
            try
            {
                if (Splits == null) Splits = new SegmentSplits();

                if(splitInfo != null)
                {
                    if(splitInfo.SplitReason == SplitReasons.TJoin)
                    {
                        // Compares the string forms of the joiner UIDs. Errors, such as a split
                        // without that setting, are caught and nothing is added.
                        if (!Splits.Splits.Any(x => x.Settings[SettingsConstants.TJoinnerUID].ToString() == splitInfo.Settings[SettingsConstants.TJoinnerUID].ToString())) Splits.Splits.Add(splitInfo);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// False when there is no curve or the curve query throws.
        /// </summary>
        internal bool HasBeams(Document doc)
        {
            try
            {
               if(ProfileCurve != null) return ProfileCurve.HasBeams(doc);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Returns an empty list when there is no curve; exceptions from the curve are not caught
        /// here.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc)
        {
            if (ProfileCurve != null) return ProfileCurve.GetAllBeams(doc, true);

            return new List<FamilyInstance>();
        }

        /// <summary>
        /// Does nothing when there is no curve.
        /// </summary>
        public void RemoveAllBeams(Document doc)
        {
            if (ProfileCurve != null) ProfileCurve.RemoveAllBeams(doc);
        }
    }
}
