/*
 * Writes load and eccentricity values onto structural framing beams, taken from the "PKE" family
 * framing members that meet each beam on the same level and share its location mark at one of
 * their ends. SetLoads collects all structural framing in the active document once. For each given
 * beam it filters those candidates, intersects their location lines with the beam's line and sorts
 * every hit to the left or right side of the beam. On each side the candidate with the largest "g"
 * wins. The side with the larger g fills the *_max parameters and the other side fills *_min, with
 * zeros written where a side has no candidate.
 */
using Ac.Mui;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.Common.Controls.DefineConnections
{
    public class SetLoad
    {
        #region Private Fields

        /// <summary>
        /// Stored at construction and used only to reach the active document when collecting
        /// candidate framing.
        /// </summary>
        private UIApplication _uiApp;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Only stores the application; no document is read until SetLoads runs.
        /// </summary>
        public SetLoad(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Each entry supplies a beam element and its level. goodCooperation is written unchanged
        /// to every beam that gets past the straight-line check.
        /// </summary>
        public void SetLoads(HashSet<ElementInfoCS> elementsInfo, string accordingTo, bool goodCooperation)
        {
            string FramingLocationMark = "Location Mark";
            string FramingStartLocationMark = "Start Location Mark";
            string FramingEndLocationMark = "End Location Mark";
            int i = 0;

            string label = Localization.GetString("labelElement");
            // Collected once per call from the active document. The query below filters this list
            // again for every beam, because LINQ defers execution until the foreach enumerates it.
            var curtainWallByLevel1 = CollectorUtils.GetElementsByTypeAndCategory(_uiApp.ActiveUIDocument.Document, typeof(FamilyInstance), BuiltInCategory.OST_StructuralFraming);

            foreach (ElementInfoCS pole in elementsInfo)
            {
                {
                    Element elementStructuralFraming = pole.Element;

                    // Any exception while handling one beam is swallowed and the loop moves on to
                    // the next beam. Parameters already written to that beam before the failure
                    // keep their new values.
                    try
                    {
                        i++;
                        // The beam's type element supplies "b", the frame width used in the
                        // eccentricity formulas below.
                        Element elementType = CollectorUtils.GetElement(elementStructuralFraming.Document, elementStructuralFraming.GetTypeId());

                        double frameWidth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(elementType, "b");

                        string flmElem = ParameterUtilsAc.GetParameterValueString(elementStructuralFraming, FramingLocationMark);
                        string flmStartElem = ParameterUtilsAc.GetParameterValueString(elementStructuralFraming, FramingStartLocationMark);
                        string flmEndElem = ParameterUtilsAc.GetParameterValueString(elementStructuralFraming, FramingEndLocationMark);
                        // Candidates must match this level by plain string equality with their own
                        // ElementInfoCS level.
                        string levelElem = pole.Level;

                        Curve locationCurveCurveFraming = LocationUtils.GetLocationCurveCurve(elementStructuralFraming);
                        // Curved beams such as arcs are skipped before any parameter is written,
                        // so their existing values stay as they were.
                        if (!(locationCurveCurveFraming is Line))
                        {
                            continue;
                        }

                        // Runs from the beam's start point to its end point. It is the reference
                        // against which each candidate's direction is classified as left or right.
                        XYZ vectorElement = CurveUtils.GetEndPoint(locationCurveCurveFraming, 1) - CurveUtils.GetEndPoint(locationCurveCurveFraming, 0);

                        // Both start at double.MinValue, so the first real g found on a side
                        // always beats it. If neither side finds a candidate, both stay equal, and
                        // the branch at 148 then writes nothing.
                        double minGColumn = double.MinValue;
                        double maxGColumn = double.MinValue;

                        Element minColumn = null;
                        Element maxColumn = null;

                        double? minQ = null;
                        double? maxQ = null;

                        // A candidate must belong to a family whose name starts with "PKE"
                        // (ordinal, case-sensitive), sit on the beam's level, and have a start or
                        // end location mark equal to the beam's location mark. The let clauses run
                        // for every framing element before the where clause, so every location
                        // curve is read on each enumeration.
                        var classCurtainWall = from item in curtainWallByLevel1
                                               let familyInstance = item as FamilyInstance
                                               let ei = new ElementInfoCS(familyInstance, true)
                                               let familyName = familyInstance.Symbol.Family.Name
                                               let flm = ParameterUtilsAc.GetParameterValueString(item, FramingLocationMark)
                                               let flmStart = ParameterUtilsAc.GetParameterValueString(item, FramingStartLocationMark)
                                               let flmEnd = ParameterUtilsAc.GetParameterValueString(item, FramingEndLocationMark)
                                               let level = ei.Level
                                               let locationCurveCurve = LocationUtils.GetLocationCurveCurve(familyInstance)
                                               let startPoint = CurveUtils.GetEndPoint(locationCurveCurve, 0)
                                               let endPoint = CurveUtils.GetEndPoint(locationCurveCurve, 1)
                                               where familyName.StartsWith("PKE", StringComparison.Ordinal) && level == levelElem && (flmElem == flmStart || flmElem == flmEnd)
                                               select new { familyInstance, id = familyInstance.Id.IntegerValue, familyName, flm, flmStart, flmEnd, level, startPoint, endPoint, locationCurveCurve };

                        foreach (var curtain in classCurtainWall)
                        {
                            // Candidates without a value for g are ignored entirely and cannot win
                            // either side.
                            double? g = ParameterUtilsAc.GetParameterValueAsDoubleNullable(curtain.familyInstance, "g");
                            if (!g.HasValue)
                            {
                                continue;
                            }

                            // Candidates whose location line yields no intersection point with the
                            // beam's line are skipped.
                            XYZ pointIntersection = IntersectionUtils.GetLinesIntersectionPoint(curtain.locationCurveCurve as Line, locationCurveCurveFraming as Line);
                            if (pointIntersection is null)
                            {
                                continue;
                            }

                            XYZ vectorPillar = null;
                            double extension = 0;

                            // The candidate end nearer the intersection is taken as the one
                            // meeting the beam. vectorPillar then points from the intersection
                            // toward the far end, and the extension is read from the near end.
                            // Example: start 0.1 away and end 3.0 away gives a vector toward the
                            // end and uses "Start Extension".
                            if (pointIntersection.DistanceTo(curtain.startPoint) < pointIntersection.DistanceTo(curtain.endPoint))
                            {
                                vectorPillar = (curtain.endPoint - pointIntersection).Normalize();
                                extension = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(curtain.familyInstance, "Start Extension");
                            }
                            else
                            {
                                vectorPillar = (curtain.startPoint - pointIntersection).Normalize();
                                extension = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(curtain.familyInstance, "End Extension");
                            }

                            // Only Right and Left are handled; any other result leaves the
                            // candidate unused.
                            switch (VectorUtils.GetVectorDirection(vectorElement, vectorPillar))
                            {
                                case VectorDirection.Right:
                                    // The right side keeps its largest g together with that member
                                    // and its extension. The strict comparison keeps the first
                                    // candidate met when g values tie.
                                    if (g > maxGColumn)
                                    {
                                        maxGColumn = g.Value;
                                        maxColumn = curtain.familyInstance;
                                        maxQ = extension;
                                    }
                                    break;

                                case VectorDirection.Left:
                                    // The left side likewise keeps its largest g, but in the min*
                                    // variables.
                                    if (g > minGColumn)
                                    {
                                        minGColumn = g.Value;
                                        minColumn = curtain.familyInstance;
                                        minQ = extension;
                                    }
                                    break;
                            }
                        }

                        // Written before the load values, so it stays set even if a later write
                        // throws.
                        ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "Beam_Slab_Good_Coop", goodCooperation);

                        // The side with the larger g goes to *_max and the other to *_min, and a
                        // tie puts the left side in *_max. With one side missing, that side still
                        // holds double.MinValue, so the found side always lands in *_max. Example:
                        // right only with g = 5 gives MinValue >= 5 false, so the else branch
                        // writes *_max from maxColumn.
                        if (minGColumn >= maxGColumn)
                        {
                            if (minColumn is not null)
                            {
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_max", minGColumn);
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_er_max", ParameterUtilsAc.GetParameterValue(minColumn, "q_er"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_fl_max", ParameterUtilsAc.GetParameterValue(minColumn, "g_fl"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_max", ParameterUtilsAc.GetParameterValue(minColumn, "q"));
                                // The eccentricity is half the frame width minus half the
                                // extension. For example, b = 0.4 and extension 0.1 give 0.2 −
                                // 0.05 = 0.15. minQ is nullable, but it is always set whenever
                                // minColumn is.
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "e_max", frameWidth / 2 - minQ / 2);
                            }

                            if (maxColumn is not null)
                            {
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_min", maxGColumn);
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_er_min", ParameterUtilsAc.GetParameterValue(maxColumn, "q_er"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_fl_min", ParameterUtilsAc.GetParameterValue(maxColumn, "g_fl"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_min", ParameterUtilsAc.GetParameterValue(maxColumn, "q"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "e_min", frameWidth / 2 - maxQ / 2);
                            }
                        }
                        else
                        {
                            if (maxColumn is not null)
                            {
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_max", maxGColumn);
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_er_max", ParameterUtilsAc.GetParameterValue(maxColumn, "q_er"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_fl_max", ParameterUtilsAc.GetParameterValue(maxColumn, "g_fl"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_max", ParameterUtilsAc.GetParameterValue(maxColumn, "q"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "e_max", frameWidth / 2 - maxQ / 2);
                            }

                            if (minColumn is not null)
                            {
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_min", minGColumn);
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_er_min", ParameterUtilsAc.GetParameterValue(minColumn, "q_er"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_fl_min", ParameterUtilsAc.GetParameterValue(minColumn, "g_fl"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_min", ParameterUtilsAc.GetParameterValue(minColumn, "q"));
                                ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "e_min", frameWidth / 2 - minQ / 2);
                            }
                        }

                        // When fewer than two sides had a candidate, the *_min values are reset to
                        // zero. The single found side has already written *_max, so nothing from
                        // it is lost.
                        if (minColumn is null || maxColumn is null)
                        {
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_min", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_er_min", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_fl_min", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_min", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "e_min", 0);
                        }

                        // With no candidate on either side, *_max is zeroed as well, clearing any
                        // values left from earlier runs.
                        if (minColumn is null && maxColumn is null)
                        {
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_max", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_er_max", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "g_fl_max", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "q_max", 0);
                            ParameterUtilsAc.SetParameterValue(elementStructuralFraming, "e_max", 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Zeroes g, q_er, g_fl and q for both max and min. Unlike the zeroing in SetLoads, it
        /// leaves e_max, e_min and Beam_Slab_Good_Coop unchanged.
        /// </summary>
        private void SetDefaultValues(Element element)
        {
            ParameterUtilsAc.SetParameterValue(element, "g_max", 0);
            ParameterUtilsAc.SetParameterValue(element, "q_er_max", 0);
            ParameterUtilsAc.SetParameterValue(element, "g_fl_max", 0);
            ParameterUtilsAc.SetParameterValue(element, "q_max", 0);

            ParameterUtilsAc.SetParameterValue(element, "g_min", 0);
            ParameterUtilsAc.SetParameterValue(element, "q_er_min", 0);
            ParameterUtilsAc.SetParameterValue(element, "g_fl_min", 0);
            ParameterUtilsAc.SetParameterValue(element, "q_min", 0);
        }
        #endregion Private Methods
    }
}
