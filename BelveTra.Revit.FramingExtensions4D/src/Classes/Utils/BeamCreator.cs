/*
 * Creates structural framing instances on a curve and level, then writes the Revit parameters that
 * shape each member: justification, section rotation, end cut slopes, flanges, tf, offsets,
 * extensions, plate counts, lengthen values and join state. CreateBeam inserts the instance and
 * sets the reference level before the end elevations, because the elevations are stored relative
 * to it. It then resets cached slope and plate values. SetRoofSlope finds the top and bottom plate
 * segments of a TotalFrame and routes each through the slope helpers. Those compute signed angles
 * from the frame's left-to-right and bottom-to-top vectors, find the element met at that beam end
 * and write its end data. Shared static switches and global settings turn whole steps off or
 * choose which parameter takes a value, and many setters swallow exceptions so a failed write
 * leaves the old value.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Utilities;
using BelveTra.Geometry;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.ElementUtils;
using CreateElementUtils = BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using static BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.TotalFrame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class BeamCreator
    {
        /// <summary>
        /// When false, CreateBeam regenerates the document right after the level and location curve
        /// are set and before the end elevations are written. With the default true that
        /// regeneration is skipped.
        /// </summary>
        public static bool OPTIMIZING = true;
        /// <summary>
        /// Read only by SetTopSlope and SetBottomSlope. Together with their useNewDetection
        /// argument it enables the facing-based sign rule. When either is false, the flip or
        /// minus-sign fallback sets the slope instead.
        /// </summary>
        private static bool NewDetectionOfTopBottomCutSlopes = true;
        /// <summary>
        /// Gates DisallowJoinsRotate and AllowJoinsRotate. With the default false both calls do
        /// nothing, so joins stay as they are while rotation helpers run.
        /// </summary>
        public static bool DisalowJoinsBeforeRotate = false;

        /// <summary>
        /// When true, GetSlope keeps the angle measured in the element's own direction even for
        /// rotateBySlope false, instead of switching to the angle in plan.
        /// </summary>
        public static bool AlwaysGetSlopeOnFramePlane = false;
        /// <summary>
        /// Read only by SetRotatedParametersSpecialCase180. With the default false that method
        /// writes the 90-degree and external/internal flags but leaves the 180 flag unchanged.
        /// </summary>
        public static bool SetRotate180ParameterFromCustomJoins = false;

        /// <summary>
        /// Resolves the profile curve to its first beam and defers to the FamilyInstance overload.
        /// A curve that yields no beam passes null on; the inner overload then fails inside its own
        /// try and returns 0. Any exception here also gives 0.
        /// </summary>
        public static double GetFaceOrCutOffset(ProfileCurve pfJoinsTo, Document doc, XYZ vecToBeam)
        {
            try
            {
                var joinsTo = pfJoinsTo.GetAllBeams(doc, true).FirstOrDefault();

                return GetFaceOrCutOffset(joinsTo, vecToBeam);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Chooses which offset of the joined member applies. A vector to the beam on the member's
        /// facing side gives the cut offset; otherwise it gives the face offset. Both fall back to
        /// half of B when their parameter is zero, so with B = 0.2 and both parameters zero either
        /// side gives 0.1.
        /// </summary>
        public static double GetFaceOrCutOffset(FamilyInstance beam, XYZ vecToBeam)
        {
            try
            {
                if (IsJoiningToCutOffsetSide(beam, vecToBeam))
                {
                    return GetCutOffset(beam);
                }
                return GetFaceOffset(beam);
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Returns the joined member's B when the constructed line meets the plane through the
        /// origin normal to its facing, and H otherwise. A null beam or any exception returns 0.
        /// </summary>
        public static double GetFlange(FamilyInstance beam, XYZ vecToBeam)
        {
            try
            {
                if (beam != null)
                {
                    var plane = PlaneUtils.NewPlane(beam.FacingOrientation, XYZ.Zero);
                    var vec = new XYZ(1, 0, 0);
                    var line = LineUtils.NewLineBound(vec + vecToBeam.Negate() * 9999, vecToBeam + vecToBeam * 9999);
                    // LinePlaneIntersection returning null is the only path to H; any intersection
                    // point, wherever it lies, gives B.
                    var intersection = IntersectionUtils.LinePlaneIntersection(plane, line);
                    if (intersection != null)
                    {
                        return beam.GetB();
                    }
                    return beam.GetH();
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// A strictly positive dot product means the vector points to the facing side. A
        /// perpendicular vector gives 0 and counts as not on the cut-offset side. For example,
        /// vecToBeam (1,0,0) with facing (0,1,0) returns false.
        /// </summary>
        public static bool IsJoiningToCutOffsetSide(FamilyInstance beam, XYZ vecToBeam)
        {
            return vecToBeam.DotProduct(beam.FacingOrientation) > 0;
        }

        /// <summary>
        /// Places one framing instance of type fs on level l and applies baseline parameters in a
        /// fixed order: reference level, curve, end elevations, stud link, centring, cache reset,
        /// optional rotation and extension. When creation returns null, all parameter steps are
        /// skipped but the join and regeneration steps still run, and null is returned.
        /// </summary>
        public static FamilyInstance CreateBeam(CreateBeamSettings settings, string wallUID, Document doc, FamilySymbol fs, Level l,
            Curve curve, bool disallowJoins, bool isProfileBeam = false,
            string openingUID = "", bool setExtended = false)
        {
            // Read here, but nothing below uses it; rotation comes from the settings passed to the
            // rotation helpers.
            var rotate180FacingLeftToRight = settings.RotateFacingLeftToRight;
            // Stays null if the creation utility returns no instance; everything inside the later
            // null check depends on it.
            FamilyInstance fi = null;

            // Elements created for an opening skip the direction test and always take the first
            // insert branch.
            var isVerticalOrHorizontal = true;
            // A UID made only of whitespace counts as no opening, so such elements still go
            // through the vertical test.
            if (string.IsNullOrWhiteSpace(openingUID))
            {
                // The curve counts as vertical when both ends share X and Y within 0.01. Any other
                // curve takes the top/bottom-plate insert branch.
                if (Math.Abs(curve.GetEndPoint(0).X - curve.GetEndPoint(1).X) < 0.01 &&
                    Math.Abs(curve.GetEndPoint(0).Y - curve.GetEndPoint(1).Y) < 0.01)
                {
                    //vertical element
                }
                else
                {
                    isVerticalOrHorizontal = false;
                }
            }

            // The branch only chooses which insert flag applies. Both branches call the same two
            // creation overloads, point-based or curve-based.
            if (isVerticalOrHorizontal)
            {
                if (GLOBAL_SETTINGS.USE_KIRIL_INSERT_METHOD)
                {
                    // In this mode the instance is placed at the start point only. The full curve
                    // is assigned afterwards, once the reference level is set.
                    fi = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, curve.GetEndPoint(0),
                      fs, l, GLOBAL_SETTINGS.STRUCTURAL_TYPE);
                }
                else
                {
                    // Curve insertion places the element along the full curve in one step, so no
                    // curve is assigned again after the level is set.
                    fi = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, curve,
                        fs, l, GLOBAL_SETTINGS.STRUCTURAL_TYPE);
                }
            }
            else
            {
                // Non-vertical curves, such as top and bottom plates, follow their own insert
                // flag, so the two kinds of member can use different insert modes.
                if (GLOBAL_SETTINGS.USE_KIRILL_INSERT_METHOD_TOP_BOTTOM)
                {
                    fi = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, curve.GetEndPoint(0),
                      fs, l, GLOBAL_SETTINGS.STRUCTURAL_TYPE);
                }
                else
                {
                    fi = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, curve,
                        fs, l, GLOBAL_SETTINGS.STRUCTURAL_TYPE);
                }
            }

            if (fi != null)
            {
                // The reference level must be set before the end elevations, because those
                // elevations are offsets from this level.
                SetReferenceLevel(fi, l);

                // This tests the insert flag of the branch that created the element, so any
                // point-inserted instance is given its curve here.
                if (isVerticalOrHorizontal ? GLOBAL_SETTINGS.USE_KIRIL_INSERT_METHOD : GLOBAL_SETTINGS.USE_KIRILL_INSERT_METHOD_TOP_BOTTOM)
                {
                    (fi.Location as LocationCurve).Curve = curve;
                }

                // Regenerating here lets the level and curve changes settle in the model before
                // the elevation parameters are written. The OPTIMIZING switch removes this cost.
                if (!OPTIMIZING)
                {
                    DocumentRefreshUtils.RegenerateDocument(fi.Document);
                }

                // End elevations are stored relative to the level. For example, a curve end at Z =
                // 10 on a level at 8 gives an offset of 2.
                SetReferenceLevelOffsets(fi, l, curve);

                // Persists wallUID and openingUID on the instance. An empty openingUID is stored
                // as passed, for members that do not belong to an opening.
                StudInfo.PersistOn(fi, wallUID, openingUID);
                // SetZJustification reads the current section rotation, which is still unchanged
                // here. The 90-degree step below calls SetSectionRotationParameter, and that
                // applies Z justification again after rotating.
                SetCenterParameters(fi, settings.ZJusztification);
                // This resets roof slope, FM start/end and siding number to zero or false, so a
                // new instance never keeps values from a previous element.
                FixCachedParameterValues(fi);
                // Only profile beams in wall frames get the 90-degree section rotation at
                // creation.
                if (isProfileBeam && GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    // No frame direction is passed, so vertical members here also take the pi/2
                    // section rotation branch rather than the rotation against the frame
                    // direction.
                    Set90DegreeRotationForBeam(fi, settings);
                }

                // setExtended defaults to false, so both ends of a new instance are left not
                // extended unless the caller asks otherwise.
                SetExtended(fi, setExtended);
            }

            // A null instance is still passed on here; DisallowJoins checks for null itself.
            if (disallowJoins)
            {
                DisallowJoins(fi);
            }

            var v2023 = GLOBAL_STATE.IS_VERSION_2023_OR_GREATHER;
            // On 2023 and later the document is regenerated after each creation unless
            // regeneration optimization is switched on.
            if (v2023)
            {
                if(!GLOBAL_SETTINGS.OPTIMIZATION_REGENERATE)
                {
                    DocumentRefreshUtils.RegenerateDocument(doc);
                }
            }

            // Callers must handle a null result. It means creation failed, and no parameters were
            // written.
            return fi;
        }

        /// <summary>
        /// Gives a new instance a known baseline for slope and plate-count parameters before any
        /// join data is applied.
        /// </summary>
        private static void FixCachedParameterValues(FamilyInstance beam)
        {
            // Roof slope is zeroed first. The FM start and end calls below also reset the FM
            // numbers and extend distances, because a null frame keeps their plate count at 0.
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROOF_SLOPE, 0);
            // With a null frame the plate count stays 0, so the number and extend-distance
            // parameters are reset as well.
            SetFmEnd(beam, false, null, null);
            SetFmStart(beam, false, null, null);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SIDING_NUMBER, 0);
        }

        /// <summary>
        /// Sets both ends to the same extended state. It does nothing when the optimization setting
        /// disables it, when the beam is null, or when the beam has no extension utility; errors
        /// are swallowed.
        /// </summary>
        public static void SetExtended(FamilyInstance beam, bool extended)
        {
            try
            {
                if (!GLOBAL_SETTINGS.OPTIMIZATION_DISABLE_SET_EXTENDED)
                {
                    if (beam?.ExtensionUtility != null)
                    {
                        // Each end is compared before it is written, so unchanged ends do not
                        // cause a model change.
                        if (beam.ExtensionUtility.get_Extended(0) != extended)
                        {
                            beam.ExtensionUtility.set_Extended(0, extended);
                        }
                        if (beam.ExtensionUtility.get_Extended(1) != extended)
                        {
                            beam.ExtensionUtility.set_Extended(1, extended);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Single-end version with the same guards. end is 0 for the start and 1 for the end, as
        /// the Revit extension utility expects.
        /// </summary>
        public static void SetExtended(FamilyInstance beam, int end, bool extended)
        {
            try
            {
                if (!GLOBAL_SETTINGS.OPTIMIZATION_DISABLE_SET_EXTENDED)
                {
                    if (beam?.ExtensionUtility != null)
                    {
                        if (beam.ExtensionUtility.get_Extended(end) != extended)
                        {
                            beam.ExtensionUtility.set_Extended(end, extended);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes both end elevations as offsets from the level. An exception from either lookup or
        /// write is swallowed. The start is written before the end, so a failure on the end leaves
        /// only the start updated.
        /// </summary>
        private static void SetReferenceLevelOffsets(FamilyInstance beam, Level beamLevel, Curve curve)
        {
            try
            {
                // Start and end elevations are set separately, so sloped curves keep their end
                // heights.
                var startElevation = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
                var endElevation = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);

                // Both the curve Z and ProjectElevation are in project coordinates. For example,
                // end points at Z 10 and 12 on a level at 8 give offsets 2 and 4, which keeps a
                // sloped member sloped.
                startElevation.Set(curve.GetEndPoint(0).Z - beamLevel.ProjectElevation);
                endElevation.Set(curve.GetEndPoint(1).Z - beamLevel.ProjectElevation);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing for a null beam or level, or when the reference level parameter is missing
        /// or read-only. Errors are swallowed, so a failed write leaves the old level in place.
        /// </summary>
        public static void SetReferenceLevel(Element beam, Level level)
        {
            try
            {
                if (beam != null && level != null)
                {
                    var referenceLevelParameter = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);

                    if (referenceLevelParameter != null && !referenceLevelParameter.IsReadOnly)
                    {
                        // The value is written only when it differs, which avoids a needless model
                        // change.
                        if (referenceLevelParameter.AsElementId() != level.Id)
                        {
                            referenceLevelParameter.SetParameterValue(level.Id);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies centring, optional extension and the analytical flag in that order. For a wood
        /// frame with enableAnalytical null the requested value is true.
        /// SetAnalyticalModelParameter still forces false when the element has its disable flag
        /// set.
        /// </summary>
        public static void SetCenterAndOtherCommonParameters(this Element element, CreateBeamSettings settings, bool? setExtended = null, bool? enableAnalytical = null)
        {
            SetCenterParameters(element, settings.ZJusztification);
            if (setExtended != null)
            {
                // A null setExtended leaves the extension state untouched.
                SetExtended(element as FamilyInstance, setExtended.Value);
            }
            // Analytical model defaults to on for wood frames and off otherwise, unless
            // enableAnalytical overrides it.
            bool analyticalPar = settings.FrameType == DataClasses.DefaultConfig.Config.ConfigurationType.Wood;

            if (enableAnalytical != null)
                analyticalPar = enableAnalytical.Value;

            SetAnalyticalModelParameter(element, analyticalPar);
        }

        /// <summary>
        /// Writes the fixed justification set and zero offsets unless the optimization setting
        /// disables it. An exception stops at the failing write and leaves the later ones
        /// unwritten, including Z justification and Z offset.
        /// </summary>
        public static void SetCenterParameters(Element el, ZJustification zJustificationSetting)
        {
            try
            {
                if (!GLOBAL_SETTINGS.OPTIMIZATION_DISABLE_CENTER_PARAMETRS)
                {
                    // The fixed justification values centre the section on the location line. Only
                    // Z justification comes from settings.
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.BEAM_V_JUSTIFICATION, 1);
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.BEAM_H_JUSTIFICATION, 0);
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.YZ_JUSTIFICATION, 0);
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.Y_JUSTIFICATION, 2);
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.Y_OFFSET_VALUE, 0);
                    // Z justification is set after the Y values because the Z choice depends on
                    // the current section rotation.
                    SetZJustification(el, zJustificationSetting);                                                              // yerticall where beam will locate
                    // The Z offset is zeroed last, after the Z justification value it is measured
                    // from has been set.
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.Z_OFFSET_VALUE, 0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only an exact +pi rotation selects value 3. A rotation of -pi fails the comparison and
        /// gets 0, because, unlike Is180OrMinus180SectionRotation, the value is not made absolute
        /// first. Without the top-justification flag the enum value is cast to int and written.
        /// </summary>
        private static void SetZJustification(Element el, ZJustification zJustificationSetting)
        {
            // With top justification, a section rotated by pi uses value 3 instead of 0, so the
            // beam stays on the same face after the flip.
            if (HostObjectProfileInLayer.IS_TOP_JUSTIFICATION)
            {
                if (GetSectionRotation(el).IsDoublesEqual(Math.PI))
                {
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.Z_JUSTIFICATION, 3);
                }
                else
                {
                    FramingParameterUtils.SetParameterValue(el, BuiltInParameter.Z_JUSTIFICATION, 0);
                }
            }
            else
            {
                FramingParameterUtils.SetParameterValue(el, BuiltInParameter.Z_JUSTIFICATION, (int)zJustificationSetting);// yerticall where beam will locate
            }
        }

        /// <summary>
        /// Combines the lock parameter with Revit's pin state. Either one alone makes the beam
        /// count as locked; a null beam is not pinned.
        /// </summary>
        internal static bool IsBeamLocked(this Element beam)
        {
            // A beam counts as locked either through its lock parameter or because it is pinned.
            return FramingParameterUtils.GetParameterValueAsBooleanNotNullable(beam, GLOBAL_PARAMETERS.LOCK_POSITION) || beam?.Pinned == true;
        }

        /// <summary>
        /// Does nothing for null or non-FamilyInstance elements. A vertical curve within Revit's
        /// almost-equal tolerance of +Z or -Z is treated as vertical; every other direction takes
        /// the section rotation.
        /// </summary>
        public static void Set90DegreeRotationForBeam(Element el, CreateBeamSettings settings, XYZ frameDirection = null)
        {
            if (el != null && el is FamilyInstance)
            {
                var fi = el as FamilyInstance;
                // The vertical test uses the location curve's own direction, so a stud drawn
                // downward is recognised through the negated basis check.
                var curve = LocationUtils.GetLocationCurveCurve(fi);
                var vecOfCurve = VectorUtils.GetVectorOfCurve(curve);

                // Vertical members cannot be turned by section rotation alone when a frame
                // direction is given, so they are rotated against that direction. Pointing down
                // uses the negated direction.
                if ((vecOfCurve.IsAlmostEqualTo(XYZ.BasisZ) ||
                    vecOfCurve.IsAlmostEqualTo(XYZ.BasisZ.Negate())) &&
                    frameDirection != null)
                {

                    if (vecOfCurve.IsAlmostEqualTo(XYZ.BasisZ))
                    {
                        // RotateBeamRevit turns the instance itself using the settings. The choice
                        // between frameDirection and its negation depends only on which way the
                        // curve points.
                        CommonTypeInfoBase.RotateBeamRevit(settings, fi, frameDirection);
                    }
                    else
                    {
                        CommonTypeInfoBase.RotateBeamRevit(settings, fi, frameDirection.Negate());
                    }
                }
                else
                {
                    // Non-vertical members, and vertical ones without a frame direction, get a
                    // section rotation of pi/2.
                    SetSectionRotationParameter(fi, (Math.PI / 2), settings);
                }
            }
        }

        /// <summary>
        /// Sets pi/2 on any FamilyInstance without the vertical test, so vertical members also get
        /// the section rotation value.
        /// </summary>
        public static void Set90DegreeRotationForBeamNoChecking(Element el, CreateBeamSettings settings)
        {
            if (el != null && el is FamilyInstance)
            {
                SetSectionRotationParameter(el, (Math.PI / 2), settings);
            }
        }
        /// <summary>
        /// Same guard as the pi/2 version but writes -pi/2. Z justification is reapplied through
        /// SetSectionRotationParameter.
        /// </summary>
        public static void SetMinus90DegreeRotationForBeam(Element el, CreateBeamSettings settings)
        {
            if (el != null && el is FamilyInstance)
            {
                SetSectionRotationParameter(el, -(Math.PI / 2), settings);
            }
        }

        public static void Set0DegreeRotationForBeam(Element el, CreateBeamSettings settings)
        {
            // This checks el, not fi. A non-FamilyInstance element reaches GetLocationCurveCurve
            // with null, and that call's exception is not caught here.
            var fi = el as FamilyInstance;
            if (el != null)
            {
                var curve = LocationUtils.GetLocationCurveCurve(fi);
                var vecOfCurve = VectorUtils.GetVectorOfCurve(curve);
                // Vertical members are left as they are; their default rotation is already 0 in
                // the XZ view.
                if ((vecOfCurve.IsAlmostEqualTo(XYZ.BasisZ) ||
                   vecOfCurve.IsAlmostEqualTo(XYZ.BasisZ.Negate())))
                {
                    //nothing to do bcz default is "0" and we look from "XZ" view
                }
                else
                {
                    SetSectionRotationParameter(fi, 0, settings);
                }
            }
        }

        /// <summary>
        /// The value is written to the bend direction angle parameter, in radians. The whole call
        /// is skipped by its optimization setting. If the rotation write throws, Z justification is
        /// not reapplied.
        /// </summary>
        public static void SetSectionRotationParameter(Element fi, double value, CreateBeamSettings settings)
        {
            if (!GLOBAL_SETTINGS.OPTIMIZATION_DISABLE_SECTION_ROTATION_PARAMETER)
            {
                try
                {
                    // Changing the rotation can move the section's upper/lower centring, so Z
                    // justification is applied again right after.
                    FramingParameterUtils.SetParameterValue(fi, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, value);
                    //d1+d2 need to set up again after changing centered of upper/lower side(but center should be default)
                    SetZJustification(fi, settings.ZJusztification);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shared by the flip toggle, the 180 check and SetZJustification, so all three read the
        /// same bend direction angle.
        /// </summary>
        public static double GetSectionRotation(Element element)
        {
            return element.GetParameterValueAsDoubleNotNullable(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
        }

        public static void FlipRotationForBeamByParameter(Element el, CreateBeamSettings settings)
        {
            // Toggles the rotation between 0 and pi. If reading the current rotation fails, it
            // falls back to setting pi.
            try
            {
                if (GetSectionRotation(el).IsDoublesEqual(Math.PI))
                {
                    // Set0DegreeRotationForBeam leaves vertical members untouched, and so does
                    // Set180DegreeRotationForBeam, so flipping a vertical member changes nothing.
                    Set0DegreeRotationForBeam(el, settings);
                }
                else
                {
                    Set180DegreeRotationForBeam(el, settings);
                }
            }
            catch
            {
                Set180DegreeRotationForBeam(el, settings);
            }
        }

        public static bool Is180OrMinus180SectionRotation(Element el)
        {
            // Both +pi and -pi count as 180 degrees.
            return Math.Abs(GetSectionRotation(el)).IsDoublesEqual(Math.PI);
        }

        /// <summary>
        /// Only non-vertical FamilyInstances get pi. Null or other elements are ignored, and
        /// vertical ones keep their current rotation.
        /// </summary>
        public static void Set180DegreeRotationForBeam(Element el, CreateBeamSettings settings)
        {
            if (el != null && el is FamilyInstance)
            {
                var fi = el as FamilyInstance;
                var curve = LocationUtils.GetLocationCurveCurve(fi);
                var vecOfCurve = VectorUtils.GetVectorOfCurve(curve);
                if ((vecOfCurve.IsAlmostEqualTo(XYZ.BasisZ) ||
                    vecOfCurve.IsAlmostEqualTo(XYZ.BasisZ.Negate())))
                {
                    //nothing to do bcz default is "0" and we look from "XZ" view
                }
                else
                {
                    SetSectionRotationParameter(el, Math.PI, settings);
                }
            }
        }

        /// <summary>
        /// The top branch writes even an unchanged value. The bottom branch reads first to avoid a
        /// needless write. Both write to the same roof slope parameter.
        /// </summary>
        internal static double SetAngle(Element beam, double roofAngle, bool bottom = false)
        {
            try
            {
                // For the top end the value is always written. For the bottom end it is written
                // only when it differs from the stored value.
                if (!bottom)
                {
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROOF_SLOPE, roofAngle);
                }
                else
                {
                    var setValue = FramingParameterUtils.GetParameterValueAsDoubleNotNullable(beam, GLOBAL_PARAMETERS.ROOF_SLOPE);
                    if (!setValue.IsDoublesEqual(roofAngle))
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROOF_SLOPE, roofAngle);
                    }
                }
            }
            catch
            {
            }

            // Returns the requested angle even when writing it failed.
            return roofAngle;
        }

        /// <summary>
        /// Takes the slope from the element's own location curve through GetSlope(Element). There,
        /// arcs use their tangent projected on the frame plane, and rotateBySlope defaults to true.
        /// </summary>
        public static void SetSlope(Element element, FrameVectors fv)
        {
            FramingParameterUtils.SetParameterValue(element, GLOBAL_PARAMETERS.ROOF_SLOPE,
            GetSlope(element, fv));
        }

        /// <summary>
        /// Takes the bottom and top UIDs from the vertical segment and defers to the main overload.
        /// A null segment throws, and the catch leaves every parameter unchanged.
        /// </summary>
        internal static void SetRoofSlope(this Element beam, VerticalFrameSegment segment, TotalFrame frame, ExtendEndsData extendEndsSettings,
          bool attacesToBottom, bool attachesToTop = true, ProfileSegment externalElementConnectingOnTop = null,
            ProfileSegment externalElementConnectingOnBottom = null,
            bool setTopBottomSlopeWithMinusSign = false,
            bool miterEnds = false, bool useNewDetection = true)
        {
            try
            {
                SetRoofSlope(beam, frame, extendEndsSettings, attacesToBottom, segment.BottomUID, attachesToTop, segment.TopUID, externalElementConnectingOnTop, externalElementConnectingOnBottom, setTopBottomSlopeWithMinusSign, miterEnds, useNewDetection);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resolves the top and bottom plate segments, writes the attached roof slope and per-end
        /// cut data for each one found, then writes the FM flags and counts. The top is handled
        /// before the bottom, and the FM writes come last so they use the segments actually
        /// resolved.
        /// </summary>
        internal static void SetRoofSlope(Element beam, TotalFrame frame, ExtendEndsData extendEndsSettings,
          bool attacesToBottom, string bottomUid, bool attachesToTop = true, string topUid = "",
            ProfileSegment externalElementConnectingOnTop = null,
            ProfileSegment externalElementConnectingOnBottom = null,
            bool setTopBottomSlopeWithMinusSign = false,
            bool miterEnds = false, bool useNewDetection = true)
        {
            try
            {
                // A null setting falls back to the default extend-ends data.
                if (extendEndsSettings == null)
                {
                    extendEndsSettings = ExtendEndsData.GetDefault();
                }

                ProfileSegment joinsToTop = null;
                ProfileSegment joinsToBottom = null;

                var attachedToBottomPlateOrTop = false;
                if (attachesToTop)
                {
                    joinsToTop = frame.SearchTopProfileSegment(topUid);

                    // An external top element overrides the segment found by UID, even when the
                    // search found one.
                    if (externalElementConnectingOnTop != null)
                    {
                        joinsToTop = externalElementConnectingOnTop;
                    }

                    if (joinsToTop != null)
                    {
                        // The attached roof slope is written for the top segment first. If both
                        // ends attach, the bottom call below overwrites the same parameter.
                        SetAttachedRoofSlope(beam, joinsToTop, frame, true);
                        // The extend-end setting governs the top because the top plate meets the
                        // beam at its end point; the bottom branch uses the extend-start setting.
                        SetTopSlopeMetal(beam, joinsToTop, frame, extendEndsSettings.ExtendEnd, setTopBottomSlopeWithMinusSign, miterEnds, useNewDetection);

                        // Set only in this top branch. It drives FM End below, so a bottom-only
                        // attachment leaves FM End false.
                        attachedToBottomPlateOrTop = true;
                    }
                }

                var attachedToBottomPlate = false;
                if (attacesToBottom)
                {
                    joinsToBottom = frame.SearchBottomProfileSegment(bottomUid);
                    if (externalElementConnectingOnBottom != null)
                    {
                        joinsToBottom = externalElementConnectingOnBottom;
                    }
                    if (joinsToBottom != null)
                    {
                        // isVerticalAttachingToRoof is passed as true, so a bottom segment of type
                        // BottomProfileSegment writes to Floor Slope rather than the second roof
                        // slope.
                        SetAttachedRoofSlope(beam, joinsToBottom, frame, true);
                        SetBottomSlopeMetal(beam, joinsToBottom, frame, extendEndsSettings.ExtendStart, setTopBottomSlopeWithMinusSign, miterEnds, useNewDetection);
                        attachedToBottomPlate = true;
                    }
                }

                // FM end/start are always written. Without an attached segment they become false
                // with a plate count of 0.
                SetFmEnd(beam, attachedToBottomPlateOrTop, frame, joinsToTop);
                SetFmStart(beam, attachedToBottomPlate, frame, joinsToBottom);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the FM start flag, then the bottom plate count and the extend distance from the
        /// last connectable plate centre. With 2 bottom plates and value false, the number and
        /// distance are 0. Adding setCorrectPlateCount true keeps the number 2 and looks up the
        /// real distance.
        /// </summary>
        public static void SetFmStart(Element beam, bool value, TotalFrame frame,
            ProfileSegment connectedPlateSegment, bool setCorrectPlateCount = false)
        {
            // The flag is written outside the try, so it is set even when counting the plates
            // later fails.
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.FM_START, value);

            try
            {
                int plateCount = 0;
                if (frame != null)
                {
                    // connectedPlateSegment is passed as is. A null segment is left to
                    // GetBottomPlateCount, and an exception there skips both the number and
                    // distance writes.
                    plateCount = PlateFrameExtensionUtils.GetBottomPlateCount(frame, connectedPlateSegment);
                }

                // A false flag forces the count to 0 unless setCorrectPlateCount asks to keep the
                // real count. This is used for plates, which record counts on both ends.
                if (!value && !setCorrectPlateCount)
                {
                    plateCount = 0;
                }

                SetFmStartNumber(beam, plateCount);

                double extendDistance = 0;
                // The extend distance is looked up only when plates are counted; otherwise it is
                // reset to 0.
                if (plateCount != 0)
                {
                    // A nonzero count can only come from the frame branch above, so frame is not
                    // null when the distance is looked up.
                    extendDistance = PlateFrameExtensionUtils.GetBottomPlateExtendDistanceFromLastConnectableCenterToBottom(frame, connectedPlateSegment);
                }

                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ExtendStartDistance, extendDistance);
            }
            catch
            {
            }
        }

        private static void SetFmStartNumber(Element beam, int bottomPlateCount)
        {
            FramingParameterUtils.SetParameterValue(beam, "FM Start Number", bottomPlateCount);
        }

        /// <summary>
        /// Writes the real bottom plate count without the flag logic. frame must be usable here,
        /// since nothing catches a failure.
        /// </summary>
        public static void SetFmStartNumber(Element beam, TotalFrame frame, ProfileSegment connectedPlateSegment)
        {
            SetFmStartNumber(beam, PlateFrameExtensionUtils.GetBottomPlateCount(frame, connectedPlateSegment));
        }

        /// <summary>
        /// Mirror of SetFmStart for the top plates and the end parameters. The flag is written
        /// before the try, and the count and distance only after a frame is given.
        /// </summary>
        public static void SetFmEnd(Element beam, bool value, TotalFrame frame,
            ProfileSegment connectedPlateSegment, bool setCorrectPlateCount = false)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.FM_END, value);
            try
            {
                int plateCount = 0;
                // Unlike the start version, the zeroing for a false flag happens only when a frame
                // is given. With no frame the count is 0 anyway.
                if (frame != null)
                {
                    plateCount = PlateFrameExtensionUtils.GetTopPlateCount(frame, connectedPlateSegment);
                    if (!value && !setCorrectPlateCount)
                    {
                        plateCount = 0;
                    }
                }

                SetFmEndNumber(beam, plateCount);

                double extendDistance = 0;
                if (plateCount != 0)
                {
                    // As with the start, a nonzero count implies a frame was given, so the
                    // distance lookup has a frame to work with.
                    extendDistance = PlateFrameExtensionUtils.GetTopPlateExtendDistanceFromLastConnectableCenterToTop(frame, connectedPlateSegment);
                }

                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ExtendEndDistance, extendDistance);
            }
            catch
            {
            }
        }

        private static void SetFmEndNumber(Element beam, int topPlateCount)
        {
            FramingParameterUtils.SetParameterValue(beam, "FM End Number", topPlateCount);
        }

        /// <summary>
        /// Writes the real top plate count directly. There is no flag check and no exception
        /// handling here.
        /// </summary>
        public static void SetFmEndNumber(Element beam, TotalFrame frame, ProfileSegment connectedPlateSegment)
        {
            SetFmEndNumber(beam, PlateFrameExtensionUtils.GetTopPlateCount(frame, connectedPlateSegment));
        }

        /// <summary>
        /// Picks top or bottom react settings by the segment's runtime type, then writes the
        /// segment's roof slope either to the second roof slope or to Floor Slope, or 0 when the
        /// wall function is not enabled. For example, an interior wall, a bottom segment and
        /// bottom-interior react on write Floor Slope equal to the segment slope.
        /// </summary>
        internal static void SetAttachedRoofSlope(Element beam, ProfileSegment segment, TotalFrame frame,
            bool isVerticalAttachingToRoof)
        {
            try
            {
                if (segment != null)
                {
                    var isOk = true;
                    // Top segments react to the "top is attached" settings. Bottom segments
                    // replace these with the "bottom is attached" settings below.
                    var attachingWallExteriorExtend = frame.CommonWallFrameInfo.WallTypeFunction == WallFunction.Exterior &&
                        frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostTopIsAttachedExteriorWall;
                    var attachingWallExteriorIntend = frame.CommonWallFrameInfo.WallTypeFunction == WallFunction.Interior &&
                       frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostTopIsAttachedInteriorWall;

                    // Only the runtime type BottomProfileSegment switches to the bottom settings.
                    // Any other segment type keeps the top settings chosen above.
                    if (segment is BottomProfileSegment)
                    {
                        attachingWallExteriorExtend = frame.CommonWallFrameInfo.WallTypeFunction == WallFunction.Exterior &&
                            frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostBottomIsAttachedExteriorWall;
                        attachingWallExteriorIntend = frame.CommonWallFrameInfo.WallTypeFunction == WallFunction.Interior &&
                       frame.CommonWallFrameInfo.ToolsSettings.ReactIfFrameHostBottomIsAttachedInteriorWall;

                        // isOk marks a bottom segment. For vertical members the slope then goes to
                        // "Floor Slope" instead of roof slope 2.
                        isOk = false;
                    }

                    // A wall function other than exterior or interior leaves both flags false, so
                    // the parameter is written as 0.
                    bool attachingWallToRoof = attachingWallExteriorExtend || attachingWallExteriorIntend;

                    // Top segments always write to the second roof slope. Only bottom segments
                    // with isVerticalAttachingToRoof true switch to Floor Slope.
                    var parameter = GLOBAL_PARAMETERS.ROOF_SLOPE2;
                    if (!isOk && isVerticalAttachingToRoof)
                    {
                        parameter = "Floor Slope";
                    }

                    // The segment's roof slope is used only when the wall function matches an
                    // enabled react setting; otherwise the parameter is written as 0.
                    if (attachingWallToRoof)
                    {
                        FramingParameterUtils.SetParameterValue(beam, parameter, segment.RoofSlope);
                    }
                    else
                    {
                        FramingParameterUtils.SetParameterValue(beam, parameter, 0);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes everything for the beam's top end from a top plate segment: face cut angle, cut
        /// slope, extended state, tf, offsets, extension and top flange. Exceptions stop the
        /// sequence at the failing step, leaving the later values unchanged.
        /// </summary>
        private static void SetTopSlopeMetal(Element beam, ProfileSegment joinsToTop, TotalFrame frame,
            ExtendEndType extendEndType, bool setTopBottomSlopeWithMinusSign = false, bool miterEnds = false, bool useNewDetection = true)
        {
            try
            {
                if (joinsToTop != null)
                {
                    // Face slope and top slope must be computed before the end connection data,
                    // because both read the same rotate-by-slope decision.
                    var rotateBySlope = frame.IsTopRotateBySlope(joinsToTop);
                    SetSlopeToTopFace(beam, frame, joinsToTop, rotateBySlope);
                    // The cut slope uses the plate segment's curve direction and the frame
                    // vectors. Its sign comes from the beam's facing or flip state inside
                    // SetTopSlope.
                    SetTopSlope(beam, joinsToTop.ProfileCurve.GetVector(), frame.CommonWallFrameInfo.FrameV, rotateBySlope, setTopBottomSlopeWithMinusSign, miterEnds, useNewDetection);

                    // The connecting element is found at the beam's end point (index 1), since the
                    // top plate joins the end.
                    var connectsToElement = TrimmerConnectionAnalyzer.GetConnectsToElement(beam.Document, joinsToTop, beam.GetLocationCurveCurve().GetEndPoint(1));
                    // connectsToElement may be null. With null, the offset, cut offset and
                    // extension setters below each write 0, because their calculations return 0
                    // for a missing member.
                    BeamEndExtendService.SetEndExtended(beam, connectsToElement, extendEndType, frame.CommonWallFrameInfo.FrameV.Normal);
                    SetEndTF(beam, connectsToElement);
                    SetEndOffset(beam, connectsToElement);
                    SetEndCutOffset(beam, connectsToElement);
                    SetEndExtension(beam, connectsToElement);
                    // The top flange comes from the last connectable element of the top plate, not
                    // from connectsToElement, so its value can differ from the member used for the
                    // offsets.
                    SetTopFlange(beam, PlateFrameExtensionUtils.GetLastConnectableElementFlangeTopPlate(frame, joinsToTop, beam?.Document, true));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the top cut slope from a connected element rather than a plate segment. A null
        /// element does nothing. rotateBySlope follows the frame's top or bottom setting when the
        /// element is classed as a top or bottom stud, and defaults to true otherwise.
        /// </summary>
        public static void SetTopSlopeFromElementOnTop(Element beam, Element connectsToElement, TotalFrame frame,
            FrameVectorBase fv, bool makeDirectionLeftToRight = false,
            bool setTopBottomSlopeWithMinusSign = false)
        {
            if (connectsToElement != null)
            {
                var curve = connectsToElement.GetLocationCurveCurve();
                var vecOfCurve = VectorUtils.GetVectorOfCurve(curve);

                // For example, a curve running right-to-left is negated so the slope is measured
                // in the frame's left-to-right sense.
                if (makeDirectionLeftToRight && !VectorUtils.IsVectorPointingToSide(vecOfCurve, fv.LeftToRight))
                {
                    vecOfCurve = vecOfCurve.Negate();
                }

                var rotateBySlope = GetRotateBySlopeByElement(connectsToElement, frame);

                if (curve is Arc)
                {
                    // For arcs, the in-plane tangent is applied first. It is then overwritten by
                    // the unprojected vector in the call below.
                    SetTopSlope(beam, vecOfCurve
                        .GetVectorOnPlane(PlaneUtils.NewPlane(fv.Normal, XYZ.Zero)), fv, true, setTopBottomSlopeWithMinusSign);
                }

                // For arcs this second write uses the raw tangent and the element's own
                // rotateBySlope, so its values are the ones that remain.
                SetTopSlope(beam, vecOfCurve, fv, rotateBySlope, setTopBottomSlopeWithMinusSign);
            }
        }

        /// <summary>
        /// Computes the slope angle and the Z-plane angle, picks their sign by the new detection or
        /// the fallback rule, writes them, and then writes the end rim slope. The beam is expected
        /// to be a FamilyInstance, since facing is read through a cast. A null vector writes 0 for
        /// both the top slope and the rim slope.
        /// </summary>
        public static void SetTopSlope(this Element beam, XYZ vecOfElement, FrameVectorBase fv,
          bool rotateBySlope = true, bool setTopBottomSlopeWithMinusSign = false,
            bool miterEnds = false, bool useNewDetection = true)
        {
            if (vecOfElement != null)
            {
                // GetSlope returns 0 on failure, so a bad frame vector gives a square cut instead
                // of an exception.
                double angle = GetSlope(vecOfElement, fv, rotateBySlope);
                double angleOnZPlane = GetSlopeOnZPlane(vecOfElement, fv, rotateBySlope);

                bool detected = false;

                try
                {
                    // The new detection gives the slope a sign from the angle between
                    // left-to-right and the connected element, measured around the beam's facing.
                    // Above pi/2 the slope is positive; otherwise it is negative.
                    if (NewDetectionOfTopBottomCutSlopes && useNewDetection)
                    {
                        // Any exception inside this block, such as one from a non-FamilyInstance
                        // beam, is caught and the fallback path runs.
                        var facing = (beam as FamilyInstance).FacingOrientation;

                        // When facing is parallel to left-to-right, the angle around facing is
                        // undefined, so the sign falls back to the flip/minus-sign rule below.
                        if (!VectorUtils.IsVectorsEqualAnySide(facing, fv.LeftToRight))
                        {
                            // AngleOnPlaneTo gives the counterclockwise angle around facing, from
                            // 0 up to 2pi. For example, 2.0 radians makes both slopes positive and
                            // 1.0 radian makes them negative.
                            var angleToElement = fv.LeftToRight.AngleOnPlaneTo(vecOfElement, facing);

                            // Exactly pi/2 is not more than pi/2, so a perpendicular connected
                            // element gets the negative sign.
                            if (DoubleUtilities.IsMoreAndNotEqual(angleToElement, Math.PI / 2))
                            {
                                angle = Math.Abs(angle);
                                angleOnZPlane = Math.Abs(angleOnZPlane);
                            }
                            else
                            {
                                angle = -Math.Abs(angle);
                                angleOnZPlane = -Math.Abs(angleOnZPlane);
                            }

                            SetTopSlope(beam, angle, angleOnZPlane);
                            detected = true;
                        }
                    }
                }
                catch
                {
                }

                if (!detected)
                {
                    // A flipped facing, or an explicit request, inverts both slopes so the cut
                    // follows the mirrored section.
                    if (setTopBottomSlopeWithMinusSign || (beam as FamilyInstance).IsFacingFliped())
                    {
                        angle = -angle;
                        angleOnZPlane = -angleOnZPlane;
                    }

                    if (miterEnds)
                    {
                        // The miter is applied only in the fallback path, not to slopes from the
                        // new detection.
                        angle = GetMiterSlopeWithVertical(angle);
                    }

                    // Writes the fallback result, with the miter already applied when miterEnds is
                    // set.
                    SetTopSlope(beam, angle, angleOnZPlane);
                }
                // The rim slope is written from the element's own slope angle, whichever path set
                // the cut slope.
                SetEndRimSlope(beam, vecOfElement.SlopeAngle());
            }
            else
            {
                // No Z-plane angle is passed, so the Z-plane end slope parameter keeps its
                // previous value.
                SetTopSlope(beam, 0);
                SetEndRimSlope(beam, 0);
            }
        }

        /// <summary>
        /// SetParameterValue returns false when the top slope could not be written, and only then
        /// is the end-2 fallback used. A null angleOnZPlane leaves the Z-plane parameter untouched.
        /// </summary>
        public static void SetTopSlope(this Element beam, double angle, double? angleOnZPlane = null)
        {
            // Families without a top-slope parameter get the end-2 slope instead. There, -pi/2 is
            // stored as +pi/2.
            if (!FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_TOP, angle))
            {
                if (DoubleUtilities.IsDoublesEqual(angle, -(Math.PI / 2)))
                    angle = -angle;
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_END2, angle);
            }

            // The Z-plane slope is only written for floor/roof frames.
            if (angleOnZPlane != null && GLOBAL_STATE.IsFloorRoof())
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_END_ON_Z_PLANE, angleOnZPlane.Value);
            }
        }

        public static void SetEndOffset(Element beam, FamilyInstance joinsTo, bool setZerosIfNoConnectingElement = false)
        {
            try
            {
                // The flag is always forced to true, so the offset is always written. With no
                // joined element, CalculateEndOffset yields 0 and the parameter is reset.
                setZerosIfNoConnectingElement = true;
                // The non-short-circuit | still evaluates both sides; the result is the same as
                // ||.
                if (joinsTo != null | setZerosIfNoConnectingElement)
                {
                    // CalculateEndOffset uses the beam direction as is for the plain offset. The
                    // cut-offset version negates it, so the face/cut choice flips for the same
                    // joined member.
                    var offset = CalculateEndOffset(beam, joinsTo);

                    SetEndOffset(beam, offset);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The cut offset passes true, so the beam direction is negated before the facing-side
        /// test. When the plain end offset uses the face offset, this one uses the cut offset.
        /// </summary>
        public static void SetEndCutOffset(Element beam, FamilyInstance joinsTo, bool setZerosIfNoConnectingElement = false)
        {
            try
            {
                setZerosIfNoConnectingElement = true;
                if (joinsTo != null | setZerosIfNoConnectingElement)
                {
                    var offset = CalculateEndOffset(beam, joinsTo, true);

                    SetEndCutOffset(beam, offset);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Start counterpart of SetEndOffset. The offset is written even without a joined member,
        /// and then it is 0.
        /// </summary>
        public static void SetStartOffset(Element beam, FamilyInstance joinsTo, bool setZerosIfNoConnectingElement = false)
        {
            try
            {
                setZerosIfNoConnectingElement = true;
                if (joinsTo != null | setZerosIfNoConnectingElement)
                {
                    var offset = CalculateStartOffset(beam, joinsTo);

                    SetStartOffset(beam, offset);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Start counterpart of SetEndCutOffset, likewise always written and 0 without a joined
        /// member.
        /// </summary>
        public static void SetStartCutOffset(Element beam, FamilyInstance joinsTo, bool setZerosIfNoConnectingElement = false)
        {
            try
            {
                setZerosIfNoConnectingElement = true;
                if (joinsTo != null | setZerosIfNoConnectingElement)
                {
                    var offset = CalculateStartOffset(beam, joinsTo, true);

                    SetStartCutOffset(beam, offset);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns 0 when the beam direction cannot be read or the calculation throws.
        /// </summary>
        public static double CalculateStartOffset(Element beam, FamilyInstance joinsTo, bool calcualteCutOffset = false)
        {
            try
            {
                var vecOfBeam = beam.GetVectorOfElementLocationLine();
                // The start offset looks backwards along the beam, and the start cut offset looks
                // forwards. The end versions below use the opposite signs.
                if (!calcualteCutOffset)
                {
                    vecOfBeam = vecOfBeam.Negate();
                }

                var startEndOffset = CalculateStartEndOffset(beam, joinsTo, vecOfBeam);

                return startEndOffset;
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// For example, take a beam along +X and a joined member facing +X that does not meet its H
        /// side. The end offset tests +X, gets a positive dot product and uses the face offset. The
        /// start offset tests -X and uses the cut offset.
        /// </summary>
        public static double CalculateEndOffset(Element beam, FamilyInstance joinsTo, bool calculateCutOffset = false)
        {
            try
            {
                var vecOfBeam = beam.GetVectorOfElementLocationLine();
                if (calculateCutOffset)
                {
                    vecOfBeam = vecOfBeam.Negate();
                }

                var startEndOffset = CalculateStartEndOffset(beam, joinsTo, vecOfBeam);

                return startEndOffset;
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 for a null joined member or on any error. Otherwise it returns half of H for
        /// H-side connections, or the face or cut offset chosen by which side of the member's
        /// facing the vector points to.
        /// </summary>
        public static double CalculateStartEndOffset(Element beam, FamilyInstance joinsTo, XYZ vecToBeam)
        {
            var offset = 0.0;
            try
            {
                if (joinsTo != null)
                {
                    // When the beam meets the H side of the joined member, the offset is half of
                    // H. Otherwise it depends on which face it approaches.
                    var isConnectingToHSide = IsConnectingToHSide(beam as FamilyInstance, joinsTo);
                    if (!isConnectingToHSide)
                    {
                        var isJoiningToCutOffsetSide = IsJoiningToCutOffsetSide(joinsTo, vecToBeam);
                        // The face offset is used here when approaching from the cut-offset side,
                        // which is the inverse of GetFaceOrCutOffset above.
                        if (isJoiningToCutOffsetSide)
                        {
                            offset = GetFaceOffset(joinsTo);
                        }
                        else
                        {
                            offset = GetCutOffset(joinsTo);
                        }
                    }
                    else
                    {
                        // For example, a joined member with H = 0.3 gives an offset of 0.15.
                        offset = joinsTo.GetH() / 2;
                    }
                }
            }
            catch
            {
            }

            return offset;
        }

        /// <summary>
        /// Returns false when either argument is null or the comparison throws.
        /// </summary>
        public static bool IsConnectingToBSide(FamilyInstance beam, XYZ connectingVecToBeam)
        {
            var isBSide = false;

            try
            {
                if (beam != null && connectingVecToBeam != null)
                {
                    // Matches facing in either direction, so a beam facing against the vector also
                    // counts as the B side.
                    isBSide = VectorUtils.IsVectorsEqualAnySide(beam.FacingOrientation, connectingVecToBeam);
                }
            }
            catch
            {
            }
            return isBSide;
        }

        private static void SetEndOffset(Element beam, double offset)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.END_OFFSET, offset);
            }
            catch
            {
            }
        }

        private static void SetEndCutOffset(Element beam, double offset)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.END_CUT_OFFSET, offset);
            }
            catch
            {
            }
        }

        public static void SetStartOffset(Element beam, double offset)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.START_OFFSET, offset);
            }
            catch
            {
            }
        }

        public static void SetOffset(Element beam, double offset)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.OFFSET, offset);
            }
            catch
            {
            }
        }

        private static void SetStartCutOffset(Element beam, double offset)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.START_CUT_OFFSET, offset);
            }
            catch
            {
            }
        }

        /// <summary>
        /// For example, with face offset 0.1 and tf 0.01, approaching from the facing side gives
        /// 0.09 and the other side gives -0.1. An H-side connection with H = 0.3 gives 0.15. A null
        /// joined member or an error gives 0.
        /// </summary>
        public static double GetStartEndExtension(FamilyInstance joinsTo, XYZ vecToBeam, Element beam)
        {
            try
            {
                if (joinsTo != null)
                {
                    double extension = 0.0;
                    // tf is read before the H-side test, so a failing tf read returns 0 even for
                    // an H-side connection.
                    var tf = FramingBeamUtils.GetTF(joinsTo);

                    var isConnectingToHSide = IsConnectingToHSide(beam as FamilyInstance, joinsTo);
                    // H-side connections extend by half H, whatever the direction.
                    if (isConnectingToHSide)
                    {
                        return joinsTo.GetH() / 2;
                    }

                    extension = GetFaceOffset(joinsTo);
                    // Approaching from the facing side, the extension is the face offset minus the
                    // flange thickness tf. From the other side, it is the negative face offset.
                    if (vecToBeam.DotProduct(joinsTo.FacingOrientation).IsMoreOrEqual(0))
                    {
                        return extension - tf;
                    }

                    return -extension;
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Extension method on Element, so any joined element can be read. The raw parameter is
        /// used unless it is zero.
        /// </summary>
        public static double GetFaceOffset(this Element joinsTo)
        {
            var v = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(joinsTo, GLOBAL_PARAMETERS.FACE_OFFSET);
            // A zero face offset parameter falls back to half of B. For example, B = 0.2 gives
            // 0.1.
            if (v.IsZero())
            {
                v = joinsTo.GetB() / 2;
            }
            return v;
        }

        public static double GetCutOffset(Element joinsTo)
        {
            var v = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(joinsTo, GLOBAL_PARAMETERS.CUT_OFFSET);
            // A zero cut offset falls back to half of B, as for the face offset.
            if (v.IsZero())
            {
                v = joinsTo.GetB() / 2;
            }
            return v;
        }

        private static double GetVy(Element joinsTo)
        {
            return FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(joinsTo, "vy");
        }

        /// <summary>
        /// Uses the beam direction as is, so the facing-side test in GetStartEndExtension compares
        /// the beam's own direction with the joined member's facing. Without a joined member it
        /// writes 0.
        /// </summary>
        public static void SetEndExtension(Element beam, FamilyInstance joinsTo,
            bool setZerosIfNoConnectingElement = false)
        {
            try
            {
                setZerosIfNoConnectingElement = true;
                if (joinsTo != null | setZerosIfNoConnectingElement)
                {
                    var vec = beam.GetVectorOfElementLocationLine();
                    var extension = GetStartEndExtension(joinsTo, vec, beam);

                    SetEndExtension(beam, extension);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Negates the beam direction for the start end; otherwise the same as SetEndExtension,
        /// including writing 0 when there is no joined member.
        /// </summary>
        public static void SetStartExtension(Element beam, FamilyInstance joinsTo,
            bool setZerosIfNoConnectingElement = false)
        {
            try
            {
                setZerosIfNoConnectingElement = true;
                if (joinsTo != null | setZerosIfNoConnectingElement)
                {
                    var vec = beam.GetVectorOfElementLocationLine().Negate();
                    var extension = GetStartEndExtension(joinsTo, vec, beam);

                    SetStartExtension(beam, extension);
                }
            }
            catch
            {
            }
        }

        public static void SetEndExtension(Element beam, double extension)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.END_EXTENSION, extension);
            }
            catch
            {
            }
        }

        public static void SetStartExtension(Element beam, double extension)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.START_EXTENSION, extension);
            }
            catch
            {
            }
        }

        /// <summary>
        /// When the end-flange fallback is used, setMinusFlange is false, so the value is stored
        /// positive.
        /// </summary>
        public static void SetTopFlange(Element beam, double connectedElementsB)
        {
            // Families without a top-flange parameter store the value as the end flange.
            if (!FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.TOP_FLANGE, connectedElementsB))
            {
                SetEndFlange(beam, connectedElementsB, false);
            }
        }

        /// <summary>
        /// Writes everything for the beam's start end from a bottom plate segment. After the
        /// extended state, the order is flange, tf, offset, cut offset and extension; the top
        /// version writes its flange last.
        /// </summary>
        private static void SetBottomSlopeMetal(Element beam, ProfileSegment joinsToBottom, TotalFrame frame,
            ExtendEndType extendEndType, bool setTopBottomSlopeWithMinusSign = false, bool miterEnds = false, bool useNewDetection = true)
        {
            try
            {
                // The segment is copied so that GetConnectsToBeamOnBottom can swap in an uncut
                // segment. The flange is then read from the segment actually connected.
                var joinsToBottomTmp = joinsToBottom;
                if (joinsToBottomTmp != null)
                {
                    // rotateBySlope is read from the original segment, before
                    // GetConnectsToBeamOnBottom may swap in an uncut segment.
                    var rotateBySlope = frame.IsBottomRotateBySlope(joinsToBottom);
                    SetSlopeToBottomFace(beam, frame, joinsToBottomTmp, rotateBySlope);
                    SetBottomSlope(beam, joinsToBottomTmp.ProfileCurve.GetVector(), frame.CommonWallFrameInfo.FrameV, rotateBySlope, setTopBottomSlopeWithMinusSign, miterEnds, useNewDetection);

                    // Start data is taken from start point 0, since the bottom plate joins the
                    // beam's start.
                    var connectsToBeamOnBottom = GetConnectsToBeamOnBottom(beam, frame, ref joinsToBottomTmp);
                    BeamEndExtendService.SetStartExtended(beam, connectsToBeamOnBottom, extendEndType, frame.CommonWallFrameInfo.FrameV.Normal);
                    // The flange lookup gets the segment that may have been swapped, so it matches
                    // the element the start data below is taken from.
                    SetBottomFlange(beam, BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(frame, beam.Document, joinsToBottomTmp, true));

                    SetStartTF(beam, connectsToBeamOnBottom);
                    SetStartOffset(beam, connectsToBeamOnBottom);
                    SetStartCutOffset(beam, connectsToBeamOnBottom);
                    SetStartExtension(beam, connectsToBeamOnBottom);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// in this method we must search all uncutsegments
        /// </summary>
        public static FamilyInstance GetConnectsToBeamOnBottom(Document doc,TotalFrame frame,
            XYZ endPoint, ProfileSegment segment)
        {
            // The local copy keeps the caller's segment variable from being replaced by the ref
            // overload.
            ProfileSegment someSegmentTMP = segment;
            return GetConnectsToBeamOnBottom(doc, frame, endPoint, ref someSegmentTMP);
        }

        public static FamilyInstance GetConnectsToBeamOnBottom(Element beam, TotalFrame frame, ref ProfileSegment joinsToBottomTmp)
        {
            // Searches at the beam's start point, index 0, where the bottom plate meets it.
            return GetConnectsToBeamOnBottom(beam.Document, frame, beam.GetLocationCurveCurve().GetEndPoint(0), ref joinsToBottomTmp);
        }

        public static FamilyInstance GetConnectsToBeamOnBottom(Document doc, TotalFrame frame,
           XYZ endPoint, ref ProfileSegment joinsToBottomTmp)
        {
            // If no element is found on the cut segment, the search falls back to the uncut
            // segment of this plate. Failing that, it uses the first uncut bottom segment of the
            // frame; the ref argument is updated to match.
            var connectsToBeamOnBottom = TrimmerConnectionAnalyzer.GetConnectsToElement(doc, joinsToBottomTmp, endPoint);
            if (connectsToBeamOnBottom == null && joinsToBottomTmp is BottomProfileSegment)
            {
                var bottomSegment = joinsToBottomTmp as BottomProfileSegment;

                if (bottomSegment.PlaceUncutSegment && bottomSegment.UnCutSegment != null)
                {
                    joinsToBottomTmp = bottomSegment.UnCutSegment;
                    // The first beam of the uncut segment is taken without checking the end point.
                    connectsToBeamOnBottom = bottomSegment.UnCutSegment.GetAllBeams(doc).FirstOrDefault();
                }
                else
                {
                    // This takes the first uncut bottom segment of the whole frame, which need not
                    // belong to this plate. The ref argument and the result both switch to it.
                    var searchedGroup = frame.GetBottomPlateUnCutSegments().FirstOrDefault();
                    if (searchedGroup != null)
                    {
                        joinsToBottomTmp = searchedGroup;
                        connectsToBeamOnBottom = searchedGroup.GetAllBeams(doc).FirstOrDefault();
                    }
                }
            }

            return connectsToBeamOnBottom;
        }

        /// <summary>
        /// Writes the start slope-angle parameter that cuts the element in the B plane. Both plus
        /// and minus 90 degrees become 0 in SetSlopeAngleStart, meaning a square cut.
        /// </summary>
        public static void SetSlopeToBottomFace(Element beam, TotalFrame frame,
          ProfileSegment joinsToBottom, bool rotateBySlope)
        {
            // Wall frames skip face cut slopes entirely.
            if (!GLOBAL_STATE.IsWall())
            {
                double angle = 0.0d;
                if (beam != null && joinsToBottom != null)
                {
                    // A plate rotated by its face gets the slope to that face, plus the
                    // stud-to-face angle parameter.
                    if (BottomPlateUpdater.PlateShouldRotateBySegmentsFace(joinsToBottom, frame))
                    {
                        // The face normal comes from the segment's CurveFacePlane. The
                        // stud-to-face angle then goes to a separate parameter.
                        angle = GetSlopeToFaceOnHPlane(beam, frame, joinsToBottom);
                        SetAngleFromStudPerpedicuralToFacePlane(beam, frame, joinsToBottom);
                    }
                    else if (rotateBySlope)
                    {
                        // Plates rotated by slope give a square start cut.
                        angle = 0;
                    }
                    else
                    {
                        // When not rotated by slope, the cut plane normal is horizontal and
                        // perpendicular to the plate curve.
                        var vec2 = joinsToBottom.ProfileCurve.GetVector().CrossProduct(XYZ.BasisZ);
                        // Here the frame's bottom-to-top direction is used as the insert vector,
                        // not the beam's own curve as in the face branch.
                        var fvVec = frame.CommonWallFrameInfo.FrameV.BottomToTop;

                        var hPlaneNormalVectr2 = GetBeamHPlaneNormal(frame, fvVec, beam);
                        angle = GetSlopeToFaceOnHPlane(fvVec, vec2, hPlaneNormalVectr2);
                    }
                    // This parameter is written only when both the beam and the segment exist. The
                    // top version below writes 0 even without them.
                    SetStartSlopeCuttingElementInBPlane(beam, angle);
                }
            }
        }

        /// <summary>
        /// Computes #Slope_Angle_T as the minimum angle, on the plane normal to the joint
        /// direction, between the stud vector and the in-face direction across the joint. There is
        /// no exception handling here, so a failure reaches the caller.
        /// </summary>
        private static void SetAngleFromStudPerpedicuralToFacePlane(Element beam, TotalFrame frame,
            ProfileSegment joinsToBottom)
        {
            // vecStud is perpendicular to both the beam axis and the frame normal, so its plane
            // contains the beam axis.
            var vecStud = beam.GetVectorOfElementLocationCurve().CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal).Normalize();

            var planeForStud = Plane.CreateByNormalAndOrigin(vecStud, XYZ.Zero);
            // The intersection of the stud plane and the face plane gives the joint direction. The
            // plane across that direction then yields the in-face direction used to measure the
            // angle.
            var intersection = IntersectionUtils.PlanePlaneIntersection(planeForStud, joinsToBottom.CurveFacePlane.Plane);

            var vecJoints = intersection?.Direction;
            var planePerpendicularToStud = Plane.CreateByNormalAndOrigin(vecJoints, XYZ.Zero);
            var intersection2 = IntersectionUtils.PlanePlaneIntersection(joinsToBottom.CurveFacePlane.Plane, planePerpendicularToStud);

            var vec3 = intersection2?.Direction;

            var angleTmp = AngleUtils.GetMinAngleOnPlane(vecStud, vec3, vecJoints);

            FramingParameterUtils.SetParameterValue(beam, "#Slope_Angle_T", angleTmp);
        }

        /// <summary>
        /// Forwards to SetSlopeAngleStart, which turns plus or minus 90 degrees into 0.
        /// </summary>
        public static void SetStartSlopeCuttingElementInBPlane(this Element beam, double angle)
        {
            SetSlopeAngleStart(beam, angle);
        }

        /// <summary>
        /// Forwards to SetSlopeAngleEnd with the same 90-degree rule.
        /// </summary>
        public static void SetEndSlopeCuttingElementInBPlane(this Element beam, double angle)
        {
            SetSlopeAngleEnd(beam, angle);
        }

        public static void SetSlopeAngleStart(Element beam, double angle)
        {
            // Angles of plus or minus 90 degrees are stored as 0, meaning a square cut.
            if (angle.Is90OrMinus90Angle())
            {
                angle = 0;
            }

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_START, angle);
        }

        public static void SetSlopeAngleEnd(Element beam, double angle)
        {
            if (angle.Is90OrMinus90Angle())
            {
                angle = 0;
            }

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_END, angle);
        }

        /// <summary>
        /// Same three-way choice as the bottom version but without the #Slope_Angle_T write.
        /// Despite its name, joinsToBottom holds the top plate segment passed by SetTopSlopeMetal.
        /// </summary>
        public static void SetSlopeToTopFace(Element beam, TotalFrame frame,
          ProfileSegment joinsToBottom, bool rotateBySlope)
        {
            if (!GLOBAL_STATE.IsWall())
            {
                double angle = 0.0d;
                if (beam != null && joinsToBottom != null)
                {
                    if (TopPlateUpdater.PlateShouldRotateBySegmentsFace(joinsToBottom, frame))
                    {
                        angle = GetSlopeToFaceOnHPlane(beam, frame, joinsToBottom);
                    }
                    else if (rotateBySlope)
                    {
                        angle = 0;
                    }
                    else
                    {
                        var vec2 = joinsToBottom.ProfileCurve.GetVector().CrossProduct(XYZ.BasisZ);
                        var fvVec = frame.CommonWallFrameInfo.FrameV.BottomToTop;

                        var hPlaneNormalVectr2 = GetBeamHPlaneNormal(frame, fvVec, beam);
                        angle = GetSlopeToFaceOnHPlane(fvVec, vec2, hPlaneNormalVectr2);
                    }
                }
                SetSlopeAngleEnd(beam, angle);
            }
        }

        /// <summary>
        /// Measures the signed minimum slope between the beam axis and the segment's face normal on
        /// the beam's H plane. The null-conditional chain passes a missing face plane on as a null
        /// normal.
        /// </summary>
        public static double GetSlopeToFaceOnHPlane(Element beam,
            TotalFrame frame, ProfileSegment joinsToBottom)
        {
            var vecFaceForInsert = beam.GetVectorOfElementLocationCurve();

            var hPlaneNormalVector = GetBeamHPlaneNormal(frame, vecFaceForInsert, beam);

            return GetSlopeToFaceOnHPlane(
                vecFaceForInsert,
                joinsToBottom?.CurveFacePlane?.Plane?.Normal,
                hPlaneNormalVector);
        }

        /// <summary>
        /// The beam must be a FamilyInstance, since facing is read through a cast. The first vector
        /// is perpendicular to the insert direction and the frame normal.
        /// </summary>
        private static XYZ GetBeamHPlaneNormal(TotalFrame frame, XYZ insertCurveVector,
          Element beam)
        {
            var vec1 = insertCurveVector.CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal).Normalize();

            // The normal is aligned with facing, then negated for flipped beams, so the sign of
            // the angle follows the visible side.
            vec1 = VectorUtils.PickVector(vec1, (beam as FamilyInstance).FacingOrientation);

            if (beam.IsFacingFliped())
            {
                vec1 = vec1.Negate();
            }

            return vec1;
        }

        /// <summary>
        /// Thin wrapper over the V2 signed angle routine. Both Element-based callers and the plate
        /// branches use it.
        /// </summary>
        public static double GetSlopeToFaceOnHPlane(XYZ insertCurveVector,
            XYZ cutPlaneNormal, XYZ beamHPlaneNormal)
        {
            var angle = AngleUtils.GetMinSlopeWithSignOnPlaneV2(insertCurveVector,
                            cutPlaneNormal, beamHPlaneNormal);

            return angle;
        }

        /// <summary>
        /// Bottom counterpart of SetTopSlopeFromElementOnTop. It writes the bottom and start-rim
        /// slopes, and for arcs the second, unprojected write is the one that remains.
        /// </summary>
        public static void SetBottomSlopeFromElementOnBottom(Element beam, Element connectsToElement,
            TotalFrame frame, FrameVectorBase fv, bool makeDirectionLeftToRight = false,
            bool setTopBottomSlopeWithMinusSign = false)
        {
            if (connectsToElement != null)
            {
                var curve = connectsToElement.GetLocationCurveCurve();
                var vecOfCurve = VectorUtils.GetVectorOfCurve(curve);

                if (makeDirectionLeftToRight && !VectorUtils.IsVectorPointingToSide(vecOfCurve, fv.LeftToRight))
                {
                    vecOfCurve = vecOfCurve.Negate();
                }

                var rotateBySlope = GetRotateBySlopeByElement(connectsToElement, frame);

                if (curve is Arc)
                {
                    SetBottomSlope(beam, vecOfCurve
                        .GetVectorOnPlane(PlaneUtils.NewPlane(fv.Normal, XYZ.Zero)), fv, true, setTopBottomSlopeWithMinusSign);
                }

                SetBottomSlope(beam, vecOfCurve, fv, rotateBySlope, setTopBottomSlopeWithMinusSign);
            }
        }

        private static bool GetRotateBySlopeByElement(Element beam, TotalFrame frame)
        {
            // Elements that are neither bottom nor top studs default to rotate-by-slope.
            var r = true;

            if (beam != null && frame != null)
            {
                // Only the frame's stud classification is used, with no segment argument, so the
                // frame-level rotate setting applies rather than a per-segment one.
                var typeOfStud = frame.GetStudTypeOfElement(beam);
                if (typeOfStud == StudType.BottomStud)
                {
                    return frame.IsBottomRotateBySlope();
                }
                else if (typeOfStud == StudType.TopStud)
                {
                    return frame.IsTopRotateBySlope();
                }
            }

            return r;
        }

        /// <summary>
        /// Bottom counterpart of SetTopSlope with the same sign rules. It writes the bottom slope,
        /// its Z-plane angle and the start rim slope. A null vector writes 0 for the bottom slope
        /// and the start rim slope.
        /// </summary>
        public static void SetBottomSlope(this Element beam, XYZ vecOfElement, FrameVectorBase fv,
          bool rotateBySlope = true, bool setTopBottomSlopeWithMinusSign = false,
            bool miterEnds = false, bool useNewDetection = true)
        {
            if (vecOfElement != null)
            {
                double angle = GetSlope(vecOfElement, fv, rotateBySlope);
                double angleOnZPlane = GetSlopeOnZPlane(vecOfElement, fv, rotateBySlope);

                bool detected = false;

                try
                {
                    if (NewDetectionOfTopBottomCutSlopes && useNewDetection)
                    {
                        // Facing parallel to left-to-right in either direction skips the new
                        // detection and uses the fallback.
                        if (!VectorUtils.IsVectorsEqualAnySide((beam as FamilyInstance).FacingOrientation, fv.LeftToRight))
                        {
                            var angleToElement = fv.LeftToRight.AngleOnPlaneTo(vecOfElement, (beam as FamilyInstance).FacingOrientation);

                            // For example, an angle of 2.0 radians from left-to-right to the
                            // element gives a positive slope; 1.0 radian or exactly pi/2 gives a
                            // negative one.
                            if (DoubleUtilities.IsMoreAndNotEqual(angleToElement, Math.PI / 2))
                            {
                                angle = Math.Abs(angle);
                                angleOnZPlane = Math.Abs(angleOnZPlane);
                            }
                            else
                            {
                                angle = -Math.Abs(angle);
                                angleOnZPlane = -Math.Abs(angleOnZPlane);
                            }

                            SetBottomSlope(beam, angle, angleOnZPlane);
                            detected = true;
                        }
                    }
                }
                catch
                {
                }

                if (!detected)
                {
                    if (setTopBottomSlopeWithMinusSign || (beam as FamilyInstance).IsFacingFliped())
                    {
                        angle = -angle;
                        angleOnZPlane = -angleOnZPlane;
                    }

                    if (miterEnds)
                    {
                        angle = GetMiterSlopeWithVertical(angle);
                    }

                    SetBottomSlope(beam, angle, angleOnZPlane);
                }
                SetStartRimSlope(beam, vecOfElement.SlopeAngle());
            }
            else
            {
                // No Z-plane angle is passed, so the Z-plane start slope keeps its previous value.
                SetBottomSlope(beam, 0);
                SetStartRimSlope(beam, 0);
            }
        }

        /// <summary>
        /// The result is (slope minus otherAngle) / 2. For example, 0.4 gives (0.4 - 1.5708) / 2 =
        /// -0.5854, and -0.4 gives 0.5854. Angles of 0, 90 or 180 degrees come back unchanged.
        /// </summary>
        public static double GetMiterSlopeWithVertical(double slope)
        {
            if (!slope.IsZeroOr90or180Angle())
            {
                var otherAngle = (Math.PI / 2);
                if (slope < 0)
                {
                    otherAngle = -otherAngle;
                }
                slope -= (otherAngle + slope) / 2;
            }

            return slope;
        }

        /// <summary>
        /// Rim slopes are written only outside wall frames; in walls the parameter keeps its value.
        /// </summary>
        public static void SetStartRimSlope(Element beam, double slope)
        {
            if (!GLOBAL_STATE.IsWall())
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.START_RIM_SLOPE, slope);
            }
        }

        public static void SetEndRimSlope(Element beam, double slope)
        {
            if (!GLOBAL_STATE.IsWall())
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.END_RIM_SLOPE, slope);
            }
        }

        /// <summary>
        /// A null angleOnZPlane leaves the Z-plane start parameter untouched, as with the top
        /// slope.
        /// </summary>
        public static void SetBottomSlope(this Element beam, double angle, double? angleOnZPlane = null)
        {
            // This uses the same fallback as the top slope: start-2 slope, with -pi/2 stored as
            // +pi/2.
            if (!FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_BOTTOM, angle))
            {
                if (DoubleUtilities.IsDoublesEqual(angle, -(Math.PI / 2)))
                    angle = -angle;
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_START2, angle);
            }

            if (angleOnZPlane != null && GLOBAL_STATE.IsFloorRoof())
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_START_ON_Z_PLANE, angleOnZPlane.Value);
            }
        }

        /// <summary>
        /// When the bottom-flange parameter is missing, the value goes to the start flange,
        /// unnegated.
        /// </summary>
        public static void SetBottomFlange(Element beam, double connectedElementsB)
        {
            if (!FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BOTTOM_FLANGE, connectedElementsB))
            {
                SetStartFlange(beam, connectedElementsB, false);
            }
        }

        /// <summary>
        /// Writes the same positive value to both ends. An exception on the start stops before the
        /// end is written.
        /// </summary>
        public static void SetStartEndFlange(Element beam, double connectedElementsB)
        {
            try
            {
                SetStartFlange(beam, connectedElementsB, false);
                SetEndFlange(beam, connectedElementsB, false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// setMinusFlange negates the value; for example, 0.1 is stored as -0.1. There is no
        /// exception handling here.
        /// </summary>
        public static void SetEndFlange(Element beam, double connectedElementsB, bool setMinusFlange = false)
        {
            if (setMinusFlange)
            {
                connectedElementsB = -connectedElementsB;
            }

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.END_FLANGE, connectedElementsB);
        }

        public static void SetStartFlange(Element beam, double connectedElementsB, bool setMinusFlange = false)
        {
            if (setMinusFlange)
            {
                connectedElementsB = -connectedElementsB;
            }

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.START_FLANGE, connectedElementsB);
        }

        /// <summary>
        /// Writes the start flange, tf, offset, cut offset and extension from connectsTo. For
        /// example, with connectsTo null and every flag at its default, the flange is not written,
        /// the offsets are written as 0, and the extension is 0 unless the tool is steel.
        /// </summary>
        public static void SetStartData(this Element beam, FamilyInstance connectsTo,
            bool checkConnectionOrientation,
            bool setFlangeToZeroIfNotConnectingElement = false,
            bool setZerosIfNoConnectingElement = false, bool setMinusFlange = false,
            bool setExtension = false, bool setStartOffset = true)
        {
            try
            {
                // With orientation checking on, the flange is computed even without an element,
                // which gives 0.
                if (connectsTo != null | checkConnectionOrientation)
                {
                    var flange = CalculateFlange(beam, connectsTo, checkConnectionOrientation);

                    SetStartFlange(beam, flange, setMinusFlange);
                }

                // The non-short-circuit & gives the same result as &&. A null member with the zero
                // flag overwrites any flange written just above with 0.
                if (connectsTo == null & setFlangeToZeroIfNotConnectingElement)
                {
                    SetStartFlange(beam, 0, false);
                }
            }
            catch
            {
            }

            SetStartTF(beam, connectsTo);
            // setStartOffset false skips only the plain start offset; the cut offset below is
            // still written.
            if (setStartOffset)
                SetStartOffset(beam, connectsTo, setZerosIfNoConnectingElement);

            SetStartCutOffset(beam, connectsTo, setZerosIfNoConnectingElement);

            // Steel frames always get extension data. Other frames reset the extension to 0 unless
            // asked for it.
            if (setExtension || GLOBAL_STATE.IsSteelTool())
            {
                SetStartExtension(beam, connectsTo, setZerosIfNoConnectingElement);
            }
            else
            {
                // A null member with the zero flag set makes the start extension 0.
                SetStartExtension(beam, null, true);
            }
        }

        /// <summary>
        /// Writes the literal Start tf parameter. If GetTF fails, for example for a null member,
        /// the catch leaves the old value.
        /// </summary>
        public static void SetStartTF(Element beam, FamilyInstance connectsTo)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, "Start tf", FramingBeamUtils.GetTF(connectsTo));
            }
            catch
            {
            }
        }

        public static void SetEndTF(Element beam, FamilyInstance connectsTo)
        {
            try
            {
                FramingParameterUtils.SetParameterValue(beam, "End tf", FramingBeamUtils.GetTF(connectsTo));
            }
            catch
            {
            }
        }

        /// <summary>
        /// The flange is always orientation-checked, and the extension is always computed from
        /// connectsTo, unlike SetStartData which resets it for non-steel tools.
        /// </summary>
        public static void SetBottomData(Element beam, FamilyInstance connectsTo)
        {
            SetBottomFlange(beam, CalculateFlange(beam, connectsTo, true));
            SetStartTF(beam, connectsTo);
            SetStartOffset(beam, connectsTo);
            SetStartCutOffset(beam, connectsTo);
            SetStartExtension(beam, connectsTo);
        }

        /// <summary>
        /// Top counterpart of SetBottomData. The flange goes to the top-flange parameter, or to the
        /// end flange when that is missing.
        /// </summary>
        public static void SetTopData(Element beam, FamilyInstance connectsTo)
        {
            SetTopFlange(beam, CalculateFlange(beam, connectsTo, true));
            SetEndTF(beam, connectsTo);
            SetEndOffset(beam, connectsTo);
            SetEndCutOffset(beam, connectsTo);
            SetEndExtension(beam, connectsTo);
        }

        /// <summary>
        /// End counterpart of SetStartData. Here the flange steps sit outside any try, so an
        /// exception from them reaches the caller.
        /// </summary>
        public static void SetEndData(this Element beam, FamilyInstance connectsTo,
            bool checkConnectionOrientation,
            bool setFlangeToZeroIfNotConnectingElement = false,
            bool setZerosIfNoConnectingElement = false, bool setMinusFlange = false,
            bool setExtension = false)
        {
            if (connectsTo != null | checkConnectionOrientation)
            {
                var flange = CalculateFlange(beam, connectsTo, checkConnectionOrientation);

                SetEndFlange(beam, flange, setMinusFlange);
            }

            if (connectsTo == null & setFlangeToZeroIfNotConnectingElement)
            {
                SetEndFlange(beam, 0);
            }

            SetEndOffset(beam, connectsTo, setZerosIfNoConnectingElement);
            SetEndCutOffset(beam, connectsTo, setZerosIfNoConnectingElement);
            SetEndTF(beam, connectsTo);
            if (setExtension || GLOBAL_STATE.IsSteelTool())
            {
                SetEndExtension(beam, connectsTo, setZerosIfNoConnectingElement);
            }
            else
            {
                SetEndExtension(beam, null, true);
            }
        }

        /// <summary>
        /// For example, facing equal to frameStartToEnd with rotate180FacingLeftToRight false
        /// writes Fliped true, and with it true writes false. Facing opposite reverses both. Facing
        /// perpendicular to the frame direction writes nothing.
        /// </summary>
        internal static void SetFlipedParameter(FamilyInstance beam, XYZ frameStartToEnd, bool rotate180FacingLeftToRight)
        {
            try
            {
                // The flip flag is written only when facing is parallel to the frame direction.
                // The rotate option inverts its meaning.
                if (beam != null && VectorUtils.IsVectorsEqualAnySide(beam.FacingOrientation, frameStartToEnd))
                {
                    if (rotate180FacingLeftToRight)
                    {
                        FramingParameterUtils.SetParameterValue(beam, "Fliped", !VectorUtils.IsVectorsEqual(beam.FacingOrientation, frameStartToEnd));
                    }
                    else
                    {
                        FramingParameterUtils.SetParameterValue(beam, "Fliped", VectorUtils.IsVectorsEqual(beam.FacingOrientation, frameStartToEnd));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For example, with H = 0.3 and B = 0.1, an H-side connection gives 0.3, the full H rather
        /// than half, and a B-side one gives 0.1. Orientation checking with a null member gives 0.
        /// </summary>
        public static double CalculateFlange(Element beam, FamilyInstance connectsTo, bool checkConnectionOrientation = true)
        {
            var flange = 0.0;
            try
            {
                if (!checkConnectionOrientation)
                {
                    // Without orientation checking, B is read from connectsTo directly. A null
                    // element throws and yields 0.
                    flange = connectsTo.GetB();
                }
                else
                {
                    if (connectsTo == null)
                    {
                        flange = 0;
                    }
                    else
                    {
                        flange = IsConnectingToHSide(beam as FamilyInstance, connectsTo) ? connectsTo.GetH() : connectsTo.GetB();
                    }
                }
            }
            catch
            {
            }

            return flange;
        }

        /// <summary>
        /// Returns false when either instance is null. Parallel facings count in either direction
        /// through IsVectorsEqualAnySide.
        /// </summary>
        public static bool IsConnectingToHSide(this FamilyInstance beam, FamilyInstance connectsTo)
        {
            if (beam != null && connectsTo != null)
            {
                // The normal of facing and the beam axis is the beam's H direction. A connected
                // member whose facing lies along it, or along the beam's facing, meets the H side.
                var beamNormalVec = beam.FacingOrientation.CrossProduct(beam.GetVectorOfElementLocationLine());

                var isConnectingToHSideVar = VectorUtils.IsVectorsEqualAnySide(beamNormalVec, connectsTo.FacingOrientation)
                    || VectorUtils.IsVectorsEqualAnySide(beam.FacingOrientation, connectsTo.FacingOrientation);

                // Outside walls, near-parallel facings within this angle threshold also count as
                // H-side connections.
                if ((!isConnectingToHSideVar) && (!GLOBAL_STATE.IsWall()))
                {
                    // GetMinAngle gives the smaller angle between the two vectors. This threshold
                    // test runs only outside wall frames and only when the exact parallel tests
                    // failed.
                    var angle = AngleUtils.GetMinAngle(beamNormalVec, connectsTo.FacingOrientation);
                    if (angle.IsLessOrEqual(0.767944871))
                    {
                        isConnectingToHSideVar = true;
                    }
                }

                return isConnectingToHSideVar;
            }

            return false;
        }

        public static void SetLengthenParameters(Element beam,
            double lengthenStart, double lengthenEnd)
        {
            try
            {
                if (beam != null)
                {
                    // Half of each lengthen value is stored. For example, a lengthen of 0.3 is
                    // written as 0.15.
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName(), lengthenStart / 2);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName(), lengthenEnd / 2);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the nogging cut angles, cut heights, last flag and spacing from the horizontal
        /// segment. For example, start bottom and top angles both 0 give a start cut height of 0
        /// even when CutStartHeight is not zero. Ends with split info keep their angles unwritten.
        /// </summary>
        internal static void SetAngleParametersNoggngs(Element beam, HorizontalFrameSegment segment, FramingBeam splittedFramingBeam)
        {
            try
            {
                if (beam != null && segment != null)
                {
                    var hasStartSplitInfo = splittedFramingBeam != null && splittedFramingBeam.HasStartSplitInfo();
                    var hasEndSplitInfo = splittedFramingBeam != null && splittedFramingBeam.HasEndSplitInfo();
                    // Ends carrying split info keep their cut angles, and their cut height is
                    // forced to 0.
                    if (!hasStartSplitInfo)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_START_BOT, segment.StartAngleBottom);
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_START_TOP, segment.StartAngleTop);
                    }
                    if (!hasEndSplitInfo)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_END_BOT, segment.EndAngleBottom);
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_END_TOP, segment.EndAngleTop);
                    }

                    if ((segment.StartAngleBottom.IsDoublesEqual(0) && segment.StartAngleTop.IsDoublesEqual(0)) || hasStartSplitInfo)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_START_HEIGHT, 0);
                    }
                    else
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_START_HEIGHT, segment.CutStartHeight);
                    }

                    if ((segment.EndAngleBottom.IsDoublesEqual(0) && segment.EndAngleTop.IsDoublesEqual(0)) || hasEndSplitInfo)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_END_HEIGHT, 0);
                    }
                    else
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.NOGGING_CUT_END_HEIGHT, segment.cutEndHeight);
                    }

                    // The last flag is written for every segment, whatever its angles or split
                    // state.
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.LAST, segment.last);

                    // A spacing of -1 means none given, and the parameter is left alone.
                    if (segment.spacing != -1)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SPACING, segment.spacing);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks the element as a top/bottom plate, then sets both FM ends. The opposite end keeps
        /// its real plate count through setCorrectPlateCount. A null frame leaves both counts at 0,
        /// as in SetFmStart and SetFmEnd.
        /// </summary>
        public static void SetTopBottomPlate(Element beam, bool isBottom, TotalFrame frame, ProfileSegment plateSegment)
        {
            try
            {
                if (beam != null)
                {
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.TOP_BOTTOM_PLATE, true);
                    if (isBottom)
                    {
                        // A bottom plate counts its plates at the start and keeps the real count
                        // at the end. A top plate does the reverse.
                        SetFmStart(beam, true, frame, plateSegment);
                        SetFmEnd(beam, false, frame, plateSegment, true);
                    }
                    else
                    {
                        SetFmStart(beam, false, frame, plateSegment, true);
                        SetFmEnd(beam, true, frame, plateSegment);
                    }
                }
            }
            catch
            {
            }
        }

        #region Diagonal Brace

        /// <summary>
        /// Measures the angle between the beam and the frame's horizontal start-to-end direction,
        /// signs it by their dot product and writes it as the roof slope. Any error leaves the
        /// parameter unchanged.
        /// </summary>
        internal static void SetDiagonalSlope(Element beam, VerticalFrameSegment segment, TotalFrame totalWallFrame, bool p, bool p_2)
        {
            try
            {
                var vecOfBeam = beam.GetVectorOfElementLocationLine();

                var vecOfWallHorizontal = totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                var angle = AngleUtils.GetMinAngle(vecOfWallHorizontal, vecOfBeam);
                // Beams pointing against the wall direction get a negative angle. Angles of plus
                // or minus 90 or 180 degrees are stored as 0.
                if (vecOfWallHorizontal.DotProduct(vecOfBeam) < 0)
                {
                    angle = -angle;
                }

                if (Math.Abs(angle).IsDoublesEqual(Math.PI) || Math.Abs(angle).IsDoublesEqual(Math.PI / 2))
                {
                    angle = 0;
                }

                // Writes to the same roof slope parameter that SetAngle, SetSlope and
                // SetSlopeToStud use, so whichever call runs last wins.
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROOF_SLOPE, angle);
            }
            catch
            {
            }
        }

        #endregion Diagonal Brace

        /// <summary>
        /// A type or instance disable flag overrides the requested value. Any error leaves the
        /// analytical setting unchanged.
        /// </summary>
        internal static void SetAnalyticalModelParameter(Element beam, bool value)
        {
            try
            {
                // A type or instance "Disable Analytical Model" flag overrides the requested
                // value.
                if (beam.GetParameterValueInstaceOrTypeBooleanNotNulable("Disable Analytical Model"))
                {
                    FramingParameterUtils.SetParameterValue(beam, BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL, false);
                }
                else
                {
                    FramingParameterUtils.SetParameterValue(beam, BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL, value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only wall frames are affected; floor and roof frames keep their roof slope. For example,
        /// a stud at pi/2 to left-to-right is written as 0, and one at 0.3 radians is written as
        /// 0.3.
        /// </summary>
        public static void SetSlopeToStud(Element beam, XYZ frameLeftToRightVec)
        {
            try
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    var angle = AngleUtils.GetMinAngle(beam.GetVectorOfElementLocationLine(), frameLeftToRightVec);
                    // A stud perpendicular to the frame's left-to-right direction gets slope 0.
                    if (DoubleUtilities.IsDoublesEqual(angle, Math.PI / 2) || DoubleUtilities.IsDoublesEqual(angle, -(Math.PI / 2)))
                    {
                        angle = 0.0;
                    }
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROOF_SLOPE, angle);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matches only these four exact, case-sensitive usage strings. Any other or missing usage
        /// returns false.
        /// </summary>
        public static bool IsStudForFormulas(Element beam)
        {
            string usage = BeamCreator.GetBeamUsage(beam);
            return usage == "Stud" || usage == "Joist" || usage == "Stud-Joist" || usage == "Post";
        }

        /// <summary>
        /// Matches eleven exact usage strings. None of them is also in the stud list, so an element
        /// never counts as both stud and plate.
        /// </summary>
        public static bool IsPlateForFormulas(this Element beam)
        {
            string usage = BeamCreator.GetBeamUsage(beam);
            return usage == "Plate" || usage == "Plate-Rim Joist" || usage == "Rim-Bridging Joist"
                || usage == "Board" || usage == "Girder" || usage == "Girder Joist" || usage == "Ridge Joist" || usage == "Brace"
                || usage == "Bridging Joist" || usage == "Purlin" || usage == "Secondary Joist";
        }

        /// <summary>
        /// Reads the Usage parameter from the instance or its type; the stud and plate checks both
        /// rely on it.
        /// </summary>
        public static string GetBeamUsage(this Element beam)
        {
            return beam.GetParameterValueInstaceOrTypeAsStringNotNullable("Usage");
        }

        public static string GetBeamUsageGroup(Element beam)
        {
            return beam.GetParameterValueInstaceOrTypeAsStringNotNullable("Usage Group");
        }

        internal static void DisallowJoinsRotate(FamilyInstance fi)
        {
            // Rotation helpers toggle joins only when DisalowJoinsBeforeRotate is on.
            if (DisalowJoinsBeforeRotate)
            {
                DisallowJoins(fi);
            }
        }

        internal static void AllowJoinsRotate(FamilyInstance fi)
        {
            if (DisalowJoinsBeforeRotate)
            {
                AllowJoins(fi);
            }
        }

        /// <summary>
        /// Does nothing when the optimization setting disables join changes or when fi is null.
        /// Errors are swallowed.
        /// </summary>
        public static void DisallowJoins(FamilyInstance fi)
        {
            try
            {
                if (!GLOBAL_SETTINGS.OPTIMIZATION_DISABLE_DISSALLOW_JOINS)
                {
                    if (fi != null)
                    {
                        // Each end is checked first, so only ends whose state would change are
                        // modified.
                        if (StructuralFramingUtils.IsJoinAllowedAtEnd(fi, 0))
                        {
                            StructuralFramingUtils.DisallowJoinAtEnd(fi, 0);
                        }

                        if (StructuralFramingUtils.IsJoinAllowedAtEnd(fi, 1))
                        {
                            StructuralFramingUtils.DisallowJoinAtEnd(fi, 1);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// There is no null check. A null fi throws inside the try and the call has no effect.
        /// </summary>
        public static void DisallowJoin(FamilyInstance fi, int end)
        {
            try
            {
                if (!GLOBAL_SETTINGS.OPTIMIZATION_DISABLE_DISSALLOW_JOINS)
                {
                    if (StructuralFramingUtils.IsJoinAllowedAtEnd(fi, end))
                    {
                        StructuralFramingUtils.DisallowJoinAtEnd(fi, end);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same guards as DisallowJoins except the null check; a null fi throws inside the try and
        /// is ignored.
        /// </summary>
        internal static void AllowJoins(FamilyInstance fi)
        {
            try
            {
                if (!GLOBAL_SETTINGS.OPTIMIZATION_DISABLE_DISSALLOW_JOINS)
                {
                    if (!StructuralFramingUtils.IsJoinAllowedAtEnd(fi, 0))
                    {
                        StructuralFramingUtils.AllowJoinAtEnd(fi, 0);
                    }

                    if (!StructuralFramingUtils.IsJoinAllowedAtEnd(fi, 1))
                    {
                        StructuralFramingUtils.AllowJoinAtEnd(fi, 1);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes brace slopes, B-plane cut angles, start and end flanges and data, side flags,
        /// T-connection flags and lengthen values from the segment, then applies all of the
        /// segment's additional settings. Lengthen values are stored into the segment settings
        /// before SetAdditionalParameters writes them. A null beam or segment does nothing.
        /// </summary>
        public static void MitterByParameter(Element beam, CustomJoinItemAnalyzed item, ProfileSegment segment,
          TotalFrame frame, bool isRidgesOn, bool isBeamPositionLocked = false)
        {
            try
            {
                if (beam != null && segment != null)
                {
                    // The layer width is used only when an end's flange type is Self and a join
                    // item is given.
                    var currentLayerWidth = frame.GetCurrentLayerWidth();

                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_START, segment.SlopeP0);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_END, segment.SlopeP1);

                    // Z-plane slopes are written only for floor/roof frames with wood-element
                    // formulas enabled.
                    if (GLOBAL_STATE.IsFloorRoof() && frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_START_ON_Z_Plane, segment.SlopeP0onZPlane);
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_END_ON_Z_PLANE, segment.SlopeP1onZPlane);
                    }

                    // When not rotated by slope, each end is cut against the plane of the adjacent
                    // lengthen solid. The signs are negated to match the start/end parameter
                    // convention.
                    if (frame.IsRotateBySlope(segment, false) == false)
                    {
                        var vec = beam.GetVectorOfElementLocationCurve();
                        var vec2 = vec.CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal).Normalize();
                        // vec3 is taken from facing and the in-plane perpendicular of the beam,
                        // and it serves as the H-plane normal for both end angles.
                        var vec3 = VectorUtils.PickVector((beam as FamilyInstance).FacingOrientation, vec2);

                        var angleStart = GetSlopeToFaceOnHPlane(vec, segment.LeftLengthen?.Plane?.Normal, vec3);
                        var angleEnd = GetSlopeToFaceOnHPlane(vec, segment.RightLengthen?.Plane?.Normal, vec3);

                        SetStartSlopeCuttingElementInBPlane(beam, -angleStart);
                        SetEndSlopeCuttingElementInBPlane(beam, -angleEnd);
                    }
                    else
                    {
                        SetStartSlopeCuttingElementInBPlane(beam, 0);
                        SetEndSlopeCuttingElementInBPlane(beam, 0);
                    }

                    // -99 is treated as a no-value marker for the flange fields.
                    if (segment.StartIsCuttedByOpening && !segment.StartIsCuttedFlange.IsDoublesEqual(-99))
                    {
                        SetStartFlange(beam, segment.StartIsCuttedFlange, false);
                    }
                    else if (!segment.StartFlange.IsDoublesEqual(-99))
                    {
                        // checkConnectionOrientation is true only when a joined member exists.
                        // With none, the first call leaves the start flange unwritten.
                        SetStartData(beam, segment.JoinsToOnStart, segment.JoinsToOnStart != null);

                        // With no valid joined element, the flange comes from the join item width
                        // or from the segment. The offsets are then reset through the null call.
                        if (!segment.JoinsToOnStart.IsValidElement())
                        {
                            if (segment.StartFlangeType == StartFlangeType.Self && item != null)
                            {
                                SetStartFlange(beam, item.Item.GetItemSideWidth(beam.Document, currentLayerWidth), false);
                            }
                            else
                            {
                                SetStartFlange(beam, segment.StartFlange);
                            }

                            // This call writes no flange, so the flange set just above survives.
                            // It resets the start offsets, and for non-steel tools the extension,
                            // to 0.
                            SetStartData(beam, null, false, false, true);
                        }
                    }
                    // The end uses EndIsCuttedByFlange as its opening-cut flange, the counterpart
                    // of StartIsCuttedFlange.
                    if (segment.EndIsCuttedByOpening && !segment.EndIsCuttedByFlange.IsDoublesEqual(-99))
                    {
                        SetEndFlange(beam, segment.EndIsCuttedByFlange, false);
                    }
                    else if (!segment.EndFlange.IsDoublesEqual(-99))
                    {
                        SetEndData(beam, segment.JoinsToOnEnd, segment.JoinsToOnEnd != null);

                        if (!segment.JoinsToOnEnd.IsValidElement())
                        {
                            if (segment.EndFlangeType == StartFlangeType.Self && item != null)
                            {
                                SetEndFlange(beam, item.Item.GetItemSideWidth(beam.Document, currentLayerWidth), false);
                            }
                            else
                            {
                                SetEndFlange(beam, segment.EndFlange, false);
                            }

                            SetEndData(beam, null, false, false, true);
                        }
                    }

                    // isRidgesOn is always forced to true, so only the position lock decides
                    // whether the side flags are written.
                    isRidgesOn = true;
                    if (isRidgesOn && !isBeamPositionLocked)
                    {
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.LEFT_SIDE, segment.IsEndLeft);
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.RIGHT_SIDE, segment.IsEndRight);

                        // A regeneration follows the side flags, before the T-connection and
                        // lengthen values are read.
                        DocumentRefreshUtils.RegenerateDocument(beam.Document);
                    }

                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.IS_T_CONNECTION_START, segment.IsTConnectionStart);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.IS_T_CONNECTION_END, segment.IsTConnectionEnd);

                    // A lengthen value of exactly 0 at an end means no lengthen setting is stored
                    // for it, and any earlier setting in the segment stays.
                    var extendStart = segment.VJoinData.Start.LengthenSolidV;
                    var extendEnd = segment.VJoinData.End.LengthenSolidV;


                    if (!extendStart.IsDoublesEqual(0))
                    {
                        // The start lengthen is measured toward right-to-left, and the end
                        // lengthen toward left-to-right. Both are stored as segment settings,
                        // applied by SetAdditionalParameters.
                        var v = segment.VJoinData.Start.GetLengthenVSolidValue
                            (beam.GetLocationCurveCurve(),
                            frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate());
                        segment.SetSetting(GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName(), v);//as double ExtendStart
                    }

                    if (!extendEnd.IsDoublesEqual(0))
                    {
                        var v = segment.VJoinData.End.GetLengthenVSolidValue
                            (beam.GetLocationCurveCurve(),
                            frame.CommonWallFrameInfo.FrameV.LeftToRight);
                        segment.SetSetting(GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName(), v);//as double ExtendEnd
                    }

                    // Writes every stored setting, including the lengthen values added just above
                    // and any set earlier on this segment.
                    SetAdditionalParameters(segment, beam);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes each key/value pair as a parameter name and value. An exception on one write
        /// stops the remaining ones.
        /// </summary>
        public static void SetAdditionalParameters(AdditionalSettingsBase topSegment, Element beam)
        {
            try
            {
                if (topSegment != null && beam != null)
                {
                    if (topSegment.AdditionalSettings != null)
                    {
                        foreach (var item in topSegment.AdditionalSettings)
                        {
                            FramingParameterUtils.SetParameterValue(beam, item.Key, item.Value);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// endPoint 1 checks the end; any other value checks the start. For example, a lengthen of
        /// 0 with a split lengthen of 0.05 returns true; both at 0 or below, or an error, return
        /// false.
        /// </summary>
        public static Boolean IsBeamEndLengthenedToExtend(Element beam, int endPoint)
        {
            try
            {
                string parameter = GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName();
                string splitParameter = GLOBAL_PARAMETERS.SPLIT_LENGTHEN_START;
                if (endPoint == 1)
                {
                    parameter = GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName();
                    splitParameter = GLOBAL_PARAMETERS.SPLIT_LENGTHEN_END;
                }

                var lengthen = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, parameter);
                // Only positive values count. A zero or negative lengthen at an end means not
                // lengthened.
                if (lengthen > 0)
                {
                    return true;
                }

                lengthen = FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, splitParameter);
                if (lengthen > 0)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Sets the section rotation of horizontal members in floor and roof frames and marks each
        /// processed member with the rotated-by-slope flag. onlyOpenings limits the pass to opening
        /// elements, and a given openingUid to one opening. Errors stop the whole pass.
        /// </summary>
        public static void FixSlopedFloorHorizontalsSectionRotationParameter(TotalFrame frame, Document doc,
            bool onlyOpenings = false, string openingUid = "")
        {
            try
            {
                // Wall frames are skipped. Only floor/roof frames get section rotation for sloped
                // horizontals.
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                {
                    var vec = frame.CommonWallFrameInfo.FrameV.BottomToTop;
                    // Sloped frames: each horizontal is rotated perpendicular to ground unless its
                    // plate, opening or nogging setting disables rotate-by-slope. In that case it
                    // is only marked as not rotated.
                    if (!VectorUtils.IsHorizontal(vec))
                    {
                        var lineAndBeams = frame.GetHorizontalLinesAndBeams(doc, true, true, false, true);
                        foreach (var item in lineAndBeams)
                        {
                            // With onlyOpenings set, every non-opening element is skipped before
                            // any rotate setting is checked.
                            if (onlyOpenings)
                            {
                                if (!item.TypeOfStud.IsOpeningElement())
                                {
                                    continue;
                                }
                            }

                            if (item.TypeOfStud == StudType.TopStud || item.TypeOfStud == StudType.TopCover)
                            {
                                var rotateBySlope = frame.IsRotateBySlope(item.SegmentUID, frame.IsTopRotateBySlope());
                                if (!rotateBySlope)
                                {
                                    FramingParameterUtils.SetParameterValue(item.SegmentBeam, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, false);
                                    continue;
                                }
                            }

                            if (item.TypeOfStud == StudType.BottomStud || item.TypeOfStud == StudType.BottomPad)
                            {
                                var rotateBySlope = frame.IsRotateBySlope(item.SegmentUID, frame.IsBottomRotateBySlope());
                                if (!rotateBySlope)
                                {
                                    FramingParameterUtils.SetParameterValue(item.SegmentBeam, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, false);
                                    continue;
                                }
                            }

                            if (item.TypeOfStud.IsSillLikeStud() || item.TypeOfStud.IsHeaderLikeStud())
                            {
                                var opening = FrameOpeningUtils.SearchFrameOpeningBySegmentUid(frame, item.SegmentUID);
                                // The opening filter applies only when onlyOpenings is set and a
                                // UID is given. A member whose opening is not found still
                                // continues.
                                if (onlyOpenings && !string.IsNullOrWhiteSpace(openingUid) && opening != null && opening.OpeningInfo.OpeningUID != openingUid)
                                {
                                    continue;
                                }

                                if (opening?.OpeningInfo != null)
                                {
                                    if (item.TypeOfStud.IsSillLikeStud() && opening.IsSillShaftLikeAndMoveVertically()
                                        || item.TypeOfStud.IsHeaderLikeStud() && opening.IsHeaderShaftLikeAndMoveVertically())
                                    {
                                        FramingParameterUtils.SetParameterValue(item.SegmentBeam, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, false);
                                        continue;
                                    }
                                }
                            }

                            if (item.TypeOfStud.IsHorizontalNogging() || item.TypeOfStud == StudType.HorAdditionalElementStud
                                || item.TypeOfStud == StudType.CutOpeningStud)
                            {
                                var beamNogingManager = frame.GetNoggingManagerByBeam(item.SegmentBeam);
                                if (beamNogingManager != null)
                                {
                                    // Anything other than true, including a null setting, counts
                                    // as not rotating. The member is then only marked false.
                                    if (!(beamNogingManager.Settings.Settings.RotateBySlope == true))
                                    {
                                        FramingParameterUtils.SetParameterValue(item.SegmentBeam, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, false);
                                        continue;
                                    }
                                }
                            }

                            // Horizontal additional elements whose nogging allows rotation are
                            // still not rotated here.
                            if (item.TypeOfStud == StudType.HorAdditionalElementStud)
                            {
                                continue;
                            }

                            // The default angle comes from the member's own curve direction and
                            // the frame normal; plates rotated by their face replace it below.
                            var angle = BeamCreator.GetAnglePerpendicularyWithGround(frame.CommonWallFrameInfo.FrameV, item.SegmentBeam.GetVectorOfElementLocationCurve());

                            // Plates rotated by their face use that face normal instead of the
                            // default perpendicular.
                            if (item.TypeOfStud == StudType.BottomStud || item.TypeOfStud == StudType.BottomPad)
                            {
                                var bottomPlateSegment = frame.SearchTopBottomSegment(item.SegmentUID);
                                if (bottomPlateSegment != null)
                                {
                                    if (BottomPlateUpdater.PlateShouldRotateBySegmentsFace(bottomPlateSegment, frame))
                                    {
                                        angle = BeamCreator.GetAnglePerpendicularyWithGround(frame.CommonWallFrameInfo.FrameV, item.SegmentBeam.GetVectorOfElementLocationCurve(), bottomPlateSegment.CurveFacePlane.Plane.Normal);
                                    }
                                }
                            }

                            if (item.TypeOfStud == StudType.TopStud || item.TypeOfStud == StudType.TopCover)
                            {
                                var topPlateSegment = frame.SearchTopBottomSegment(item.SegmentUID);
                                if (topPlateSegment != null)
                                {
                                    if (TopPlateUpdater.PlateShouldRotateBySegmentsFace(topPlateSegment, frame))
                                    {
                                        angle = BeamCreator.GetAnglePerpendicularyWithGround(frame.CommonWallFrameInfo.FrameV, item.SegmentBeam.GetVectorOfElementLocationCurve(), topPlateSegment.CurveFacePlane.Plane.Normal);
                                    }
                                }
                            }

                            // RotateBeamByCustomSectionRotationAngleHorizontalElementFloor applies
                            // the angle with the frame's create-beam data, and only then is the
                            // member marked rotated.
                            CommonTypeInfoBase.RotateBeamByCustomSectionRotationAngleHorizontalElementFloor
                                (item.SegmentBeam, angle, frame.CommonWallFrameInfo.FrameV,
                                frame.GetCreateBeamData());
                            FramingParameterUtils.SetParameterValue(item.SegmentBeam, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, true);
                        }
                    }
                    else
                    {
                        // Level frames: only face-rotated plates are rotated, and only when layers
                        // follow the current layer profile.
                        if (!onlyOpenings && frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile)
                        {
                            var lineAndBeams = frame.GetHorizontalLinesAndBeams(doc, true, true, false, true);
                            foreach (var item in lineAndBeams)
                            {
                                // The angle stays null unless a plate is rotated by its face, so
                                // in level frames only those plates are rotated and marked.
                                double? angle = null;
                                XYZ facePlaneNormal = null;

                                if (item.TypeOfStud == StudType.BottomStud || item.TypeOfStud == StudType.BottomPad)
                                {
                                    var bottomPlateSegment = frame.SearchTopBottomSegment(item.SegmentUID);
                                    if (bottomPlateSegment != null)
                                    {
                                        if (BottomPlateUpdater.PlateShouldRotateBySegmentsFace(bottomPlateSegment, frame))
                                        {
                                            angle = BeamCreator.GetAnglePerpendicularyWithGround(frame.CommonWallFrameInfo.FrameV, item.SegmentBeam.GetVectorOfElementLocationCurve(), bottomPlateSegment.CurveFacePlane.Plane.Normal);
                                            facePlaneNormal = bottomPlateSegment.CurveFacePlane.Plane.Normal;
                                        }
                                    }
                                }

                                if (item.TypeOfStud == StudType.TopStud || item.TypeOfStud == StudType.TopCover)
                                {
                                    var topPlateSegment = frame.SearchTopBottomSegment(item.SegmentUID);
                                    if (topPlateSegment != null)
                                    {
                                        if (TopPlateUpdater.PlateShouldRotateBySegmentsFace(topPlateSegment, frame))
                                        {
                                            angle = BeamCreator.GetAnglePerpendicularyWithGround(frame.CommonWallFrameInfo.FrameV, item.SegmentBeam.GetVectorOfElementLocationCurve(), topPlateSegment.CurveFacePlane.Plane.Normal);
                                            facePlaneNormal = topPlateSegment.CurveFacePlane.Plane.Normal;
                                        }
                                    }
                                }

                                if (angle != null)
                                {
                                    // A face normal pointing toward bottom-to-top flips the angle
                                    // sign.
                                    if (VectorUtils.IsVectorPointingToSide(facePlaneNormal, frame.CommonWallFrameInfo.FrameV.BottomToTop))
                                    {
                                        angle = -angle;
                                    }

                                    CommonTypeInfoBase.RotateBeamByCustomSectionRotationAngleHorizontalElementFloor
                                                                (item.SegmentBeam, angle.Value, frame.CommonWallFrameInfo.FrameV,
                                                                frame.GetCreateBeamData());
                                    FramingParameterUtils.SetParameterValue(item.SegmentBeam, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, true);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null data and external horizontal additional elements are skipped. Otherwise the element
        /// is rotated perpendicular to ground and marked, or only marked false when its nogging
        /// settings disable rotate-by-slope.
        /// </summary>
        public static void FixFloorRoofSectionRotationParameter(AdditionalElementCreateData mainGroupElement, Element element, CreateBeamSettings settings, TotalFrame frame)
        {
            if (mainGroupElement != null && !mainGroupElement.HorizontalAdditionalElementType.IsExternal())
            {
                if (!(mainGroupElement.NoggingSettings.Settings.RotateBySlope))
                {
                    FramingParameterUtils.SetParameterValue(element, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, false);
                }
                else
                {
                    var angle = BeamCreator.GetAnglePerpendicularyWithGround(frame.CommonWallFrameInfo.FrameV, element.GetVectorOfElementLocationCurve());

                    CommonTypeInfoBase.RotateBeamByCustomSectionRotationAngleHorizontalElementFloor
                        (element as FamilyInstance, angle, frame.CommonWallFrameInfo.FrameV,
                        frame.GetCreateBeamData());
                    FramingParameterUtils.SetParameterValue(element, GLOBAL_PARAMETERS.ROTATED_BY_SLOPE, true);
                }
            }
        }

        /// <summary>
        /// Convenience overload that reads the beam's curve direction and uses the frame vectors of
        /// totalWallFrame.
        /// </summary>
        public static double GetAnglePerpendicularyWithGround(TotalFrame totalWallFrame, FamilyInstance beam)
        {
            var vecOfCurve = beam.GetVectorOfElementLocationCurve();
            var angle = BeamCreator.GetAnglePerpendicularyWithGround(totalWallFrame.CommonWallFrameInfo.FrameV, vecOfCurve);

            return angle;
        }

        /// <summary>
        /// The perpendicular is the cross product of the beam direction and the frame normal, so it
        /// lies in the frame plane across the beam.
        /// </summary>
        public static double GetAnglePerpendicularyWithGround(FrameVectorBase fv, XYZ beamLcVector)
        {
            var perpendicullarToCurrent = beamLcVector.CrossProduct(fv.Normal);
            return GetAnglePerpendicularyWithGround(fv, beamLcVector, perpendicullarToCurrent);
        }

        private static double GetAnglePerpendicularyWithGround(FrameVectorBase fv, XYZ beamLcVector, XYZ perpendicullarToCurrent)
        {
            // The plane normal to the beam axis meets the horizontal plane in a horizontal line
            // across the beam; its direction is the ground reference for the angle.
            var line = IntersectionUtils
                .PlanePlaneIntersection(PlaneUtils.NewPlane(beamLcVector, XYZ.Zero),
                PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero));

            // With no intersection line (beam axis vertical), the angle is measured from the
            // perpendicular to its own horizontal projection.
            if (line != null)
            {
                var angle = AngleUtils.GetMinAngle(perpendicullarToCurrent, line.Direction);

                // Frames whose bottom-to-top direction points down get a negated angle.
                if (fv.BottomToTop.Z < 0)
                {
                    angle = -angle;
                }

                return angle;
            }
            else
            {
                var angle = AngleUtils.GetMinAngle(perpendicullarToCurrent, perpendicullarToCurrent.GetXYZWithZ(0));

                if (fv.BottomToTop.Z < 0)
                {
                    angle = -angle;
                }

                return angle;
            }
        }

        /// <summary>
        /// Returns the same reference vector that the angle routine measures against: the
        /// horizontal line across the beam, or the in-frame perpendicular when there is no such
        /// line.
        /// </summary>
        public static XYZ GetVectorPerpendicularWithGround(FrameVectorBase fv, XYZ beamLcVector)
        {
            var perpendicullarToCurrent = beamLcVector.CrossProduct(fv.Normal);

            var line = IntersectionUtils
                .PlanePlaneIntersection(PlaneUtils.NewPlane(beamLcVector, XYZ.Zero),
                PlaneUtils.NewPlane(XYZ.BasisZ, XYZ.Zero));

            if (line != null)
            {
                return line.Direction;
            }
            else
            {
                return perpendicullarToCurrent;
            }
        }

        /// <summary>
        /// Always measures the perpendicular against its own horizontal projection. For example, a
        /// perpendicular that is already horizontal gives 0; a downward bottom-to-top direction
        /// negates the result.
        /// </summary>
        public static double GetAnglePerpendicularyWithGroundForRotateBySlope(FrameVectorBase fv, XYZ beamLcVector)
        {
            var perpendicullarToCurrent = beamLcVector.CrossProduct(fv.Normal);
            var angle = AngleUtils.GetMinAngle(perpendicullarToCurrent, perpendicullarToCurrent.GetXYZWithZ(0));

            if (fv.BottomToTop.Z < 0)
            {
                angle = -angle;
            }

            return angle;
        }

        /// <summary>
        /// Gives exactly the result of GetAnglePerpendicularyWithGroundForRotateBySlope with the
        /// same arguments.
        /// </summary>
        public static double GetAnglePerpendicularyWithGroundWithOwnCos(FrameVectorBase fv, XYZ vecOfCurve)
        {
            return GetAnglePerpendicularyWithGroundForRotateBySlope(fv, vecOfCurve);
        }

        /// <summary>
        /// A null element gives 0. Arcs use their tangent projected on the frame plane with
        /// rotateBySlope forced to true, whatever the caller passed.
        /// </summary>
        public static double GetSlope(this Element element, FrameVectorBase fv, bool rotateBySlope = true)
        {
            if (element == null)
            {
                return 0.0;
            }

            var curve = element.GetLocationCurveCurve();
            if (curve is Arc)
            {
                return GetSlope(VectorUtils.GetVectorOfCurve(curve).GetVectorOnPlane(PlaneUtils.NewPlane(fv.Normal, XYZ.Zero)), fv, true);
            }

            return GetSlope(VectorUtils.GetVectorOfCurve(curve), fv, rotateBySlope);
        }

        /// <summary>
        /// Any exception, such as from a null frame vector object, gives 0.
        /// </summary>
        public static double GetSlope(this XYZ vecOfElement, FrameVectorBase fv, bool rotateBySlope = true)
        {
            double angle;
            try
            {
                angle = GetSlope(vecOfElement, fv.LeftToRight, fv.BottomToTop, rotateBySlope);
            }
            catch
            {
                angle = 0.0;
            }

            return angle;
        }

        public static double GetSlopeOnZPlane(XYZ vecOfElement, FrameVectorBase fv, bool rotateBySlope = true)
        {
            double angle;
            try
            {
                angle = GetSlopeOnZPlane(vecOfElement, fv.LeftToRight, fv.BottomToTop, rotateBySlope);
            }
            catch
            {
                angle = 0.0;
            }

            return angle;
        }

        /// <summary>
        /// Discards the Z-plane angle produced by the full overload.
        /// </summary>
        public static double GetSlope(this XYZ vecOfElement, XYZ leftToRightDirection, XYZ bottomToTopDirection,
            bool rotateBySlope = true)
        {
            double _;
            return GetSlope(vecOfElement, leftToRightDirection, bottomToTopDirection, rotateBySlope, out _);
        }

        /// <summary>
        /// For example, take the normalized (1,0,1) with left-to-right (1,0,0) and bottom-to-top
        /// pointing up. The angle is 45 degrees and the plan angle 0; rotateBySlope false returns 0
        /// unless AlwaysGetSlopeOnFramePlane is on. Errors return 0, with angleOnZPlane possibly
        /// already set.
        /// </summary>
        public static double GetSlope(this XYZ vecOfElement, XYZ leftToRightDirection, XYZ bottomToTopDirection, bool rotateBySlope, out double angleOnZPlane)
        {
            angleOnZPlane = 0;

            double finalAngle;
            try
            {
                double angle = AngleUtils.GetMinAngle(vecOfElement, leftToRightDirection);

                if (angle.IsZero())
                {
                    angle = 0;
                }

                // Both vectors are flattened to Z = 0 before measuring, so this is the angle
                // between their plan projections.
                angleOnZPlane = AngleUtils.GetMinAngle(vecOfElement.GetXYZWithZ(0), leftToRightDirection.GetXYZWithZ(0));

                // When not rotated by slope, the slope in plan replaces the true angle, unless
                // AlwaysGetSlopeOnFramePlane forces the in-plane angle.
                if (!rotateBySlope && !AlwaysGetSlopeOnFramePlane)
                {
                    angle = angleOnZPlane;
                }

                // The sign is negative when the element does not point toward bottom-to-top. For
                // example, an angle of 0.3 pointing downward becomes -0.3.
                if (!VectorUtils.IsVectorPointingToSide(vecOfElement, bottomToTopDirection))
                {
                    angle = -angle;
                    angleOnZPlane = -angleOnZPlane;
                }

                finalAngle = angle;
            }
            catch
            {
                finalAngle = 0.0;
            }

            return finalAngle;
        }

        /// <summary>
        /// Measures the angle around Z from the horizontal direction across bottom-to-top, then
        /// negates it when the element does not point toward bottom-to-top. The
        /// leftToRightDirection and rotateBySlope arguments do not affect the result. Errors give
        /// 0.
        /// </summary>
        public static double GetSlopeOnZPlane(XYZ vecOfElement, XYZ leftToRightDirection, XYZ bottomToTopDirection, bool rotateBySlope = true)
        {
            double finalAngle;
            try
            {
                double angle = AngleUtils.GetMinAngleOnPlane(vecOfElement, bottomToTopDirection.CrossProduct(XYZ.BasisZ).Normalize(), XYZ.BasisZ);

                if (!VectorUtils.IsVectorPointingToSide(vecOfElement, bottomToTopDirection))
                {
                    angle = -angle;
                }

                finalAngle = angle;
            }
            catch
            {
                finalAngle = 0.0;
            }

            return finalAngle;
        }

        /// <summary>
        /// Minimum angle around Z between the connected element's direction and the given
        /// perpendicular. Errors give 0.
        /// </summary>
        public static double GetSlopeOnZPlaneFromPerpendicular(XYZ lcVecOfConnectedElement, XYZ perpendicularToCurrentElement)
        {
            try
            {
                return AngleUtils.GetMinAngleOnPlane(lcVecOfConnectedElement, perpendicularToCurrentElement, XYZ.BasisZ);
            }
            catch
            {
            }

            return 0.0;
        }

        /// <summary>
        /// Builds the perpendicular as the current element's direction crossed with Z, normalized,
        /// and defers to GetSlopeOnZPlaneFromPerpendicular.
        /// </summary>
        public static double GetSlopeOnZPlaneFromPerpendicularV1(XYZ lcVecOfConnectedElement, XYZ lcVecOfCurrentElement)
        {
            try
            {
                return GetSlopeOnZPlaneFromPerpendicular(lcVecOfConnectedElement, lcVecOfCurrentElement.CrossProduct(XYZ.BasisZ).Normalize());
            }
            catch
            {
            }

            return 0.0;
        }

        /// <summary>
        /// For the center, external and internal positions exactly one of the three flags is true;
        /// any other position leaves all three false. The external and internal nogging flags
        /// follow the right and left insert flags.
        /// </summary>
        public static void SetSide(FamilyInstance beam, BraceAddPossiton braceAddPossiton)
        {
            var insertRight = braceAddPossiton == BraceAddPossiton.ToExternalSide;
            var insertLeft = braceAddPossiton == BraceAddPossiton.ToInternalSide;

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.CENTERED, braceAddPossiton == BraceAddPossiton.ToCenter);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, insertRight);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, insertLeft);

            NoggingUpdaterUtils.SetIsExternal(beam, insertRight);
            NoggingUpdaterUtils.SetIsInternal(beam, insertLeft);
        }

        /// <summary>
        /// Clears both insert-side flags and zeroes the side offset. The centered flag is left as
        /// it is.
        /// </summary>
        public static void NullifyInsertLeftRightParameters(this Element beam)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, false);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, false);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_SIDE_OFFSET, 0);
        }

        /// <summary>
        /// Both divisions can apply in turn. For example, when not rotated by slope, 0.15 is first
        /// divided by the cosine of the perpendicular-to-ground angle and then by the cosine of a
        /// nonzero roof slope.
        /// </summary>
        public static double RecalculateBIfNotRotateBySlope(bool rotateBySlope, FrameVectorBase fv, ProfileSegment segment,
          double bottomPlateB)
        {
            try
            {
                if (!rotateBySlope && segment != null)
                {
                    var vecOfCurve = segment.ProfileCurve.GetVector();
                    bottomPlateB = RecalculateBIfNotRotateBySlope(rotateBySlope,
                      fv, vecOfCurve, bottomPlateB);
                }

                // segment is used here outside the null check above. A null segment throws, and
                // the catch returns B unchanged.
                if (!(segment.RoofSlope.IsZero()))
                {
                    // B is widened by 1/cos of the roof slope. For example, 0.15 at 30 degrees
                    // (cos 0.866) gives 0.1732.
                    bottomPlateB /= DoubleUtilities.SafeCos(segment.RoofSlope);
                }
            }
            catch
            {
            }

            return bottomPlateB;
        }

        /// <summary>
        /// Same computation as the bottom-plate version. It is kept separate for top plates, and a
        /// null segment likewise returns B unchanged.
        /// </summary>
        public static double RecalculateBIfNotRotateBySlopeTopPlate(bool rotateBySlope, FrameVectorBase fv, ProfileSegment segment, double bottomPlateB)
        {
            try
            {
                if (!rotateBySlope && segment != null)
                {
                    var vecOfCurve = segment.ProfileCurve.GetVector();
                    bottomPlateB = RecalculateBIfNotRotateBySlope(rotateBySlope, fv, vecOfCurve, bottomPlateB);
                }

                if (!(segment.RoofSlope.IsZero()))
                {
                    bottomPlateB /= DoubleUtilities.SafeCos(segment.RoofSlope);
                }
            }
            catch
            {
            }

            return bottomPlateB;
        }

        /// <summary>
        /// Returns B unchanged when rotateBySlope is true or when an error occurs.
        /// </summary>
        private static double RecalculateBIfNotRotateBySlope(bool rotateBySlope, FrameVectorBase fv, XYZ vecOfCurve,
          double bottomPlateB)
        {
            try
            {
                if (!rotateBySlope)
                {
                    var angle = BeamCreator.GetAnglePerpendicularyWithGround(fv, vecOfCurve);

                    // B is widened by 1/cos of the perpendicular-to-ground angle, so a vertical
                    // plate section covers the sloped width.
                    bottomPlateB /= DoubleUtilities.SafeCos(angle);
                }
            }
            catch
            {
            }

            return bottomPlateB;
        }

        public static bool IsEndRotateBySlope(Element beam)
        {
            try
            {
                if (beam != null)
                {
                    // A zero end slope angle counts as rotated by slope. Errors or a null beam
                    // default to true.
                    return FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_END).IsDoublesEqual(0);
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Start counterpart of IsEndRotateBySlope. A zero start slope angle, a null beam or an
        /// error all give true.
        /// </summary>
        public static bool IsStartRotateBySlope(Element beam)
        {
            try
            {
                if (beam != null)
                {
                    return FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(beam, GLOBAL_PARAMETERS.SLOPE_ANGLE_START).IsDoublesEqual(0);
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// A line copy is taken, so this applies to line-located beams. A null result from
        /// LengthenLine, or any exception, leaves the location curve unchanged.
        /// </summary>
        public static void LengthenBeam(FamilyInstance beam, double lengthenStart, double lengthenEnd)
        {
            try
            {
                // The curve is copied before lengthening; it is written back only if lengthening
                // returned a curve.
                var curve = beam.GetLocationCurveLineAsCopy();

                var lengthenCurve = curve.LengthenLine(lengthenStart, lengthenEnd);

                if (lengthenCurve != null)
                {
                    beam.SetLocationCurveCurve(lengthenCurve);
                }
            }
            catch
            {
            }
        }

        public static void SetRowNumber(Element beam, int rowNumber)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROW, rowNumber);
        }

        /// <summary>
        /// Stores the current layer width in the #d parameter.
        /// </summary>
        public static void SetCurentLayerWidth(Element element, double currentLayerWidth)
        {
            FramingParameterUtils.SetParameterValue(element, "#d", currentLayerWidth);
        }

        /// <summary>
        /// Only sets the Split Start flag to true; nothing in this class clears it.
        /// </summary>
        public static void SetBeamStartIsSplited(Element beam)
        {
            FramingParameterUtils.SetParameterValue(beam, "Split Start", true);
        }

        public static void SetBeamEndIsSplited(Element beam)
        {
            FramingParameterUtils.SetParameterValue(beam, "Split End", true);
        }

        /// <summary>
        /// A null item or a missing definition makes both rotation flags false. The
        /// external/internal flags are then set from the item.
        /// </summary>
        public static void SetRotatedParameters(CustomJoinItemAnalyzed item, FamilyInstance beam)
        {
            SetIsRotated(beam, item?.Item?.JoinItemDefinition?.Rotate90 == true);
            SetIsRotated180(beam, item?.Item?.JoinItemDefinition?.Rotate180 == true);
            NoggingUpdaterUtils.SetExternalInternal(beam, item);
        }

        /// <summary>
        /// Always writes the 90-degree flag. The 180 flag is written only when
        /// SetRotate180ParameterFromCustomJoins is on.
        /// </summary>
        public static void SetRotatedParametersSpecialCase180(Element beam, CustomJoinItemAnalyzed item)
        {
            SetIsRotated(beam, item?.Item?.JoinItemDefinition?.Rotate90 == true);
            if (SetRotate180ParameterFromCustomJoins)
            {
                SetIsRotated180(beam, item?.Item?.JoinItemDefinition?.Rotate180 == true);
            }
            NoggingUpdaterUtils.SetExternalInternal(beam, item);
        }

        public static void SetIsRotated(Element beam, bool rotate90)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROTATED, rotate90);
        }

        public static void SetIsRotatedWhenByDefaultElementIsRotated90(this Element beam, bool rotate90)
        {
            // In walls the element is rotated 90 degrees by default, so the flag is stored
            // inverted.
            if (GLOBAL_STATE.IsWall())
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROTATED, !rotate90);
            }
            else
            {
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROTATED, rotate90);
            }
        }

        public static void SetIsRotated180(this Element beam, bool isRotated180)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ROTATED180, isRotated180);
        }

        /// <summary>
        /// Reads the build-in-place flag as a non-nullable boolean.
        /// </summary>
        public static bool IsBuildInPlace(this Element element)
        {
            return FramingParameterUtils.GetParameterValueAsBooleanNotNullable(element, GLOBAL_PARAMETERS.BUILD_IN_PLACE);
        }

        public static void SetBuildInPlace(Element beam, bool buildInPlace)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BUILD_IN_PLACE, buildInPlace);
        }

        /// <summary>
        /// Reads the link-to-wall flag as a non-nullable boolean; SetLinkToConnectedWall writes the
        /// same parameter.
        /// </summary>
        public static bool IsLinkToConnectedWall(Element beam)
        {
            return FramingParameterUtils.GetParameterValueAsBooleanNotNullable(beam, GLOBAL_PARAMETERS.LINK_TO_WALL);
        }

        public static void SetLinkToConnectedWall(Element beam, bool linkToConnectedWall)
        {
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.LINK_TO_WALL, linkToConnectedWall);
        }
    }
}
