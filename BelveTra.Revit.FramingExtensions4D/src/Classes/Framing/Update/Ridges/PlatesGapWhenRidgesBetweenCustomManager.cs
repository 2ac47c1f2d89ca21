/*
 * Cuts the plate beams on both sides of a ridge back to two ridge beams picked from the ridge's
 * custom join block, which leaves a gap between the plates. CreateUpdateRidgeGap first checks the
 * top-plates-connected setting and whether the block defines beams for both sides. It then picks a
 * left and a right ridge beam. Finally it trims the left segment's beams to a plane at the left
 * ridge beam and the right segment's beams to a plane at the right ridge beam, and sets side and
 * slope parameters on them. Errors are swallowed, so a failing ridge simply gets no gap.
 */
using System.Linq;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.NumericalUtils;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class PlatesGapWhenRidgesBetweenCustomManager
    {
        private readonly WallFramingManager _frameManager;
        private readonly Document _doc;
        /// <summary>
        /// Stays false unless the tools settings give a value. It is passed to every
        /// AssignLocationCurve call made while trimming.
        /// </summary>
        private readonly bool _disallowJoins;


        public PlatesGapWhenRidgesBetweenCustomManager(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
            _doc = _frameManager.FrameHost.Document;

            if (_frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.HasValue)
            {
                _disallowJoins = _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
            }
        }

        public void CreateUpdateRidgeGap(RidgeGapInfo ridgeGap)
        {
            try
            {
                if (IsRidgePlateGapAllowed(ridgeGap))
                {
                    FamilyInstance leftRidgeBeam;
                    FamilyInstance rightRidgeBeam;
                    GetLeftRightRidgeClosestToCenter(ridgeGap, out leftRidgeBeam, out rightRidgeBeam);

                    if (leftRidgeBeam != null && rightRidgeBeam != null)
                    {
                        // A Revit SubTransaction can only start inside an open transaction, so
                        // when the document is not modifiable the edit runs without one.
                        if (_doc.IsModifiable)
                        {
                            using (var subTransaction = new SubTransaction(_doc))
                            {
                                subTransaction.Start();
                                try
                                {
                                    CreateUpdateRidgeGap(ridgeGap, leftRidgeBeam, rightRidgeBeam);
                                    subTransaction.Commit();
                                }
                                catch
                                {
                                    subTransaction.RollBack();
                                    // Rolling back undoes any beams already trimmed. The rethrown
                                    // exception then reaches the outer catch, which drops it, so
                                    // callers never see the failure.
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            CreateUpdateRidgeGap(ridgeGap, leftRidgeBeam, rightRidgeBeam);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void CreateUpdateRidgeGap(RidgeGapInfo ridgeGap, FamilyInstance leftRidgeBeam, FamilyInstance rightRidgeBeam)
        {
            // A null segment gives a null list. ForEach then throws, and the public method's
            // catch, with the sub-transaction rollback, abandons the whole gap.
            var listOfBeamsLeft = ridgeGap.SegmentOnLeft?.GetAllBeams(_doc);
            var listOfBeamsRight = ridgeGap.SegmentOnRight?.GetAllBeams(_doc);

            // The two plane normals point in opposite directions along the frame's left-to-right
            // axis: the left plane faces left and the right plane faces right. Each plane passes
            // through its ridge beam's start point, so each side is cut at its own ridge beam.
            Plane leftRidgePlane = PlaneUtils.NewPlane(
                _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate(),
                LocationUtils.GetLocationCurveCurve(leftRidgeBeam).GetEndPoint(0));
            Plane rightRidgePlane = PlaneUtils.NewPlane(
                _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight,
                LocationUtils.GetLocationCurveCurve(rightRidgeBeam).GetEndPoint(0));

            listOfBeamsLeft.ForEach(x =>
            {
                x.AssignLocationCurve(
                    LineUtils.TrimLineToPlane(LocationUtils.GetLocationCurveLine(x), leftRidgePlane, false),
                    disallowJoins: _disallowJoins);

                // Left-segment beams get RIGHT_SIDE and an end slope, while right-segment beams
                // get LEFT_SIDE and a start slope. The slope is recomputed after the trim, so it
                // reflects the new curve.
                x.SetParameterValue(GLOBAL_PARAMETERS.RIGHT_SIDE, true);
                x.SetParameterValue(GLOBAL_PARAMETERS.SLOPE_END, BeamCreator.GetSlope(x, _frameManager.Frame.CommonWallFrameInfo.FrameV, true));
            });

            listOfBeamsRight.ForEach(x =>
            {
                x.AssignLocationCurve(
                    LineUtils.TrimLineToPlane(LocationUtils.GetLocationCurveLine(x), rightRidgePlane, false),
                    disallowJoins: _disallowJoins);

                x.SetParameterValue(GLOBAL_PARAMETERS.LEFT_SIDE, true);
                x.SetParameterValue(GLOBAL_PARAMETERS.SLOPE_START, BeamCreator.GetSlope(x, _frameManager.Frame.CommonWallFrameInfo.FrameV, true));
            });
        }

        /// <param name="leftRidgeBeam">FamilyInstance</param>
        /// <param name="rightRidgeBeam">FamilyInstance</param>
        private void GetLeftRightRidgeClosestToCenter(
            RidgeGapInfo ridgeGap, out FamilyInstance leftRidgeBeam, out FamilyInstance rightRidgeBeam)
        {
            // Both outputs start as null, so any failure or missing match leaves at least one null
            // and the caller skips the gap.
            leftRidgeBeam = rightRidgeBeam = null;

            try
            {
                // Each entry pairs a framing beam of the ridge profile (Item1) with its bound join
                // item, whose Item2 carries the Position and Count tested below.
                var listOfElementsWithJoinBeamData = CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(ridgeGap.Ridge?.ProfileCurve?.GetAllFramingBeams(), ridgeGap?.RidgeBlock?.Block, _doc);

                // Keeps only centered join items with more than one beam, the same case that
                // HasLeftBeams and HasRightBeams accept as covering both sides.
                var items = listOfElementsWithJoinBeamData
                    .FindAll(x => x.Item2.Item2.Position == JoinItemPossition.Center && x.Item2.Item2.Count > 1);

                if (items.Count >= 2)
                {
                    // With an odd count such as 3 or 5, the pair is indices 1 and 2. With an even
                    // count such as 2 or 4, it is indices 0 and 1.
                    if (items.Count.IsOdd())
                    {
                        leftRidgeBeam = items[1].Item1;
                        rightRidgeBeam = items[2].Item1;
                    }
                    else
                    {
                        leftRidgeBeam = items[0].Item1;
                        rightRidgeBeam = items[1].Item1;
                    }

                    return;
                }

                // With fewer than two centered items, the pair is the last left-side entry and the
                // first right-side entry. Either lookup can return null, and then no gap is made.
                leftRidgeBeam = listOfElementsWithJoinBeamData.LastOrDefault(x => x.Item2.Item2.Position.IsLeftSideStudOrSimpleRidge())?.Item1;
                rightRidgeBeam = listOfElementsWithJoinBeamData.FirstOrDefault(x => x.Item2.Item2.Position.IsRightSideStudOrSimpleRidge())?.Item1;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A gap needs TopPlatesConnected to be false, and then beams on both sides. The &amp;&amp;
        /// short-circuits, so the block is not inspected when the setting already forbids the gap.
        /// </summary>
        private bool IsRidgePlateGapAllowed(RidgeGapInfo ridgeGap)
        {
            bool isAllowed = !_frameManager.Frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.TopPlatesConnected // prefer user settings
                   && HasLeftBeams(ridgeGap.RidgeBlock) // otherwise, validate
                   && HasRightBeams(ridgeGap.RidgeBlock);

            return isAllowed;
        }

        /// <summary>
        /// Returns false for a null block, definition or item list, or for an empty list. Otherwise
        /// it accepts any left-side or simple-ridge item with a count above 0, or a center item
        /// with a count above 1.
        /// </summary>
        private static bool HasLeftBeams(RidgeBlock ridgeBlock)
        {
            if (ridgeBlock?.Block?.Definition?.Items?.Any() != true)
            {
                return false;
            }

            if (ridgeBlock.Block.Definition.Items.Any(item => JoinItemPositionUtils.IsLeftSideStudOrSimpleRidge(item.JoinItemDefinition.Position) && item.JoinItemDefinition.Count > 0))
            {
                return true;
            }

            bool hasCenteredRidges =
                ridgeBlock.Block.Definition.Items.Any(item =>item.JoinItemDefinition.Position == JoinItemPossition.Center && item.JoinItemDefinition.Count > 1);

            return hasCenteredRidges;
        }

        /// <summary>
        /// Same checks as HasLeftBeams, except that items with an Undefined position also count as
        /// right-side beams.
        /// </summary>
        private static bool HasRightBeams(RidgeBlock ridgeBlock)
        {
            if (ridgeBlock?.Block?.Definition?.Items?.Any() != true)
            {
                return false;
            }

            if (ridgeBlock.Block.Definition.Items.Any(item => (JoinItemPositionUtils.IsRightSideStudOrSimpleRidge(item.JoinItemDefinition.Position) || item.JoinItemDefinition.Position == JoinItemPossition.Undefined) && item.JoinItemDefinition.Count > 0))
            {
                return true;
            }

            bool hasCenteredRidges =
                ridgeBlock.Block.Definition.Items.Any(item => item.JoinItemDefinition.Position == JoinItemPossition.Center && item.JoinItemDefinition.Count > 1);

            return hasCenteredRidges;
        }
    }
}
