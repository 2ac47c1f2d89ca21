using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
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
    
        private class Answer : IProvider<string>
        {
            public string Provide() => "Ground floor walls";
        }

        /// <summary>
        /// cCreateFramingGroup: the name window's answer (its provider) names a model group made of
        /// the selected wall, its frame's members and its door, marked as an original framing group.
        /// </summary>
        [Fact]
        public void TheSelectedFramedWallIsGroupedWithItsMembersAndDoorUnderTheGivenName()
        {
            using (var model = new FramedWallModel("Group wall", 2))
            {
                var door = DoorInWall.Add(model, 1.5, 7, 5);
                var uiDoc = FramingToolsTests.Frame(model, model.Wall);
                var members = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Select(f => f.Id).ToList();
                var creater = new GroupCreater(uiDoc, "Create group");
                typeof(GroupCreater).GetField("_groupNameProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(creater, new Answer());

                Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, creater.PromtToCreateGroup());

                var group = Assert.Single(model.Doc.Elements.OfType<Group>());
                Assert.Equal("Ground floor walls", group.GroupType.Name);
                Assert.Equal(members.Concat(new[] { model.Wall.Id, door.Id }).OrderBy(i => i.IntegerValue), group.GetMemberIds().OrderBy(i => i.IntegerValue));
                Assert.True(new FrameGroupInfoProvider().Provide(group).IsOriginalGroup(group));
            }
        }
    
        /// <summary>
        /// cAddDetailsOnFace: the details window's settings (its data context) and the step its
        /// Select button queues for each picked stud: the chosen detail type placed on the stud's
        /// side face, from the start offset, the given number of times the spacing apart.
        /// </summary>
        [Fact]
        public void DetailsAreSpacedAlongTheSideFaceOfAPickedStud()
        {
            using (var model = new FramedWallModel("Details on face wall", 2))
            {
                var bracket = new FamilySymbol(new Family(model.Doc, "Bracket", BuiltInCategory.OST_StructConnections) { FamilyPlacementType = FamilyPlacementType.WorkPlaneBased }, "B1");
                DefaultSettingsUtilities.ResetThenInitMaterialClassTypes(model.Doc);
                var uiDoc = FramingToolsTests.Frame(model);
                var settings = DetailOnVerticalConfig.Load(uiDoc);
                settings.RP.ValueString = bracket.UniqueId;
                settings.TotalAmount = 3;
                settings.BottomStartOffset = 0.5;
                settings.DistanceSpacing = 2;
                var stud = FramingToolsTests.StudAt(model, 4);

                new DetailOnVerticalConfigVm(settings).UpdateDefaultStudsSides();
                new AdditionalDetailsCreatorSimple(model.Doc, settings).Create(new List<FamilyInstance> { stud });

                // On the stud's side face, from 0.5 ft above its location line's start (on the plate's centre line), 2 ft apart.
                double b = 45 / 304.8;
                var details = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == bracket).ToList();
                Assert.All(details, d => Assert.Equal(stud.Id, d.Host.Id));
                Assert.All(details, d => Assert.Equal(4 + b / 2, ((LocationPoint)d.Location).Point.X, 6));
                Assert.Equal(new[] { 0.5, 2.5, 4.5 }.Select(z => Math.Round(b / 2 + z, 6)), details.Select(d => Math.Round(((LocationPoint)d.Location).Point.Z, 6)).OrderBy(z => z));
            }
        }

        /// <summary>
        /// cAddDetailsOnFace with the origin at the stud end nearer the pick: a stud picked near its
        /// top gets its details from the top end down.
        /// </summary>
        [Fact]
        public void DetailsStartFromTheStudEndNearerThePickedPoint()
        {
            using (var model = new FramedWallModel("Details from pick wall", 2))
            {
                var bracket = new FamilySymbol(new Family(model.Doc, "Bracket", BuiltInCategory.OST_StructConnections) { FamilyPlacementType = FamilyPlacementType.WorkPlaneBased }, "B1");
                DefaultSettingsUtilities.ResetThenInitMaterialClassTypes(model.Doc);
                var uiDoc = FramingToolsTests.Frame(model);
                var settings = DetailOnVerticalConfig.Load(uiDoc);
                settings.RP.ValueString = bracket.UniqueId;
                settings.TotalAmount = 3;
                settings.BottomStartOffset = 0.5;
                settings.DistanceSpacing = 2;
                settings.RpOriginPoint.ValueString = nameof(OriginPointType.StartEndPointCloserToPickedPoint);
                var stud = FramingToolsTests.StudAt(model, 4);
                double top = Axis(stud).GetEndPoint(1).Z;

                new DetailOnVerticalConfigVm(settings).UpdateDefaultStudsSides();
                new AdditionalDetailsCreatorSimple(model.Doc, settings, new XYZ(4, 0, top - 0.2)).Create(new List<FamilyInstance> { stud });

                var details = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == bracket).ToList();
                Assert.Equal(new[] { 4.5, 2.5, 0.5 }.Select(z => Math.Round(top - z, 6)), details.Select(d => Math.Round(((LocationPoint)d.Location).Point.Z, 6)).OrderBy(z => z));
            }
        }
    }
}
