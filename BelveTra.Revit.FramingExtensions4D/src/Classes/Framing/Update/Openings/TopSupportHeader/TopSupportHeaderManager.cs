/*
 * Places the top segment of a top support header below the frame's top profile.
 * GetTopSupportBaseLine finds one horizontal top profile segment connected at both ends of the
 * standard header line. It takes that segment's last beam line, moved down by half the beam size,
 * or falls back to the segment moved down by the frame's top offset. It projects the standard
 * header line onto that line and lowers the result by the header height. A failure at any step
 * yields null.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.TopSupportHeader
{
    public class TopSupportHeaderManager  
    {
        private  WallFramingManager _framingManager;
        private  Line _standartHeaderLine;
        /// <summary>
        /// When false, GetTopSupportBaseLine returns null.
        /// </summary>
        private bool _isTopValid = true;

        public TopSupportHeaderManager(
            WallFramingManager wallFramingManagwer, bool isTopValid, Line standartHeaderLine)
        {
            _framingManager = wallFramingManagwer;
            _isTopValid = isTopValid;
            _standartHeaderLine = standartHeaderLine;
        }


        /// <summary>
        /// A null header is ignored. If an exception is thrown, the header's curve is left as it
        /// was.
        /// </summary>
        public void CalaculateHeaderPosition(SharedSegmentAndHeaderSimple topSupportHeader)
        {
            try
            {
                if (topSupportHeader != null)
                {
                    var line = GetTopSupportBaseLine(topSupportHeader);

                    topSupportHeader.Header.TopSegment.ProfileCurve.SetCurve(line);

                }
            }
            catch
            {
            }
        }
        
        #region Standard Header To Support Position

        
        private Line GetTopSupportBaseLine(SharedSegmentAndHeaderSimple topSupportHeader)
        {
            Line resRetLine = null;


            try
            {
                if (_isTopValid)
                {


                    // IsAnyOpeningsAbove returns false, so the search always continues past this
                    // check.
                    if (!IsAnyOpeningsAbove())
                    {


                        var topSupportHeaderPassTopProfileSegment = GetSingleHorizontalTopSegmentForTopSupportHeader(_standartHeaderLine);

                        if (topSupportHeaderPassTopProfileSegment != null)
                        {
                            var curve = topSupportHeaderPassTopProfileSegment.ProfileCurve.GetCurve() as Line;

                            // Uses the last beam that GetAllBeams returns for the segment.
                            var lastBeam =
                                topSupportHeaderPassTopProfileSegment.GetAllBeams(_framingManager.FrameHost.Document).LastOrDefault();

                            var lastBeamCurve = lastBeam.GetLocationCurveLineAsCopy();
                            
                            // With no beam line, the segment's own curve is lowered by the frame's
                            // top offset instead.
                            if (lastBeamCurve == null)
                            {
                                lastBeamCurve = curve.MoveLine(_framingManager.DatumPlane.BottomToTop.Negate() * _framingManager.Frame.GetTopOffset(true));
                            }
                            else
                            {
                                 double dim = 0;

                                // Whether half of B or half of H is used depends on which side of
                                // the beam connects toward BottomToTop. In the steel tool, a last
                                // custom-connection item rotated 90 degrees uses the start/end
                                // extension instead.
                                if (BeamCreator.IsConnectingToBSide(lastBeam, _framingManager.DatumPlane.BottomToTop))
                                {
                                    var isLastBeamModified = GLOBAL_STATE.IsSteelTool() && topSupportHeader.HeaderSettings.CustomConnection?.IsLastItemRotate90() == true;
                                    dim = isLastBeamModified
                                        ? BeamCreator.GetStartEndExtension(lastBeam, _framingManager.DatumPlane.BottomToTop, null)
                                        : -lastBeam.GetB() / 2;
                                }
                                else
                                {
                                    dim = -lastBeam.GetH() / 2;
                                }

                                lastBeamCurve = lastBeamCurve.MoveLine(_framingManager.DatumPlane.BottomToTop * dim);
                            }


                            // The line is flattened onto the datum plane and made unbound, so the
                            // projection lands on it whatever the segment's length.
                            lastBeamCurve = CurveUtils.MakeUnbound(_framingManager.DatumPlane.PushCurveOnPlane(lastBeamCurve) as Line) as Line;

                            resRetLine = _standartHeaderLine.LineProjectationOnLine(lastBeamCurve);

                            if (resRetLine != null)
                            {
                                var topSupportHeaderHeight = topSupportHeader.GetTopSupportHeaderHeight();

                                // Example: a beam line at height 100 with H 4 gives dim -2, so the
                                // line sits at 98. A header height of 10 then puts the result at
                                // 88.
                                resRetLine = resRetLine.MoveLine(_framingManager.DatumPlane.BottomToTop.Negate() * topSupportHeaderHeight);

                            }
                        }
                    }
                }
            }
            catch
            {
                
            }

            return resRetLine;
        }







        /// <summary>
        /// Both lookups return top segment UIDs, one for the start point and one for the end point
        /// of the header line.
        /// </summary>
        private TopProfileSegment GetSingleHorizontalTopSegmentForTopSupportHeader(Curve standartHeaderLine)
        {
            TopProfileSegment resRetPlateSegments = null;


            var ctpher = ConnectsToTopBottomProfileHelper.GetFromFrame(_framingManager.Frame, 0);

            string topConnectedLine = ctpher.GetConnectedTopSegmentUid(standartHeaderLine.GetEndPoint(0));
            string bottomConnectedLine = ctpher.GetConnectedTopSegmentUid(standartHeaderLine.GetEndPoint(1));

            // When only one end connects, its UID is copied to the other end, so a single
            // connection is enough.
            if (string.IsNullOrWhiteSpace(topConnectedLine) && !string.IsNullOrWhiteSpace(bottomConnectedLine))
            {
                topConnectedLine = bottomConnectedLine;
            }

            if (!string.IsNullOrWhiteSpace(topConnectedLine) && string.IsNullOrWhiteSpace(bottomConnectedLine))
            {
                bottomConnectedLine = topConnectedLine;
            }

            // Different UIDs at the two ends give null, since the header must sit under a single
            // segment.
            if (!string.IsNullOrWhiteSpace(topConnectedLine) && topConnectedLine == bottomConnectedLine)
            {
                resRetPlateSegments = _framingManager.Frame.SearchTopProfileSegment(topConnectedLine);

                if (resRetPlateSegments != null)
                {
                    // The segment must be parallel to LeftToRight in either direction; otherwise
                    // the result is null.
                    if (!resRetPlateSegments.ProfileCurve.GetVector().IsVectorsEqualAnySide(_framingManager.DatumPlane.LeftToRight))
                    {
                        resRetPlateSegments = null;
                    }
                }
            }

            return resRetPlateSegments;
        }
        #endregion

        private bool IsAnyOpeningsAbove()
        {
            return false;
        }
    }
}
