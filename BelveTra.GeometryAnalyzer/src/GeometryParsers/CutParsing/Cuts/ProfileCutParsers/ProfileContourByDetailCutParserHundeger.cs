/*
 * Turns a detail family instance marked as a profile contour into a ProfileArchCotour cut on a
 * beam. Calculate checks the cutting element with IsProfileContourByDetail and then hands it to
 * CreateProfileContourByDetail. That method reads the detail's connector location and length
 * direction, matches them to a beam face plane and position, and fills the cut from CNC parameters
 * read from the instance or its type. FindProfileContourByDetails is a static filter that picks
 * such details from an element list and drops any at the same location. A failure at any step
 * yields null or an empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using System.Linq;
using System.Collections.Concurrent;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ProfileCutParsers
{
    public class ProfileContourByDetailCutParserHundeger : ICutParser
    {
        /// <summary>
        /// Returns at most one cut: a ProfileArchCotour when the cutting element is a
        /// profile-contour detail and every check passes, otherwise an empty list. Any exception
        /// also yields an empty list.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                List<ICut> result = new List<ICut>();
                if (cut.CuttingElement != null && IsProfileContourByDetail(cut.CuttingElement as FamilyInstance))
                {
                    // The cut orientation is the opposite of the cut position: Left gives Right,
                    // and every other position, including Right, gives Left.
                    ProfileArchCotour profileArchCotour = CreateProfileContourByDetail(beam, cut.CuttingElement as FamilyInstance, cut.Position == CutPosition.Left ? VectorDirection.Right : VectorDirection.Left);
                    if (profileArchCotour != null)
                        result.Add(profileArchCotour);
                }
                return result;
            }
            catch { }
            return new List<ICut>();
        }



        /// <summary>
        /// Each guard that fails, from a missing location point to a non-positive arch count or a
        /// blank start arch, falls through to return null. Callers therefore get either a filled
        /// cut or nothing.
        /// </summary>
        public ProfileArchCotour CreateProfileContourByDetail(IParsedElement beamM, FamilyInstance profileContourElement, VectorDirection orientation)
        {
            try
            {
                if (beamM != null && profileContourElement != null)
                {
                    XYZ locCoordinates = CutsByDetailsHelperUtils.GetLocationPointByConnector(profileContourElement);
                    if (locCoordinates != null)
                    {
                        XYZ DetailNormalDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(profileContourElement);
                        // The detail's length direction is used as a normal to pick the matching
                        // beam face. If no plane matches, no cut is made.
                        Plane plane = beamM.BP.FindPlaneByNormal(DetailNormalDirection, false);
                        if (plane != null)
                        {
                            CutPosition position = beamM.BP.FindPositionByNormal(DetailNormalDirection);
                            if (position != CutPosition.None)
                            {
                                ProfileArchCotour roundLog = new ProfileArchCotour() { Orientation = orientation };
                                roundLog.Point = locCoordinates;
                                // Distance along the beam is measured from the beam's start
                                // reference plane, not from the face plane found above.
                                roundLog.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(locCoordinates, beamM.BP.StartPlaneForDistance);
                                roundLog.Position = position;

                                // A missing parameter reads as -1, so an absent or zero arch count
                                // fails the check below.
                                roundLog.NumberArches = ElementUtils.ParameterUtilsAc.GetParameterValueAsInteger(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Number arches"), -1);
                                if (roundLog.NumberArches > 0)
                                {
                                    roundLog.StartArch = ElementUtils.ParameterUtilsAc.GetParameterValueAsStringNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Start arch"),"");
                                    if (!string.IsNullOrWhiteSpace(roundLog.StartArch))
                                    {
                                        // Double parameters are read with the not-nullable getter,
                                        // so a missing value comes through as that getter's
                                        // default and does not stop the cut.
                                        roundLog.BeginHeel = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Begin heel"));
                                        roundLog.EndHeel = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC End heel"));
                                        roundLog.StartingDepth = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Starting depth"));
                                        roundLog.EndDepth = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC End depth"));
                                        roundLog.ContourLegth = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Contour length"));
                                        // If the contour length reads as zero, a second parameter
                                        // name with another spelling is tried, so a family can
                                        // carry either name.
                                        if (DoubleUtilities.IsDoublesEqual(roundLog.ContourLegth, 0.0)) roundLog.ContourLegth = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Countour length"));
                                        roundLog.MiddleStep = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Middle step"));
                                        roundLog.Pitch = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC pitch"));
                                        roundLog.OffsetDepth = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(profileContourElement, "CNC Offset depth"));
                                        roundLog.DistanceFromReferenceSide = PointExtensions.DistanceTo(locCoordinates, plane, false, 1, -1);

                                        return roundLog;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Keeps detail instances that pass IsProfileContourByDetail and skips any whose location
        /// point lies within 0.0001 of one already kept, so the first instance at a location wins.
        /// A null or empty input gives an empty list.
        /// </summary>
        public static List<FamilyInstance> FindProfileContourByDetails(List<Element> elements)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();
            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                foreach (Element e in elements)
                {
                    if (IsProfileContourByDetail(e as FamilyInstance) && !result.Any(c => PointUtils.IsTwoPointsEqualByDoubleComparison(LocationUtils.GetLocationPointPoint(c), LocationUtils.GetLocationPointPoint(e), 0.0001)))
                    {
                        result.Add(e as FamilyInstance);
                    }
                }
            }
            return result;
        }

        public static bool IsProfileContourByDetail(FamilyInstance e)
        {
            try
            {
                if (e != null)
                {
                    List<string> names = new List<string>() { "profile contour" };
                    // The command name is lower-cased before the comparison, so matching ignores
                    // case. Any exception here, such as from a null name, is caught and gives
                    // false.
                    return names.Any(c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e, false, "bririnex").ToLower());
                }
            }
            catch { }
            return false;
        }
    }
}
