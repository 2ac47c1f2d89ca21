using System.Linq;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Xunit;
using static BelveTra.Tests.FramingExtensions4D.FramingToolsTests;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The restore moved studs tool (cRestoreMovedStuds), run as its command runs it with a moved
    /// stud of the framed wall selected.
    /// </summary>
    [Collection("Modal dialogs")]
    public class RestoreMovedStudsTests
    {
        [Fact]
        public void AMovedStudStandsMovedThroughAnUpdateAndIsPutBackAtItsPlace()
        {
            using (var model = new FramedWallModel("Move stud wall", 2))
            {
                var uiDoc = Frame(model);
                var host = new FramingHost(model.Wall);
                var stud = StudAt(model, 4);
                // Nothing in the add-in records a user's move of a member, so the stud's move marks
                // are set on the frame stored on the wall, where the framing keeps a member's marks.
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(host));
                var beam = frame.FindAnySegmentByBeamUid(stud.UniqueId).ProfileCurve.FramingBeamsMngr.Find(stud.UniqueId);
                beam.SetSetting(MoveStudService.MoveThisElementSetting, true);
                beam.SetSetting(MoveStudService.MoveDistanceThisElementSetting, 0.5);
                frame.PersistOn(host, frame.LayerInfo.MainLayer);
                // The move is along the frame's left-to-right, as the wall is seen framed.
                var movedAt = 4 + 0.5 * frame.CommonWallFrameInfo.FrameV.LeftToRight.X;

                uiDoc.Selection.SetElementIds(new[] { model.Wall.Id }.ToList());
                new MultiHostFrameUpdater(uiDoc).UpdateFrame();
                Assert.Contains(movedAt, Studs(model));
                Assert.DoesNotContain(4.0, Studs(model));

                uiDoc.Selection.SetElementIds(new[] { StudAt(model, movedAt).Id }.ToList());
                Assert.Equal(Result.Succeeded, MovedStudsRestoreService.PromtToRestoreMovedStuds(uiDoc));

                Assert.Contains(4.0, Studs(model));
                Assert.DoesNotContain(movedAt, Studs(model));
                Assert.Equal(6, Studs(model).Count);
                var stored = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(host));
                Assert.DoesNotContain(stored.VerticalSegmentGroups.SelectMany(g => g.Segments.SelectMany(s => s.ProfileCurve.GetAllFramingBeams())),
                    b => b.HasSetting(MoveStudService.MoveThisElementSetting) || b.HasSetting(MoveStudService.MoveDistanceThisElementSetting));
            }
        }
    }
}
