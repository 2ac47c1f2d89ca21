/*
 * Lets the user pick a line-based structural framing element as a boundary, then trims or extends
 * each further picked element to it until a pick returns null. For each element, TrimExtend builds
 * a plane that holds the boundary line and intersects the element's unbounded location line with
 * it. It then moves the end chosen with the clicked point to that intersection. Next it writes
 * start or end cut data and slopes, with the branch picked by the tool mode, the plate kind and
 * membership in an external horizontal. Last it recalculates formulas for that end, repins frame
 * elements and refreshes the view.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.FrameElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;


namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    public class TrimExtendFrameElementService
    {
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// When true, steel mode still takes the non-steel slope branches, because trimAsSteel
        /// becomes false; the single-argument constructor leaves it false.
        /// </summary>
        private readonly bool _alwaysTrimAsInWoodTool;

        /// <summary>
        /// Chains to the other constructor first so _uiDoc is assigned before the flag.
        /// </summary>
        public TrimExtendFrameElementService(UIDocument uiDoc, bool alwaysTrimAsInWoodTool) : this(uiDoc)
        {
            _alwaysTrimAsInWoodTool = alwaysTrimAsInWoodTool;
        }

        public TrimExtendFrameElementService(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        /// <summary>
        /// Returns Succeeded only when at least one element was changed; a cancelled boundary pick,
        /// no changed element or any exception gives Failed.
        /// </summary>
        public Result PromtToTrimExtendFrameElement()
        {
            try
            {
                FamilyInstance boundary = GetExtendBoundary();
                if (boundary != null)
                {
                    bool atLeastOneExtended = false;
                    FamilyInstance elementToExtend = TrimExtendCommon.GetElementToExtend(_uiDoc, out XYZ clickedPoint);
                    // The loop ends when the element pick returns null; clickedPoint is refreshed
                    // with each pick and decides which end is moved.
                    while (elementToExtend != null)
                    {
                        TrimExtend(elementToExtend, boundary, clickedPoint, ref atLeastOneExtended, false);
                        elementToExtend = TrimExtendCommon.GetElementToExtend(_uiDoc, out clickedPoint);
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

            return Result.Failed;
        }

        /// <summary>
        /// Returns early and leaves the element and atLeastOneExtended untouched when the lines
        /// have no intersection or the line cannot be extended. specialCaseTrimGrider forces the
        /// frame normal as plane normal, outside the wall tool, and switches off the seventh flag
        /// passed to SetStartData/SetEndData.
        /// </summary>
        public void TrimExtend(FamilyInstance extendElement, FamilyInstance extendTo, XYZ clickedPoint, ref bool atLeastOneExtended, bool specialCaseTrimGrider = false)
        {
            Line extendLine = LocationUtils.GetLocationCurveLineAsCopy(extendElement);
            Line extendToLine = LocationUtils.GetLocationCurveLineAsCopy(extendTo);
            // Frame vectors come from the host of the boundary element and may be null.
            FrameVectors frameVectors = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(extendTo)?.Fv;
            bool isFrameElement = new CurveBasedFrameElementOfCurrentTool().AllowElement(extendElement);

            // && binds tighter than ||, so roofs always ignore host vectors, while floors ignore
            // them only outside the steel tool.
            bool ignoreHostVectors = GLOBAL_STATE.IsRoof() || GLOBAL_STATE.IsFloor() && !GLOBAL_STATE.IsSteelTool();
            if (ignoreHostVectors)
            {
                frameVectors = null;
            }

            // Fallback frame: normal is Z, LeftToRight runs along the extended line, and
            // BottomToTop = -(LeftToRight × Z). Example: a line along +X gives X × Z = (0,-1,0),
            // negated to (0,1,0).
            if (frameVectors == null)
            {
                frameVectors = new FrameVectors { Normal = XYZ.BasisZ, LeftToRight = extendLine.Direction };
                frameVectors.BottomToTop = frameVectors.LeftToRight.CrossProduct(frameVectors.Normal).Negate().Normalize();
            }

            // This normal is perpendicular to both lines, and its sign depends on the order of the
            // cross product.
            XYZ planeNormal = extendToLine.Direction.CrossProduct(extendLine.Direction).Normalize();
            // When this normal matches the frame normal in either direction, or in the special
            // case, the frame normal replaces it so its sign follows the frame; the wall tool
            // keeps the cross-product normal.
            if ((specialCaseTrimGrider || VectorUtils.IsVectorsEqualAnySide(planeNormal, frameVectors.Normal)) && !GLOBAL_STATE.IsWall())
            {
                planeNormal = frameVectors.Normal;
            }

            Plane plane = GetPlaneLineLiesOn(extendToLine, extendLine, planeNormal);
            // The extended line is made unbound so that an intersection beyond its current ends is
            // found; null means the line misses the plane, and nothing changes.
            XYZ intersection = IntersectionUtils.CurvePlaneIntersection(LineUtils.MakeLineUnbound(extendLine), plane, true);
            if (intersection == null)
            {
                return;
            }

            int extendedEnd = 0;
            // extendedEnd reports the moved end: 0 means start, any other value means end; it
            // drives the start/end branch and the formula ends below.
            Line newLine = LineUtils.ExtendLineToPoint(extendLine, intersection, clickedPoint, out extendedEnd);
            if (newLine == null)
            {
                return;
            }

            // The element is unpinned so its location can be set; only frame elements are pinned
            // again after the update.
            if (extendElement.Pinned)
            {
                extendElement.Pinned = false;
            }

            LocationUtils.SetLocationCurveCurve(extendElement, newLine);

            bool trimAsSteel = GLOBAL_STATE.IsSteelTool() && !_alwaysTrimAsInWoodTool;
            bool isInExternalHorizontal = false;
            TotalFrame frame = null;

            if (isFrameElement)
            {
                // The frame is looked up only to detect external horizontal membership; exceptions
                // while reading horizontals are swallowed and leave isInExternalHorizontal false.
                frame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(extendElement, null);
                try
                {
                    List<AdditionalElementCreateData> horizontalElements = frame?.AdditionalElementsManager?.GetAllHorizontal();
                    isInExternalHorizontal = horizontalElements != null
                        && horizontalElements
                            .Where(x => AdditionalHorizontalElementTypeExtensions.IsExternal(x.HorizontalAdditionalElementType))
                            .Any(x => x.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(extendElement.UniqueId));
                }
                catch
                {
                }

                // The plane normal is snapped to the wall frame normal when parallel either way;
                // it feeds the slope calculations below.
                if (frame != null && VectorUtils.IsVectorsEqualAnySide(planeNormal, frame.CommonWallFrameInfo.FrameV.Normal))
                {
                    planeNormal = frame.CommonWallFrameInfo.FrameV.Normal;
                }

                // The frame is kept only for external horizontals, where it is passed into the
                // formula calculation; otherwise null is passed.
                if (!isInExternalHorizontal)
                {
                    frame = null;
                }
            }

            bool isPlate = BeamCreator.IsPlateForFormulas(extendElement);
            // A top/bottom plate is either flagged by the boolean parameter or has the beam usage
            // "Board".
            bool isTopBottomPlate = (ParameterUtilsAc.HasParameter(extendElement, GLOBAL_PARAMETERS.TOP_BOTTOM_PLATE)
                                     && ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(extendElement, GLOBAL_PARAMETERS.TOP_BOTTOM_PLATE))
                                    || BeamCreator.GetBeamUsage(extendElement) == "Board";
            XYZ facing = VectorUtils.GetFacingOrientation(extendElement);

            // Start end moved. The end branch below mirrors this with SetEndData, the SLOPE_END
            // parameters and the top slope.
            if (extendedEnd == 0)
            {
                BeamCreator.SetStartData(extendElement, extendTo, true, false, false, false, !specialCaseTrimGrider, true);
                // In steel mode only one slope kind stays nonzero: plates get SLOPE_START with
                // bottom slope 0, and other elements get a bottom slope from the cut direction
                // with SLOPE_START 0.
                if (trimAsSteel)
                {
                    if (isTopBottomPlate)
                    {
                        double slope = BlockingUpdater.GetStartSlopeNewWay(extendLine.Direction, extendToLine.Direction, planeNormal, true, true, false);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_START, slope);
                        BeamCreator.SetBottomSlope(extendElement, 0d, null);
                    }
                    else
                    {
                        double slope = BeamCreator.GetSlope(GetCutDirection(extendToLine, frameVectors), frameVectors, true);
                        BeamCreator.SetBottomSlope(extendElement, slope, null);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_START, 0);
                    }
                }
                else
                {
                    // External horizontal members: plates get a start slope parameter, and other
                    // members get a stud slope plus a cutting slope.
                    if (isInExternalHorizontal)
                    {
                        if (isPlate)
                        {
                            double slope = BlockingUpdater.GetStartSlopeNewWay(extendLine.Direction, extendToLine.Direction, planeNormal, true, false, true);
                            FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_START, slope);
                        }
                        else
                        {
                            double slope = BlockingUpdater.GetStudSlopeNewWay(extendLine.Direction, facing, extendToLine.Direction);
                            BeamCreator.SetBottomSlope(extendElement, slope, null);
                            BeamCreator.SetStartSlopeCuttingElementInBPlane(extendElement, GetCuttingSlope(extendLine, extendToLine, planeNormal, extendTo, facing));
                        }
                    }
                    else if (ParameterUtilsAc.HasParameter(extendElement, GLOBAL_PARAMETERS.SLOPE_START) || ParameterUtilsAc.HasParameter(extendElement, GLOBAL_PARAMETERS.SLOPE_START_T))
                    {
                        double slope = BlockingUpdater.GetStartSlopeNewWay(extendLine.Direction, extendToLine.Direction, planeNormal, true, isTopBottomPlate || specialCaseTrimGrider, !isTopBottomPlate);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_START, slope);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_START_T, slope);
                    }
                    else
                    {
                        double slope = BlockingUpdater.GetStudSlopeNewWay(extendLine.Direction, facing, extendToLine.Direction);
                        BeamCreator.SetBottomSlope(extendElement, slope, null);
                    }

                    // Every non-steel start trim ends by setting the cutting slope in the B plane
                    // against the boundary's facing.
                    BeamCreator.SetStartSlopeCuttingElementInBPlane(extendElement, GetCuttingSlope(extendLine, extendToLine, planeNormal, extendTo, facing));
                }
            }
            else
            {
                // The end branch starts here, with the same arguments as the start call minus the
                // last flag.
                BeamCreator.SetEndData(extendElement, extendTo, true, false, false, false, !specialCaseTrimGrider);
                if (trimAsSteel)
                {
                    if (isTopBottomPlate)
                    {
                        double slope = BlockingUpdater.GetEndSlopeNewWay(extendLine.Direction, extendToLine.Direction, true, planeNormal, true);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_END, slope);
                        BeamCreator.SetTopSlope(extendElement, 0d, null);
                    }
                    else
                    {
                        double slope = BeamCreator.GetSlope(GetCutDirection(extendToLine, frameVectors), frameVectors, true);
                        BeamCreator.SetTopSlope(extendElement, slope, null);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_END, 0);
                    }
                }
                else
                {
                    if (isInExternalHorizontal)
                    {
                        if (isPlate)
                        {
                            double slope = BlockingUpdater.GetEndSlopeNewWay(extendLine.Direction, extendToLine.Direction, true, planeNormal, false);
                            FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_END, slope);
                        }
                        else
                        {
                            double slope = BlockingUpdater.GetStudSlopeNewWay(extendLine.Direction, facing, extendToLine.Direction);
                            BeamCreator.SetTopSlope(extendElement, slope, null);
                            BeamCreator.SetEndSlopeCuttingElementInBPlane(extendElement, GetCuttingSlope(extendLine, extendToLine, planeNormal, extendTo, facing));
                        }
                    }
                    else if (ParameterUtilsAc.HasParameter(extendElement, GLOBAL_PARAMETERS.SLOPE_END) || ParameterUtilsAc.HasParameter(extendElement, GLOBAL_PARAMETERS.SLOPE_END_T))
                    {
                        // Here the plate/special-case flag is the last argument, where the start
                        // version takes it fifth and adds !isTopBottomPlate.
                        double slope = BlockingUpdater.GetEndSlopeNewWay(extendLine.Direction, extendToLine.Direction, true, planeNormal, isTopBottomPlate || specialCaseTrimGrider);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_END, slope);
                        FramingParameterUtils.SetParameterValue(extendElement, GLOBAL_PARAMETERS.SLOPE_END_T, slope);
                    }
                    else
                    {
                        double slope = BlockingUpdater.GetStudSlopeNewWay(extendLine.Direction, facing, extendToLine.Direction);
                        BeamCreator.SetTopSlope(extendElement, slope, null);
                    }

                    BeamCreator.SetEndSlopeCuttingElementInBPlane(extendElement, GetCuttingSlope(extendLine, extendToLine, planeNormal, extendTo, facing));
                }
            }

            // Only the moved end has its formulas recalculated.
            CalculateFormulasForEnds endsToCalculate = extendedEnd == 0 ? CalculateFormulasForEnds.Start : CalculateFormulasForEnds.End;
            BeamAutoParameterFiller.AutoCalculateFormulas(_uiDoc.Document, frame, new List<FamilyInstance> { extendElement }, null, endsToCalculate, false);

            if (isFrameElement)
            {
                extendElement.Pinned = true;
            }

            atLeastOneExtended = true;
            // Regeneration runs after the parameters are set and before non-frame beams are cut
            // against surrounding beams.
            DocumentRefreshUtils.RegenerateWithRefreshActiveView(_uiDoc);

            if (!isFrameElement)
            {
                MultiHostCutBeamsService.CutBeamWithAroundBeams(extendElement);
            }
        }

        /// <summary>
        /// Keeps the boundary direction when the side test against LeftToRight (tolerance 0) passes
        /// or when it is parallel to BottomToTop; otherwise it is reversed. Example: boundary along
        /// -X with LeftToRight +X and BottomToTop +Y fails both tests and becomes +X.
        /// </summary>
        private static XYZ GetCutDirection(Line extendToLine, FrameVectors frameVectors)
        {
            XYZ cutDirection = extendToLine.Direction;
            if (!VectorUtils.IsVectorPointingToSide(cutDirection, frameVectors.LeftToRight, 0d) && !VectorUtils.IsVectorsEqualAnySide(cutDirection, frameVectors.BottomToTop))
            {
                cutDirection = cutDirection.Negate();
            }

            return cutDirection;
        }

        /// <summary>
        /// Negates the smallest signed slope between the extended direction and the cut plane,
        /// whose normal is the boundary's facing, measured with the element's own facing.
        /// </summary>
        private static double GetCuttingSlope(Line extendLine, Line extendToLine, XYZ planeNormal, FamilyInstance extendTo, XYZ facing)
        {
            return -AngleUtils.GetMinSlopeWithSignToCutPlane(extendLine.Direction, GetHCutPlaneNormal(extendToLine, planeNormal, extendTo), facing);
        }

        /// <summary>
        /// The result is the boundary element's facing orientation.
        /// </summary>
        private static XYZ GetHCutPlaneNormal(Line exendToLine, XYZ linesLiesOnPlaneNormal, FamilyInstance extendTo)
        {
            return VectorUtils.GetFacingOrientation(extendTo);
        }

        public FamilyInstance GetExtendBoundary()
        {
            return GetExtendBoundary(_uiDoc);
        }

        /// <summary>
        /// Static so it can be called without a service instance. The filter limits picks to
        /// line-based structural framing, and the `as` cast gives null for a cancel or a
        /// non-FamilyInstance.
        /// </summary>
        public static FamilyInstance GetExtendBoundary(UIDocument uiDoc)
        {
            LineBasedStrFramingFilter filter = new LineBasedStrFramingFilter();
            return SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, filter, Localization.GetString("messageSelectelementToExtendTo"), out XYZ _, true) as FamilyInstance;
        }

        /// <summary>
        /// Builds a plane whose origin is the boundary's start point, with one axis along the
        /// boundary line, so the plane always contains that line.
        /// </summary>
        private static Plane GetPlaneLineLiesOn(Line exendToLine, Line exendLine, XYZ frameNormal)
        {
            XYZ basisY = VectorUtils.GetPerpendicularVectorToCurveUp(exendToLine, frameNormal);
            // Falls back to the cross product of the two lines when the helper gives null, a
            // vector along the boundary, or zero.
            if (basisY == null
                || VectorUtils.IsVectorsEqualOrZero(exendToLine.Direction, basisY)
                || VectorUtils.IsVectorsEqual(basisY, XYZ.Zero))
            {
                basisY = exendToLine.Direction.CrossProduct(exendLine.Direction).Normalize();
            }

            return Plane.CreateByOriginAndBasis(exendToLine.GetEndPoint(0), basisY, exendToLine.Direction);
        }
    }
}
