using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;

/// <summary>
/// Sums the areas of all openings of a frame. Each single opening's profile is rebuilt from the
/// frame's opening data with its top and bottom offsets, and its area is measured as a polygon.
/// Failures are swallowed at every level, so a failing opening only drops out of the sum, and a
/// total failure gives 0.
/// </summary>
public class FrameOpeningsAreaCalculator : ICalculator
{
    private readonly FramingHost _frameHost;
    private readonly TotalFrame _frame;

    public FrameOpeningsAreaCalculator(FramingHost frameHost, TotalFrame frame)
    {
        _frameHost = frameHost;
        _frame = frame;
    }


    public double Calculate()
    {
        double res = 0;

        try
        {
            var profileModels = GetOpeningProfileModels();
            foreach (var profileModel in profileModels)
            {
                try
                {
                    var openingArea = new PolygonAreaCalculator(
                        profileModel.GetAllCurvesInContiniousManerLikeInCurveArray()).Calculate();
                    res += openingArea;
                }
                catch
                {
                    // ignored
                }
            }
        }
        catch
        {
            // ignored
        }

        return res;
    }

    /// <summary>
    /// Works on the frame's own opening objects. For each single opening, SetTopPoint and
    /// RefreshOpeningInfo run before the offset profile is built, so the profile uses the refreshed
    /// opening info. The refresh is called with the whole opening group each time.
    /// </summary>
    private List<ProfileCurveModel> GetOpeningProfileModels()
    {
        var res = new List<ProfileCurveModel>();
        try
        {
            var frameStructureManager = WallFramingManager.GetFrameManager(_frameHost, _frame);
            OpeningUpdater.GetOpeningChanges(frameStructureManager.FrameHostOpenings.ToList(),
                frameStructureManager.Frame.FrameOpenings,
                out _,
                out _,
                out var verticalLiftOpenings, _frameHost.Document, _frameHost, _frame,
                frameStructureManager.FrameHostProfile
                    .ProfilePlane);
            foreach (var frameOpenings in _frame.FrameOpenings)
            {
                // A failing single opening is skipped without affecting the rest of the group or
                // the other groups.
                foreach (var singleOpeng in frameOpenings.GetSingleFrameOpenings())
                {
                    try
                    {
                        singleOpeng.OpeningInfo.SetTopPoint(_frame.CommonWallFrameInfo.FrameV.BottomToTop);
                        OpeningUpdater.RefreshOpeningInfo(frameOpenings, _frameHost.Document, _frame,
                            frameStructureManager);
                        var profileModel =
                            singleOpeng.OpeningInfo.GetOffsetedProfileCurveModelOfOpening(
                                singleOpeng, _frame.CommonWallFrameInfo.FrameV, true,
                                singleOpeng.GetTopOffset(true), singleOpeng.GetBottomOffset(true), true, true);
                        res.Add(profileModel);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }
        catch
        {
            // ignored
        }

        return res;
    }
}
