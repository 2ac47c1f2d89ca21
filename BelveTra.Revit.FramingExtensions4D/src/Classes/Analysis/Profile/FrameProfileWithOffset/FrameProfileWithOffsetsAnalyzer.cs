/*
 * Builds the profile of one frame for a framing host. The top and bottom curves are already offset
 * by the frame's updater. The left and right sides are vertical lines at the points where vertical
 * studs start and end. Only the sides are then shifted by the frame's side offsets.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.BimCore;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using view = System.Windows.Controls;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Profile.FrameProfileWithOffset
{
    public class FrameProfileWithOffsetsAnalyzer
    {
        private readonly FramingHost _frameHost;
        private readonly CompoundStructureLayerInfo _layer;
        
    }
    
    public class SingleFrameProfileWithOffsetsCalculator
    {

        private TotalFrame _frame;
        private FramingHost _frameHost;
        
        public SingleFrameProfileWithOffsetsCalculator(TotalFrame frame,
              FramingHost frameHost)
        {

            _frame = frame;
            _frameHost = frameHost; 
        }

        /// <summary>
        /// Returns a new profile even on failure. If a step throws, the profile keeps whatever
        /// curves were set before that point and no side offset is applied.
        /// </summary>
        public ProfileCurveModel GetProfileWithOffsets()
        {
            var profile = new ProfileCurveModel();

            try
            {
                FramingUpdater updater = FramingUpdater.GetUpdaterForFrame(_frameHost, _frame);
                updater.CalculateTopBottomLinesWithOffset(out var profileTopCurves, out var profileBottomCurves);

                profile.TopCurves = profileTopCurves;
                profile.BottomCurves = profileBottomCurves;

                XYZ profileLeft = null;
                XYZ profileRight = null;
                
                // The manager fills profileLeft and profileRight through the ref parameters. They
                // start as null here.
                updater._frameManager.GetStartEndPointsForVerticalStudPlacement(_frame, _frame.CommonWallFrameInfo.FrameV.LeftToRight,
                    ref profileLeft, ref profileRight);
                
                
                // A side line is added only when the host's profile has curves on that side.
                // Otherwise that side of the result stays empty.
                if (updater._frameManager.FrameHostProfileCurveModel.LeftSideCurves.Count != 0)
                {
                    // Each side line runs 5.0 units from the stud point along BottomToTop, so it
                    // marks a direction rather than the full height.
                    profile.LeftSideCurves.Add(LineUtils.NewLineBound(
                    profileLeft,
                    profileLeft + _frame.CommonWallFrameInfo.FrameV.BottomToTop * 5.0));
                }
                
                if (updater._frameManager.FrameHostProfileCurveModel.RightSideCurves.Count != 0)
                {
                    profile.RightSideCurves.Add(LineUtils.NewLineBound(
                    profileRight,
                    profileRight + _frame.CommonWallFrameInfo.FrameV.BottomToTop * 5.0));
                }
                

                // Top and bottom get zero because those curves came back already offset. The side
                // offsets are negated: a left side offset of 0.1 gives LeftOffset -0.1.
                OffsetInfo offsetInfo = new OffsetInfo
                {
                    BottomOffset = 0.0,
                    TopOffset = 0.0,
                    LeftOffset = -_frame.GetSideOffset(FrameSide.Left),
                    RightOffset = -_frame.GetSideOffset(FrameSide.Right),
                };

                ProfileCurveModelOffseter.OffsetProfileCurveModel(profile, offsetInfo, _frame.CommonWallFrameInfo.FrameV);
            }
            catch
            {
                
            }

            return profile;
        }
    }
}
