/*
 * Carries frame-level parts (splits, bracing and brace-group managers, bottom pad and top cover
 * models, detail identity) and static helpers that find the curve each kind of frame segment
 * offers noggings to stop at. The bottom, top, stud, end and vertical helpers read the segment's
 * beams from the document. Some of them also report the element that produced the curve, or the
 * segment's own profile curve when it has no beams. Exceptions are swallowed, so callers get null,
 * an empty list or a partial list instead of an error. Bottom curves, and top curves when the
 * orientation step succeeds, are turned to run in the frame's start-to-end direction.
 */
using BelveTra.CompoundStructureExtensions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.External;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.SplitExtentions;
using BelveTra.WorkshopDrawings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using Transform = Autodesk.Revit.DB.Transform;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public partial class TotalFrame
    {
        /// <summary>
        /// включает все спреды всех элеементов рамы
        /// double это толщина спреда а NOGGING_TYPE это тип элемента
        /// </summary>
        public FrameSplits SplitsOfFrame = new FrameSplits();

        public FrameDataExtension ExternalAdditionalFrameElements { get; set; } = new FrameDataExtension();

        public FrameDetailsIdentity FrameDetailsId { get; set; } = new FrameDetailsIdentity();
        public BracingManager BracingManager { get; set; } = new BracingManager();
        public BraceGroupManager BracingGroupManager { get; set; } = new BraceGroupManager(); 
        public BottomProfileModelBase BottomPad { get; set; } = new BottomProfileModelBase();
        public TopProfileModelBase TopCover { get; set; } = new TopProfileModelBase();

        /// <summary>
        /// added in version 0.8.5 used in inside out mode
        /// </summary>
        [XmlIgnore]
        public double? CurrentLayerWidthOverride = null;

        public IFamilySymbolAndDimensionDataProvider FamilySymbolAndDimensionProvider = new FamilySymbolAndDimensionDataProvider();


        public TotalFrame()
        { }

        #region GET BOTTOM SEGMENTS FOR NOGGINGS


        /// <summary>
        /// Measures from the point to the midpoint of each bottom ridge beam, using GetDistance
        /// with the frame's LeftToRight vector, and keeps the nearest. Example: distances 0.5 and
        /// 0.2 pick the second ridge, because it is below 0.3. With no ridges, FirstOrDefault
        /// yields null, the Distance read throws, and the catch returns null.
        /// </summary>
        private Element GetBottomCornerRidgeClosestTo(XYZ point, Document doc)
        {
            try
            {
                var maybe = GetBottomRidgeBeams(doc, this)
                    .Select(x => new
                    {
                        Ridge = x,
                        Distance = point.GetDistance(x.GetLocationCurveCurve().GetMiddlePointOfCurve(), CommonWallFrameInfo.FrameV.LeftToRight)
                    })
                .OrderBy(x => x.Distance).FirstOrDefault();

                if (maybe.Distance < 0.3)
                {
                    return maybe.Ridge;
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// the method for connecting noggings without beams
        /// below header
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="segment"></param>
        /// <returns></returns>
        public static Curve GetBottomSegmentLineForNoggingsNoBeams(WallFramingManager frameManager, Document doc, ProfileSegment segment, TotalFrame totalWallFrame, FrameDatumPlane profilePlane, bool useZeroOffsetForReal = false)
        {
            // Convenience overload that discards the reported element and plane.
            Element element;
            EndLengthen plane;
            return GetBottomSegmentLineForNoggingsNoBeams(out element, out plane, frameManager, doc, segment, totalWallFrame, profilePlane, useZeroOffsetForReal);
        }

        //0.4.0 addition
        //NOTE this is the main method for all noggings even full
        /// <summary>
        /// the method for connecting noggings without beams
        /// below header
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="segment"></param>
        /// <returns></returns>
        public static Curve GetBottomSegmentLineForNoggingsNoBeams(out Element elementUsedToGenerateCurve, out EndLengthen curvePlane, WallFramingManager frameManager, Document doc, ProfileSegment segment, TotalFrame frame, FrameDatumPlane profilePlane, bool useZeroOffsetForReal = false)
        {
            // The out values are assigned before any work, so they keep these defaults when a
            // later step throws. curvePlane is null when segment is null.
            elementUsedToGenerateCurve = null;
            curvePlane = segment?.CurveFacePlane;
            try
            {
                // The slope rotation only feeds the pitch test for corner ridges further down.
                var rotate = frame.IsBottomRotateBySlope();
                try
                {
                    //noggings have to stop at the middle line of header, new noggings will stop at the last beam before this element
                    Curve c;
                    BottomProfileInsertLineCalculator calculator = new BottomProfileInsertLineCalculator(frameManager, 0d);
                    // With zero offset requested, the insert line sits at the first beam's bottom
                    // and no generating element is reported.
                    if (useZeroOffsetForReal)
                    {
                        c = calculator.GetBottomSegmentInsertCurve2(segment, PlateInsertLineType.FirstBeamBottom);
                    }
                    else
                    {
                        // Otherwise the segment's last beam is reported, while the curve itself
                        // comes from the last connectable beam centre.
                        elementUsedToGenerateCurve = segment.GetAllBeams(doc).LastOrDefault();
                        c = calculator.GetBottomSegmentInsertCurve2(segment, PlateInsertLineType.LastConnectableBeamCenter);
                        // With no beam of its own, the element is looked up as the beam the bottom
                        // connects to near the curve's midpoint.
                        if (elementUsedToGenerateCurve == null)
                        {
                            elementUsedToGenerateCurve = BeamCreator.GetConnectsToBeamOnBottom(doc, frame, c.GetMiddlePointOfCurve(), segment);
                        }

                        try
                        {
                            // As a last resort, only when bottom corner ridges are enabled and the
                            // segment's pitch is perpendicular, the nearest bottom corner ridge is
                            // used. A failure here leaves the element null but keeps the curve.
                            if (elementUsedToGenerateCurve == null && frame.GetDefaultFrameInfo().RidgeSettings.IsBottomCornerRidges() && ProfileSegment.CurrentPitchIsPerpendicular(segment.GetRealPitch(rotate, frame.CommonWallFrameInfo.FrameV.BottomToTop)))
                            {
                                elementUsedToGenerateCurve = frame.GetBottomCornerRidgeClosestTo(c.GetMiddlePointOfCurve(), doc);
                            }
                        }
                        catch
                        { }
                    }
                    // Orienting every nogging line the same way lets later steps treat start and
                    // end uniformly.
                    c = CurveUtils.MakeCurveGoDirection(c, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ());
                    return c;
                }
                catch
                {

                }
            }
            catch
            {

            }
            // Reached only when an exception was swallowed above.
            return null;
        }

        /// <summary>
        /// Convenience overload that discards the reported element and plane.
        /// </summary>
        public static Curve GetTopSegmentLineForNoggingsNoBeams(WallFramingManager frameManager, Document doc, ProfileSegment segment, TotalFrame totalWallFrame, FrameDatumPlane profilePlane, bool useZeroOffsetForReal = false)
        {
            Element element;
            EndLengthen plane;
            return GetTopSegmentLineForNoggingsNoBeams(frameManager, out element, out plane, doc, segment, totalWallFrame, profilePlane, useZeroOffsetForReal);
        }

        /// <summary>
        /// the method for connecting noggings without beams
        /// below header
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="segment"></param>
        /// <returns></returns>
        public static Curve GetTopSegmentLineForNoggingsNoBeams(WallFramingManager frameManager, out Element elementUsedToGenerateCurve, out EndLengthen curvePlane, Document doc, ProfileSegment segment, TotalFrame frame, FrameDatumPlane profilePlane, bool useZeroOffsetForReal = false)
        {
            elementUsedToGenerateCurve = null;
            curvePlane = segment?.CurveFacePlane;
            // The raw profile curve is taken before the try, so a calculator failure still returns
            // it, oriented. A null segment throws here, outside any catch.
            Curve c = segment.ProfileCurve.GetCurve();
            try
            {
                var offsetProvider = new TopProfileInsertLineCalculator(frameManager, 0d);
                if (useZeroOffsetForReal)
                {
                    c = offsetProvider.GetTopInsertCurve(segment, PlateInsertLineType.FirstBeamBottom);
                }
                else
                {
                    elementUsedToGenerateCurve = segment.GetAllBeams(doc).LastOrDefault();
                    c = offsetProvider.GetTopInsertCurve(segment, PlateInsertLineType.LastConnectableBeamCenter);
                    try
                    {
                        // The top path computes the rotation inside the ridge check, so a failure
                        // there only skips the ridge lookup.
                        var rotate = frame.IsTopRotateBySlope();
                        if (elementUsedToGenerateCurve == null && frame.GetDefaultFrameInfo().RidgeSettings.IsTopCornerRidges() && ProfileSegment.CurrentPitchIsPerpendicular(segment.GetRealPitch(rotate, frame.CommonWallFrameInfo.FrameV.BottomToTop)))
                        {
                            // Mirrors the bottom path with top corner ridges. The bottom path's
                            // extra lookup of the beam the segment connects to has no counterpart
                            // here.
                            elementUsedToGenerateCurve = frame.GetTopCornerRidgeClosestTo(c.GetMiddlePointOfCurve(), doc);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
            // The orientation step sits outside the try, so an exception here reaches the caller.
            return CurveUtils.MakeCurveGoDirection(c, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ());
        }

        /// <summary>
        /// 0.4.12
        /// This method is no longer used, because in version 0.4.12
        /// stud detection was directly included in the method
        /// </summary>
        /// <param name="generatedLine"></param>
        /// <param name="generatingElementLine"></param>
        /// <returns></returns>
        private static Curve NotShorterThen(Line generatedLine, Line generatingElementLine)
        {
            try
            {
                if (generatingElementLine != null)
                {
                    var translateToElement = CurveUtils.GetTranslateVectorBetweenParallelLines(generatingElementLine, generatedLine);
                    return generatingElementLine.MoveBy(translateToElement);
                }

            }
            catch
            {

            }
            return generatedLine;
        }

        //0.4.12
        public static List<Tuple<Curve, FamilyInstance>> GetStudLineForNogingsNoBeams(VerticalFrameSegment segment, Document doc, TotalFrame frame, FrameDatumPlane profilePlane = null)
        {
            var result = new List<Tuple<Curve, FamilyInstance>>();

            if (segment != null)
            {
                try
                {
                    Func<FamilyInstance, bool> facesLeftToRight = fi => VectorUtils.IsVectorsEqualAnySide(fi.FacingOrientation, frame.CommonWallFrameInfo.FrameV.LeftToRight);

                    var beams = segment.GetAllBeams(doc);
                    if (beams.Count > 0)
                    {
                        foreach (var fi in beams.Where(facesLeftToRight))
                        {
                            var c = fi.GetLocationCurveCurve();
                            FamilyInstance f = fi;
                            // For a segment tagged as a splitting element that must not set
                            // flanges, the curve is kept but no instance is paired with it.
                            if (segment.TMP_TAG == GLOBAL_PARAMETERS.IsSplittingElementDoNotSetFalanges)
                            {
                                f = null;
                            }
                            result.Add(new Tuple<Curve, FamilyInstance>(c, f));
                        }
                    }
                }
                catch
                {

                }

            }
            return result;
        }

        /// <summary>
        /// The lines noggings stop at on a frame end: the line of the innermost end stud, or with
        /// toExternalWallEndStud the lines of all end studs (the outermost last); the end
        /// segment's own line when it has no studs.
        /// </summary>
        public static List<Tuple<Curve, FamilyInstance>> GetSideSegmentLineForNogingsNoBeams(FrameDatumPlane profilePlane, EndFrameSegment segment, Document doc,
            XYZ frameStartToEndDir, TotalFrame frame, bool toExternalWallEndStud)
        {
            var result = new List<Tuple<Curve, FamilyInstance>>();
            try
            {
                // Ordered from the frame's inside outwards: a left end lies against the start.
                XYZ outwards = segment.Side == FrameSide.Left ? frameStartToEndDir.Negate() : frameStartToEndDir;
                // Beams without a location curve are dropped. Sorting by the midpoint's dot
                // product with the outward direction puts the innermost stud first. Example: right
                // end, direction (1,0,0), studs with midpoints at x=10 and x=10.15 sort as 10 then
                // 10.15, so Take(1) returns the x=10 stud.
                var beams = segment.GetAllBeams(doc).Where(x => x.GetLocationCurveCurve() != null)
                    .OrderBy(x => x.GetLocationCurveCurve().Evaluate(0.5, true).DotProduct(outwards)).ToList();

                foreach (var beam in toExternalWallEndStud ? beams : beams.Take(1))
                {
                    result.Add(new Tuple<Curve, FamilyInstance>(beam.GetLocationCurveCurve(), beam));
                }
                // A segment without studs falls back to its profile curve, paired with no
                // instance.
                if (!result.Any() && segment.ProfileCurve != null)
                {
                    result.Add(new Tuple<Curve, FamilyInstance>(segment.ProfileCurve.GetCurve(), null));
                }
            }
            catch
            {
            }
            // An exception leaves whatever tuples were added before it.
            return result;
        }

        /// <summary>
        /// The line noggings stop at on a stud, opening member or horizontal member: the line of
        /// its member lying on the frame plane (its last member otherwise), handed back as the
        /// element; the segment's own line when it has no members.
        /// </summary>
        public static Curve GetVerticalAndOpeningSegmentLineForNogingsNoBeams(out Element elementUsedToGenerateCurve, VerticalFrameSegment segment, Document doc,
            TotalFrame frame, FrameDatumPlane profilePlane, bool isHorizontal = false, bool isSecondaryStudSystem = false)
        {
            elementUsedToGenerateCurve = null;
            try
            {
                var beams = segment.GetAllBeams(doc);
                // A member lying on the frame plane is preferred. Otherwise the last member is
                // used, and with no members the element stays null.
                elementUsedToGenerateCurve = GetElementToConnectNoggingTo(beams, profilePlane) ?? beams.LastOrDefault();
                // Null only when there is neither a member curve nor a profile curve, or when
                // something threw.
                return elementUsedToGenerateCurve?.GetLocationCurveCurve() ?? segment.ProfileCurve?.GetCurve();
            }
            catch
            {
            }
            return null;
        }

        //0.4.12 addition
        private static Element GetElementToConnectNoggingTo(List<FamilyInstance> beams, FrameDatumPlane profilePlane)
        {
            Element genereatingElement = null;
            if (beams?.Any() ?? false)
            {
                if (profilePlane != null)
                {
                    if (profilePlane.CurrentArc == null)
                    {
                        foreach (var single in beams)
                        {
                            var cirve = single.GetLocationCurveCurve();
                            if (profilePlane.FramePlane.IsOnPlane(cirve.GetEndPoint(0)))
                            {
                                genereatingElement = single;
                                break;
                            }
                        }
                    }
                }
            }
            return genereatingElement;
        }
        #endregion
    }
}
