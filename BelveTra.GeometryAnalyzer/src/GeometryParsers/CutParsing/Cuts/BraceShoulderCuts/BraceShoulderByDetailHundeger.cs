/*
 * Recognises "simplescarf" and "braceshoulder" detail families by their command name and turns one
 * into a BraceShoulder cut on a beam. Calculate checks the detail and chooses the orientation from
 * the cut position, then hands the work to CreateProfileContourByDetail. That method places the
 * cut at the detail's connector point and takes its direction from the reversed detail length
 * direction. It also reads the angle, depths and splinter-free flag from the detail's parameters.
 * FindBraceShoulderByDetails filters a list of elements down to such details, keeping one per
 * location.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.ElementUtils;
using BelveTra.Utilities;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BraceShoulderCuts
{
    public class BraceShoulderByDetailHundeger : ICutParser
    {
        /// <summary>
        /// Returns an empty list when the cutting element is not a recognised detail or the contour
        /// cannot be built. A null cut throws inside the try block and also yields an empty list.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                List<ICut> cuts = new List<ICut>();
                if (cut.CuttingElement != null && (IsBraceShoulderByDetail((cut.CuttingElement as FamilyInstance))))
                {
                    // Left positions map to VectorDirection.DirNegative. Every other position,
                    // including None, maps to DirPositive.
                    var newCut = CreateProfileContourByDetail(beam, (cut.CuttingElement as FamilyInstance), (cut.Position == CutPosition.Left) ? VectorDirection.DirNegative : VectorDirection.DirPositive);
                    if (newCut != null)
                        cuts.Add(newCut);
                }
                return cuts;
            }
            catch
            {
                return new List<ICut>();
            }
        }

        /// <summary>
        /// Returns null when either argument is null, the connector point is missing, no plane of
        /// beamM.BP matches the normal, the position is CutPosition.None, or an exception occurs.
        /// </summary>
        public BraceShoulder CreateProfileContourByDetail(IParsedElement beamM, FamilyInstance braceShoulderElement, VectorDirection orientation)
        {
            try
            {
                if (beamM != null && braceShoulderElement != null)
                {
                    var point = CutsByDetailsHelperUtils.GetLocationPointByConnector(braceShoulderElement);

                    if (point != null)
                    {
                        // The normal used below points opposite to the detail length direction.
                        var dirNormal = CutsByDetailsHelperUtils.GetDetailLenghtDirection(braceShoulderElement).Negate();

                        // The plane found here serves only as a gate: a beam side with this normal
                        // must exist before a cut is built.
                        var plane = beamM.BP.FindPlaneByNormal(dirNormal, false);
                        if (plane != null)
                        {
                            var position = beamM.BP.FindPositionByNormal(dirNormal);
                            if (position != CutPosition.None)
                            {
                                var newCut = new BraceShoulder()
                                {
                                    Orientation = orientation
                                };
                                newCut.Point = point;
                                newCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(point, beamM.BP.StartPlaneForDistance);
                                newCut.Position = position;

                                // The NotNullable readers are used for every value, so the cut is
                                // still built when a parameter is missing.
                                newCut.Angle = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(braceShoulderElement, "Angle"));

                                newCut.Depth1 = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(braceShoulderElement, "Depth_p"));
                                newCut.Depth2 = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(braceShoulderElement, "Depth_p"));
                                newCut.SplinterFree = ParameterUtilsAc.GetParameterValueAsBooleanNotNullableInstanceOrType(braceShoulderElement, "Splinter Free");
                                return newCut;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list for a null or empty input. Elements that are not FamilyInstances
        /// fail the recognition test and are skipped. A detail is also skipped when its location
        /// point equals, within 0.0001, that of a detail already kept. For example, points (1,2,3)
        /// and (1,2,3.00005) keep only the first.
        /// </summary>
        public static List<FamilyInstance> FindBraceShoulderByDetails(List<Element> elements)
        {
            List<FamilyInstance> details = new List<FamilyInstance>();
            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                foreach (var e in elements)
                {
                    if ((IsBraceShoulderByDetail(e as FamilyInstance)) && !details.Any(c => PointUtils.IsTwoPointsEqualByDoubleComparison(LocationUtils.GetLocationPointPoint(c), LocationUtils.GetLocationPointPoint(e), 0.0001)))
                    {
                        details.Add(e as FamilyInstance);
                    }
                }
            }
            return details;
        }

        /// <summary>
        /// Compares the lowercased command name with the two accepted names, so "BraceShoulder"
        /// matches "braceshoulder". A null element or any exception gives false.
        /// </summary>
        public static bool IsBraceShoulderByDetail(FamilyInstance e)
        {
            try
            {
                if (e != null)
                {
                    var details = new List<string>() { "simplescarf", "braceshoulder" };
                    return details.Any(c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e, false, "bririnex").ToLower());
                }
            }
            catch { }
            return false;
        }
    }
}
