/*
 * Trims or extends framing members to a picked planar face. PromptToTrim asks for the face once,
 * then keeps asking for members until a pick gives no FamilyInstance. For each member, TrimExtend
 * moves one end of the location line to where the line, taken as unbounded, meets the face plane,
 * with the clicked point passed along to choose the end. It then writes connection data and slope
 * parameters for that end, and finally either re-pins the member or cuts it with the surrounding
 * beams. _frameHost is set per member in TrimExtend and read later by ApplySpecialCases, so the
 * slope signs follow the host of the member being processed.
 */
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementUtils.SelectionFilter;
using static BelveTra.ElementUtils.SelectionUtils;
using static BelveTra.ElementUtils.DocumentRefreshUtils;
using static BelveTra.ElementUtils.ParameterUtilsAc;
using static Ac.Mui.Localization;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using static BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.MultiHostCutBeamsService;
using static BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils;
using static BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingParameterUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    public class TrimExtendToFace
    {
        private readonly UIDocument _uiDoc;

        /// <summary>
        /// Resolved on each TrimExtend call. It is null when the member has no StudInfo, and
        /// ApplySpecialCases then treats the host as neither wall nor floor/roof.
        /// </summary>
        private Framing.FramingServices.FramingHost _frameHost;
        public TrimExtendToFace(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        /// <summary>
        /// Returns Succeeded only when at least one member changed. Cancelling the face pick,
        /// changing no member, or any exception thrown in the loop all give Cancelled.
        /// </summary>
        public Result PromptToTrim()
        {
            try
            {
                FaceAndTransfom faceToExtendTo =
                    PromptToSelectPlanarFace(_uiDoc, FramingLocalizationUtils.GetString("globalMessageSelectFaceForTrimBoundary", ""));
                if (faceToExtendTo != null)
                {
                    // The plane is taken once, so every member picked in the loop is trimmed to
                    // the same plane.
                    Plane facePlane = faceToExtendTo.GetPlane();
                    bool atLeastOneExtended = false;
                    FamilyInstance extendElement = GetElementToExtend(facePlane, out XYZ clickedPoint);
                    while (extendElement != null)
                    {
                        TrimExtend(extendElement, facePlane, clickedPoint, ref atLeastOneExtended);
                        extendElement = GetElementToExtend(facePlane, out clickedPoint);
                    }

                    if (atLeastOneExtended)
                    {
                        return Result.Succeeded;
                    }
                }
            }
            catch 
            {
               
            }

            return Result.Cancelled;
        }

        /// <summary>
        /// atLeastOneExtended is only ever set to true, so a true value coming from the caller
        /// survives. The order matters: the frame host is resolved first, because the pin-or-cut
        /// choice and ApplySpecialCases both depend on it.
        /// </summary>
        public void TrimExtend(FamilyInstance extendElement, Plane facePlane, XYZ clickedPoint,
            ref bool atLeastOneExtended, bool specialCaseTrimGrider = false)
        {
            FamilyInstance extendTo = null;
            // extendLine is a copy taken before the move. Its Direction is what the slope
            // calculations later use.
            Line extendLine = extendElement.GetLocationCurveLineAsCopy();
            _frameHost = StudInfo.GetStudInfoFromElement(extendElement)
                ?.GetFrameHost(extendElement.Document);

            bool extendedElementIsFrameElement = GLOBAL_STATE
                .IsValidFrameHostPredicate().Invoke(_frameHost?.ParentHost);
            // Returns -1 when nothing moved (no intersection, or no new line); otherwise 0 for the
            // start end and 1 for the end end. The -1 case skips every later step.
            int endPointExtended = LengthenShortenElement(extendElement, extendLine, clickedPoint, facePlane);
            if (endPointExtended != -1)
            {
                // extendTo is still null at this point, so the connection data is written without
                // a target element.
                SetConnectionParameters(extendElement, extendTo, endPointExtended);
                SetSlopes(extendElement, extendLine, endPointExtended, facePlane);
                PinAndCutExtendedElementIfNeeded(extendElement, extendedElementIsFrameElement);
                atLeastOneExtended = true;
            }
        }

        /// <summary>
        /// For the moved end: under the steel tool, the stud slope is written and the plain slope
        /// parameter is zeroed. Otherwise, plate slopes are used when the member has either slope
        /// parameter for that end, and stud slopes when it has neither. The in-plane cutting slope
        /// is the negated signed minimum slope between the line direction and the face normal.
        /// </summary>
        private void SetSlopes(FamilyInstance extendElement, Line extendLine, int endPointExtended, Plane facePlane)
        {
            bool isSteelTool = GLOBAL_STATE.IsSteelTool();
            XYZ extendElementFacing = extendElement.GetFacingOrientation();
            if (endPointExtended == 0)
            {
                if (isSteelTool)
                {
                    SetStudSlopes(facePlane, extendElementFacing, extendElement, extendLine.Direction, endPointExtended);
                    extendElement.SetParameterValue(GLOBAL_PARAMETERS.SLOPE_START, 0);
                }
                else
                {
                    
                    if (IsNoggingOrPlate(extendElement, endPointExtended))
                    {
                        SetPlateSlopes(facePlane, extendElementFacing, extendElement, extendLine.Direction,
                            endPointExtended);
                    }
                    else
                    {
                        SetStudSlopes(facePlane, extendElementFacing, extendElement, extendLine.Direction,
                            endPointExtended);
                    }
                }

                // The in-plane cutting slope at the start is set for both kinds, as the end branch
                // below sets it at the end.
                extendElement.SetStartSlopeCuttingElementInBPlane(-AngleUtils
                    .GetMinSlopeWithSignToCutPlane(extendLine.Direction, facePlane.Normal, extendElementFacing));
            }
            else
            {
                if (isSteelTool)
                {
                    SetStudSlopes(facePlane, extendElementFacing, extendElement, extendLine.Direction, endPointExtended);
                    extendElement.SetParameterValue( GLOBAL_PARAMETERS.SLOPE_END, 0);
                }
                else
                {
                    if (IsNoggingOrPlate(extendElement, endPointExtended))
                    {
                        SetPlateSlopes(facePlane, extendElementFacing, extendElement, extendLine.Direction,
                            endPointExtended);
                    }
                    else
                    {
                        SetStudSlopes(facePlane, extendElementFacing, extendElement, extendLine.Direction,
                            endPointExtended);
                    }
                }

                extendElement.SetEndSlopeCuttingElementInBPlane(-AngleUtils.GetMinSlopeWithSignToCutPlane(
                    extendLine.Direction, facePlane.Normal, extendElementFacing));
            }
        }

        /// <summary>
        /// Checks the plain and the _T parameter for the chosen end. For example, endPointExtended
        /// 1 tests SLOPE_END, then SLOPE_END_T.
        /// </summary>
        private static bool IsNoggingOrPlate(FamilyInstance extendElement, int endPointExtended)
        {
            return extendElement.HasParameter(endPointExtended == 0
                ? GLOBAL_PARAMETERS.SLOPE_START
                : GLOBAL_PARAMETERS.SLOPE_END) || extendElement.HasParameter(endPointExtended == 0
                ? GLOBAL_PARAMETERS.SLOPE_START_T
                : GLOBAL_PARAMETERS.SLOPE_END_T);
        }

        /// <summary>
        /// A measuring plane with a normal built from the member direction and facing is
        /// intersected with the face plane. Only the Direction of that intersection line is read,
        /// and the direction of a plane–plane intersection depends only on the two normals. Placing
        /// the measuring plane through XYZ.Zero therefore does not change the result.
        /// </summary>
        private void SetStudSlopes(Plane facePlane, XYZ extendElementFacing, FamilyInstance extendElement,
            XYZ extendLineDirection, int extendEndPoint)
        {
            XYZ measuringNormal = BlockingUpdater
                .GetStudSlopesMeasuringPlaneNormal(extendLineDirection, extendElementFacing);

            Line lineMeasure = IntersectionUtils.PlanePlaneIntersection(facePlane,
                Plane.CreateByNormalAndOrigin(measuringNormal, XYZ.Zero));

            if (extendEndPoint == 0)
            {
                double slopeExtend = BlockingUpdater
                    .GetStudSlopeNewWay(extendLineDirection, extendElementFacing, lineMeasure.Direction);

                // End 0 goes to the bottom slope and end 1 to the top slope.
                extendElement.SetBottomSlope(slopeExtend);
            }
            else
            {
                double slopeExtend = BlockingUpdater.GetStudSlopeNewWay(extendLineDirection,
                    extendElementFacing,
                    lineMeasure.Direction);
                extendElement.SetTopSlope(slopeExtend);
            }
        }
        /// <summary>
        /// Uses the same measurement as SetStudSlopes, but passes the slope through
        /// ApplySpecialCases and writes the same value to both the plain and the _T parameter of
        /// that end.
        /// </summary>
        private void SetPlateSlopes(Plane facePlane, XYZ extendElementFacing, FamilyInstance extendElement,
            XYZ extendLineDirection, int extendEndPoint)
        {
            XYZ measuringNormal = BlockingUpdater
                .GetStudSlopesMeasuringPlaneNormal(extendLineDirection, extendElementFacing);

            Line lineMeasure = IntersectionUtils.PlanePlaneIntersection(facePlane,
                Plane.CreateByNormalAndOrigin(measuringNormal, XYZ.Zero));

            if (extendEndPoint == 0)
            {
                double slopeExtend = BlockingUpdater
                    .GetStudSlopeNewWay(extendLineDirection, extendElementFacing, lineMeasure.Direction);
                slopeExtend = ApplySpecialCases(slopeExtend, extendElement);
                extendElement.SetParameterValue(GLOBAL_PARAMETERS.SLOPE_START, slopeExtend);
                extendElement.SetParameterValue(GLOBAL_PARAMETERS.SLOPE_START_T, slopeExtend);
            }
            else
            {
                double slopeExtend = BlockingUpdater.GetStudSlopeNewWay(extendLineDirection,
                    extendElementFacing,
                    lineMeasure.Direction);
                slopeExtend = ApplySpecialCases(slopeExtend, extendElement);
                extendElement.SetParameterValue(GLOBAL_PARAMETERS.SLOPE_END, slopeExtend);
                extendElement.SetParameterValue(GLOBAL_PARAMETERS.SLOPE_END_T, slopeExtend);
            }
        }

        /// <summary>
        /// Sign rules, traced for slope 0.2: a wall host returns 0.2. A floor/roof host returns
        /// -0.2 and skips the later check. Any other host, including null, returns -0.2 when the
        /// beam usage is "Girder Joist", or when the member is a plate for formulas and
        /// GLOBAL_STATE.IsRoof() holds; otherwise it returns 0.2.
        /// </summary>
        private double ApplySpecialCases(double slope, FamilyInstance extendElement)
        {
            bool isWall = _frameHost?.IsWall() ?? false;
            if (isWall)
            {
                return slope;
            }

            bool isFloorRoofBeam = _frameHost?.IsFloorRoof() ?? false;
            // Walls have already returned, so this starts true and only the floor/roof case clears
            // it.
            bool addSpecialCaseNewEngineCustomer = !isWall;
            if (isFloorRoofBeam)
            {
                slope = -slope;
                addSpecialCaseNewEngineCustomer = false;
            }

            if (addSpecialCaseNewEngineCustomer)
            {
                // Because | binds tighter than &&, the plate test reads IsPlateForFormulas() &&
                // (IsRoof() | isFloorRoofBeam), and isFloorRoofBeam is false whenever this branch
                // runs.
                if (extendElement.GetBeamUsage() == "Girder Joist"
                    || (extendElement.IsPlateForFormulas() && GLOBAL_STATE.IsRoof() |isFloorRoofBeam))
                {
                    slope = -slope;
                }
            }

            return slope;
        }

        private int LengthenShortenElement(FamilyInstance extendElement, Line extendLine, XYZ clickedPoint,
            Plane facePlane)
        {
            int endPointExtended = -1;
            // The line is made unbounded so that the face can be reached beyond the current ends
            // (extending) as well as between them (trimming). A null result returns -1.
            XYZ intersectionWithFace =
                IntersectionUtils.CurvePlaneIntersection(LineUtils.MakeLineUnbound(extendLine), facePlane);
            if (intersectionWithFace != null)
            {
                Line lineTmp = LineUtils.ExtendLineToPoint(extendLine, intersectionWithFace, clickedPoint,
                    out endPointExtended);
                if (lineTmp != null)
                {
                    // The member is unpinned so its location curve can be set.
                    // PinAndCutExtendedElementIfNeeded pins it again only for frame members.
                    if (extendElement.Pinned)
                    {
                        extendElement.Pinned = false;
                    }

                    extendElement.SetLocationCurveCurve(lineTmp);
                }
            }

            return endPointExtended;
        }

        private void SetConnectionParameters(FamilyInstance extendElement, FamilyInstance extendTo,
            int endPointExtended)
        {
            // The start branch passes one more trailing argument (true) than the end branch.
            if (endPointExtended == 0)
            {
                extendElement.SetStartData(extendTo, true, true, true, false, false, true);
            }
            else
            {
                extendElement.SetEndData(extendTo, true, true, true, false, false);
            }
        }

        /// <summary>
        /// Frame members are pinned again. All other members are cut with the surrounding beams
        /// after the regeneration, so the model already shows the new location when the cut runs.
        /// </summary>
        private void PinAndCutExtendedElementIfNeeded(FamilyInstance extendElement, bool extendedElementIsFrameElement)
        {
            if (extendedElementIsFrameElement)
            {
                extendElement.Pinned = true;
            }

            _uiDoc.RegenerateWithRefreshActiveView();
            if (!extendedElementIsFrameElement)
            {
                CutBeamWithAroundBeams(extendElement);
            }
        }
        
        /// <summary>
        /// Both filters must accept the element. The second is built from the face plane, so what
        /// can be picked depends on the face chosen earlier, unlike
        /// TrimExtendCommon.GetElementToExtend.
        /// </summary>
        public FamilyInstance GetElementToExtend(Plane facePlane, out XYZ clickedPoint)
        {
            LogicalAndSelectionFilter selectionFilter = new LogicalAndSelectionFilter(new ISelectionFilter[]
            {
                new BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements.LineBasedStrFramingFilter(),
                new BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.LocationLineNotParallelToPlane(facePlane)
            });

            FamilyInstance extendElement =
            PromptUserToSelectInModel(_uiDoc, ObjectType.Element, selectionFilter,
                Ac.Mui.Localization.GetString("messageSelectelementToExtend"), out clickedPoint) as FamilyInstance;

            return extendElement;
        }
    }
}
