/*
 * Applies one of the CalculateCoordinates elevation calculations, chosen by a short code, to each
 * element in a list. It can optionally write each result into a named length parameter on that
 * element. The CalculateCoordinates instance is built without the scratch-parameter setup, since
 * only its elevation methods are used. A second helper reports whether every element belongs to
 * the active UI document.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.ProgressBar;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    public class CalculateElevations
    {
        /// <summary>
        /// The codes are B/SB, C/SC and T/ST for shared, PB, PC and PT for project base, LB, LC and
        /// LT for the element's level, and LAB, LAC and LAT for the level above. Returns the value
        /// computed for the last element, so an empty list returns 0. A non-null precalculatedBBox
        /// is passed for every element alike, replacing each element's own box except for columns
        /// in the shared and project modes.
        /// </summary>
        public static double CalculateElevationss(string code, List<Element> elements, string parameterName, UIApplication uiApp, bool initProgress = true, Level levelForReference = null, bool useProjectElevationPropertyOnLevel = false, bool justCalculate = false, BoundingBoxXYZ precalculatedBBox = null)
        {
            double lastCalculatedLevel = 0;
            if (initProgress)
            {
                Progress.ProgressInit(elements.Count);
            }

            // Passing false skips the shared-parameter setup, which the elevation methods never
            // need.
            CalculateCoordinates calculateCoordinates = new CalculateCoordinates(uiApp, false);
            foreach (Element e in elements)
            {
                if (initProgress)
                {
                    Progress.ProgressNext();
                }
                // An unknown code leaves lastCalculatedLevel at the previous element's value (0
                // for the first element), and that value is still written below unless
                // justCalculate is set.
                switch (code)
                {
                    case "B":
                    case "SB":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateSharedElevation(e, precalculatedBBox, CalculateCoordinates.ElevationPositionType.Bottom);
                            break;
                        }
                    case "C":
                    case "SC":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateSharedElevation(e, precalculatedBBox, CalculateCoordinates.ElevationPositionType.Center);
                            break;
                        }
                    case "T":
                    case "ST":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateSharedElevation(e, precalculatedBBox, CalculateCoordinates.ElevationPositionType.Top);
                            break;
                        }
                    case "PB":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateProjectElevation(e, precalculatedBBox, CalculateCoordinates.ElevationPositionType.Bottom);
                            break;
                        }
                    case "PC":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateProjectElevation(e, precalculatedBBox, CalculateCoordinates.ElevationPositionType.Center);
                            break;
                        }
                    case "PT":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateProjectElevation(e, precalculatedBBox, CalculateCoordinates.ElevationPositionType.Top);
                            break;
                        }
                    case "LT":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateLevelElevationTopBoundingBox(e, levelForReference, useProjectElevationPropertyOnLevel, precalculatedBBox);
                            break;
                        }
                    case "LC":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateLevelElevationCenterBoundingBox(e, levelForReference, useProjectElevationPropertyOnLevel, precalculatedBBox);
                            break;
                        }
                    case "LB":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateLevelElevationBottomBoundingBox(e, levelForReference, useProjectElevationPropertyOnLevel, precalculatedBBox);
                            break;
                        }
                    case "LAT":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateLevelAboveElevationTopBoundingBox(e, levelForReference, useProjectElevationPropertyOnLevel, precalculatedBBox);
                            break;
                        }
                    case "LAC":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateLevelAboveElevationCenterBoundingBox(e, levelForReference, useProjectElevationPropertyOnLevel, precalculatedBBox);
                            break;
                        }
                    case "LAB":
                        {
                            lastCalculatedLevel = calculateCoordinates.CalculateLevelAboveElevationBottomBoundingBox(e, levelForReference, useProjectElevationPropertyOnLevel, precalculatedBBox);
                            break;
                        }

                    default:
                        break;
                }
                // The write happens only when the element has a parameter of this name that is
                // writable and of Length type; other elements are skipped silently. Parameter.Set
                // needs an open transaction on the element's document.
                if (!justCalculate)
                {
                    Parameter parameter = e.GetParameter(parameterName);
                    if (parameter != null)
                    {
                        if (!parameter.IsReadOnly)
                        {
                            if (parameter.Definition.GetDataType() == SpecTypeId.Length)
                            {
                                parameter.Set(lastCalculatedLevel);
                            }
                        }
                    }
                }
            }

            if (initProgress)
            {
                // Called only when this call itself started the progress with ProgressInit.
                Progress.ProgressMargue();
            }

            return lastCalculatedLevel;
        }

        /// <summary>
        /// Returns false as soon as one element comes from a document other than the active UI
        /// document; an empty list returns true.
        /// </summary>
        public static bool SetCalculateElevationsMenu(List<Element> elements, UIApplication uiApp)
        {
            foreach (Element item in elements)
            {
                if (!DocumentUtils.IsActiveUIDocument(uiApp, item.Document))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
