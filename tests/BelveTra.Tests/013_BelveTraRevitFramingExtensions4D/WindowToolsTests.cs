using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.AdditionalOpeningUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The framing tools that open a WPF window (which Mono cannot show): the step each runs once
    /// the window is closed with OK, on a framed wall, reached as the window reaches it.
    /// </summary>
    [Collection("Modal dialogs")]
    public class WindowToolsTests
    {
        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;

        /// <summary>
        /// cChangeOpeningParameters: the opening window edits the picked opening's own settings;
        /// on OK they are applied to its managers and the opening is updated alone.
        /// </summary>
        [Fact]
        public void AnOpeningsChangedTopOffsetRaisesItsHeader()
        {
            using (var model = new FramedWallModel("Opening parameters wall", 1.5))
            {
                var door = DoorInWall.Add(model, 3, 7, 5);
                GLOBAL_SETTINGS.SetStaticDocument(model.Doc);
                FramingToolsTests.Frame(model);
                var host = new FramingHost(model.Wall);
                var frame = TotalFrameUtils.GetTotalFramesFromElement(host).Single();
                var opening = frame.SearchOpening(door.UniqueId, host);

                // The window's edit: 0.1 ft kept above the door head.
                opening.OpeningSettings.OffsetInfo.TopOffset = 0.1;
                FrameOpeningSettingsApplier.ApplyDefault(opening, opening.OpeningSettings, model.Doc, frame);
                OpeningModifyer.UpdateSingleOpening(opening, frame, host, new FramingUpdater(host, frame));
                GLOBAL_SETTINGS.SetStaticDocument(null);

                double b = 45 / 304.8;
                var header = Assert.Single(model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud),
                    f => Math.Abs(Axis(f).GetEndPoint(0).Z - Axis(f).GetEndPoint(1).Z) < 1e-9 && Axis(f).GetEndPoint(0).Z > 1 && Axis(f).GetEndPoint(0).Z < 7.5);
                Assert.Equal(7.1 + b / 2, Axis(header).GetEndPoint(0).Z, 6);
            }
        }
    }
}
