using System.Linq;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Frames.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The host validation of cValidateFrames: the results its report shows, built from the
    /// selected framed wall as the command builds them.
    /// </summary>
    public class FrameHostValidationTests
    {
        [Fact]
        public void TwoDoorsCloserThanTheMinimalGapAreReportedOnTheirWall()
        {
            using (var model = new FramedWallModel("Validated wall", 2))
            {
                // The wall framed with a 1.5 ft wide door, then two more doors put beside it, the
                // first 0.5 ft from it, the next 2.5 ft further on.
                DoorInWall.Add(model, 1.5, 7, 2);
                var uiDoc = FramingToolsTests.Frame(model, model.Wall);
                DoorInWall.Add(model, 1.5, 7, 4); DoorInWall.Add(model, 1.5, 7, 8);
                var hostsAndFrames = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc);

                var results = FrameHostValidationRunner.Validate(hostsAndFrames, new PreFrameValidationSettings { MinimalGapBetweenOpenings = 1 });

                // The wall's profile is a rectangle; only the gap between the near doors fails.
                var line = Assert.Single(results.ValidationResults);
                Assert.Equal(model.Wall.Id, line.Element.Id);
                Assert.Equal(model.Wall.Id.IntegerValue.ToString(), line.ElementId);
                Assert.Equal(FramingLocalizationUtils.GetString("globalCaptionValidationMinimalGapBetweenOpenings"), line.Message);
                Assert.Equal(new[] { 1, 0, 1 }, new[] { results.Summary.TotalCount, results.Summary.OkCount, results.Summary.WarningCount });
            }
        }
    }
}
