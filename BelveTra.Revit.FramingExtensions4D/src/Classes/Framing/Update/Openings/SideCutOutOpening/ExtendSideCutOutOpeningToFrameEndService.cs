/*
 * Stretches a side cut-out opening's profile out to the frame edge on each side that fails
 * validation. For an invalid side, it builds a plane at that side's origin and trims the top and
 * bottom profile lines to it. It then rebuilds that side's curve between the new bottom and top
 * endpoints and refreshes the opening data. The left side is handled first, and each side triggers
 * its own refresh, so the right-side check runs on data recomputed after any left-side edit.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening
{
    /// <summary>
    /// This service can use only if exists opening (half or side cut out) which merge with frame (half or side cut out)
    /// Если существует открытый вырез с одной из сторон, нужно этот контур расширить до края, так, чтобы вычленить его из группы
    /// Только потом можно применить конструкцию к этому проёму.
    /// </summary>
    public class ExtendSideCutOutOpeningToFrameEndService
    {
        
        #region Prop
        
        
        /// <summary>
        /// Supplies the frame, the edge origins, the host document and the manager passed into the
        /// refresh.
        /// </summary>
        private WallFramingManager _frameManager;
        #endregion
        
        
        #region Ctor
        
        public ExtendSideCutOutOpeningToFrameEndService
            (WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }


        #endregion


        /// <summary>
        /// Does nothing unless the opening has a profile and counts as a side cut-out under the
        /// IncludeTopBottomSideCutOpenings setting. If an exception is thrown, the method ends
        /// quietly, and any curve edits already made stay in the profile.
        /// </summary>
        public void ExtendIfNeeded(FrameOpening fOpening)
        {
            try
            {
                if (fOpening.OpeningInfo.HasProfileAndIsSideCutOutOpening(SideCutOutOpeningManager.IncludeTopBottomSideCutOpenings))
                {
                    if (!fOpening.OpeningInfo.IsOpeningLeftSideValid(SideCutOutOpeningManager.IncludeTopBottomSideCutOpenings))
                    {
                        // The plane's normal is the frame's left-to-right vector, and its origin
                        // is the left edge origin.
                        var plane = PlaneUtils.NewPlane(_frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight, 
                            _frameManager.GetLeftRightOrigin(FrameSide.Left));

                        // The left side uses the first top curve. A curve that is not a Line
                        // becomes null through the cast.
                        var topLineTrimedToPlane =
                            LineUtils.TrimLineToPlane(
                                fOpening.OpeningInfo.ProfileOfOpening.TopCurves.FirstOrDefault() as Line,
                                plane);

                        // When trimming yields null, the original curve is kept.
                        if (topLineTrimedToPlane != null)
                        {
                            fOpening.OpeningInfo.ProfileOfOpening.TopCurves[0] = topLineTrimedToPlane;
                        }

                        var bottomLineTrimedToPlane =
                            LineUtils.TrimLineToPlane(
                                fOpening.OpeningInfo.ProfileOfOpening.BottomCurves.FirstOrDefault() as Line,
                                plane);

                        if (bottomLineTrimedToPlane != null)
                        {
                            fOpening.OpeningInfo.ProfileOfOpening.BottomCurves[0] = bottomLineTrimedToPlane;
                        }
                        
                        // Guards against an empty curve list before indexing. Only the first left
                        // side curve is replaced; any further ones remain.
                        if(fOpening.OpeningInfo.ProfileOfOpening.LeftSideCurves.Any() &&
                           fOpening.OpeningInfo.ProfileOfOpening.BottomCurves.Any() &&
                           fOpening.OpeningInfo.ProfileOfOpening.TopCurves.Any())
                        {
                            // The side is rebuilt from the start point (endpoint 0) of the bottom
                            // curve to the start point of the top curve.
                            fOpening.OpeningInfo.ProfileOfOpening.LeftSideCurves[0] = LineUtils.NewLineBound(fOpening.OpeningInfo.ProfileOfOpening.BottomCurves[0].GetEndPoint(0), fOpening.OpeningInfo.ProfileOfOpening.TopCurves[0].GetEndPoint(0));

                        }
                        
                        // Recomputes the opening's data so it matches the edited profile before
                        // the right side is checked.
                        TriggerRecalculationOfDataWhenOpeningProfileChanges(fOpening);
                    }

                    if (!fOpening.OpeningInfo.IsOpeningRightSideValid(SideCutOutOpeningManager.IncludeTopBottomSideCutOpenings))
                    {
                        // Mirrors the left case: the normal is negated, and the plane sits at the
                        // right edge origin.
                        var plane = PlaneUtils.NewPlane(_frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate(), 
                            _frameManager.GetLeftRightOrigin(FrameSide.Right));

                        // The right side uses the last top and bottom curves.
                        var topLineTrimedToPlane =
                            LineUtils.TrimLineToPlane(
                                fOpening.OpeningInfo.ProfileOfOpening.TopCurves.LastOrDefault() as Line,
                                plane);

                        if (topLineTrimedToPlane != null)
                        {
                            fOpening.OpeningInfo.ProfileOfOpening.TopCurves[fOpening.OpeningInfo.ProfileOfOpening.TopCurves.Count - 1] = topLineTrimedToPlane;
                        }

                        var bottomLineTrimedToPlane =
                            LineUtils.TrimLineToPlane(
                                fOpening.OpeningInfo.ProfileOfOpening.BottomCurves.LastOrDefault() as Line,
                                plane);

                        if (bottomLineTrimedToPlane != null)
                        {

                            fOpening.OpeningInfo.ProfileOfOpening.BottomCurves[fOpening.OpeningInfo.ProfileOfOpening.BottomCurves.Count - 1] = bottomLineTrimedToPlane;
                        }
                        
                        
                        if(fOpening.OpeningInfo.ProfileOfOpening.RightSideCurves.Any() &&
                           fOpening.OpeningInfo.ProfileOfOpening.BottomCurves.Any() &&
                           fOpening.OpeningInfo.ProfileOfOpening.TopCurves.Any())
                        {
                            // Here endpoint 1, the end point, of the last bottom and last top
                            // curves bounds the new right side.
                            fOpening.OpeningInfo.ProfileOfOpening.RightSideCurves[0] = LineUtils.NewLineBound(fOpening.OpeningInfo.ProfileOfOpening.BottomCurves[fOpening.OpeningInfo.ProfileOfOpening.BottomCurves.Count-1].GetEndPoint(1), fOpening.OpeningInfo.ProfileOfOpening.TopCurves[fOpening.OpeningInfo.ProfileOfOpening.TopCurves.Count-1].GetEndPoint(1));

                        }

                        TriggerRecalculationOfDataWhenOpeningProfileChanges(fOpening);
                    }
                }
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// Delegates to OpeningUpdater.RefreshOpeningInfo with the host document, the frame and
        /// this service's manager.
        /// </summary>
        private void TriggerRecalculationOfDataWhenOpeningProfileChanges(FrameOpening fOpening)
        {
            OpeningUpdater.RefreshOpeningInfo(fOpening, _frameManager.FrameHost.Document, _frameManager.Frame, _frameManager);

        }
    }
}
