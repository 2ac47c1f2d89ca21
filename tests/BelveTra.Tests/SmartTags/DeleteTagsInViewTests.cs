/*
 * Tests the panel's command that deletes the smart tags recorded on the active view and leaves
 * other tags in place. Each test instance points the configuration and the items provider at a
 * fresh temp folder and sends every message into _errors. It also builds a floor plan that carries
 * the SmartViewTags parameter and two parallel walls. TagWallsAndOneByHand creates three tags, of
 * which only the two recorded on the view should be deleted, and Tags() reads back what is left.
 * Dispose resets the static factory and removes the folder, so tests share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.Plugin;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.SmartTags.QuickMenu;
using Xunit;

namespace BelveTra.Tests.SmartTags
{
    /// <summary>The panel's "Delete Tags in View": the smart tags recorded on the active view go, other tags stay.</summary>
    public class DeleteTagsInViewTests : IDisposable
    {
        /// <summary>
        /// A unique folder per instance, named with a new GUID, so runs never read each other's
        /// configuration; Dispose deletes it with its contents.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "stags" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Filled by RecordingMessenger; a successful run leaves it empty, and a refused view
        /// leaves exactly one entry.
        /// </summary>
        private readonly List<string> _errors = new List<string>();
        private readonly Document _doc = new Document();
        private readonly View _plan;
        private readonly List<Wall> _walls = new List<Wall>();

        public DeleteTagsInViewTests()
        {
            // Stores a personal configuration path that names the temp folder, so providers
            // created by the command read and write there.
            new ConfigurationPathConfig { Personal = true, PersonalPath = _folder }.Persist(_folder);
            // Every items provider the command gets from this static factory uses the temp folder
            // and reports through RecordingMessenger; the static outlives the test, so Dispose
            // must reset it.
            ItemsProviderFactory.ExternalItemsProviderFactory = a => new ItemsProvider(a, _folder, _folder) { Messenger = new RecordingMessenger(_errors) };
            var level = Level.Create(_doc, 0);
            _plan = ViewPlan.Create(_doc, new ViewFamilyType(_doc, ViewFamily.FloorPlan).Id, level.Id);
            // The view parameter that SmartTagsSharedParameters binds to all views.
            _plan.AddParameter(new Parameter("SmartViewTags", StorageType.String));
            var wallType = new WallType(_doc) { Width = 0.5 };
            // Two passes, y = 0 and y = 6: two parallel walls from x 0 to 10, 0.5 wide and 8 high.
            for (int y = 0; y <= 6; y += 6)
                _walls.Add(Wall.Create(_doc, Line.CreateBound(new XYZ(0, y, 0), new XYZ(10, y, 0)), wallType.Id, level.Id, 8, 0, false, false));
        }

        public void Dispose()
        {
            // The static factory is cleared before the folder it points at is deleted.
            ItemsProviderFactory.ExternalItemsProviderFactory = null;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Records both messages and errors into the shared list and answers every question with
        /// false, so no dialog waits for input.
        /// </summary>
        private class RecordingMessenger : IMessenger
        {
            private readonly List<string> _messages;
            public RecordingMessenger(List<string> messages) { _messages = messages; }
            public void ShowMessage(string text, string caption) => _messages.Add(text);
            public void ShowError(string text, string caption) => _messages.Add(text);
            public bool AskQuestion(string text, string caption) => false;
        }

        /// <summary>Tags both walls as the smart tags do: each tag is recorded on the view; a third tag is placed by hand.</summary>
        private IndependentTag TagWallsAndOneByHand()
        {
            // Tagging gets its own transaction, committed before returning, so the document is no
            // longer modifiable when the command runs.
            using (var t = new Transaction(_doc, "tag"))
            {
                t.Start();
                // The record lives in the view's SmartViewTags parameter; both wall tags are added
                // to it and written back by Persist, and only tags in this record count as smart
                // tags.
                var viewTags = ViewTags.GetViewTags(_plan, "SmartViewTags");
                foreach (var wall in _walls)
                    viewTags.TagInstances.Add(new ViewTagInstance(IndependentTagUtils.CreateTag(_doc, _plan, wall, true, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, new XYZ(5, 1, 0))));
                Assert.True(viewTags.Persist(_plan, "SmartViewTags"));
                // Created after the record is persisted and never added to it, so it stands for a
                // tag placed by hand that the command must keep.
                var byHand = IndependentTagUtils.CreateTag(_doc, _plan, _walls[0], false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, new XYZ(2, 2, 0));
                t.Commit();
                return byHand;
            }
        }

        /// <summary>
        /// Collects every IndependentTag in the document; with only one plan tagged, these are that
        /// view's tags.
        /// </summary>
        private List<IndependentTag> Tags() => new FilteredElementCollector(_doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>().ToList();

        [Fact]
        public void TheRecordedSmartTagsOfTheActiveViewAreDeletedAndATagPlacedByHandStays()
        {
            var byHand = TagWallsAndOneByHand();
            // Two recorded wall tags plus the one placed by hand.
            Assert.Equal(3, Tags().Count);

            // The command finds its view through the active UI document, so the plan must be that
            // document's active view.
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) { ActiveView = _plan } };
            Assert.Equal(Result.Succeeded, new DeleteTagsInView().Start(uiApp));

            // Only the hand-placed tag's id is left.
            Assert.Equal(new[] { byHand.Id }, Tags().Select(t => t.Id));
            Assert.Empty(_errors);
            // The command opened and closed its own transaction, so nothing is left open.
            Assert.False(_doc.IsModifiable);
        }

        [Fact]
        public void CalledInsideTheUpdatesOpenTransactionTheDeletionJoinsItAndLeavesItOpen()
        {
            var byHand = TagWallsAndOneByHand();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) { ActiveView = _plan } };
            // An outer transaction is already running when the command starts; the command must
            // work inside it and neither commit nor roll it back.
            using (var update = new Transaction(_doc, "update"))
            {
                update.Start();
                Assert.Equal(Result.Succeeded, new DeleteTagsInView().Start(uiApp));
                // Still Started: the caller's transaction remains the caller's to commit.
                Assert.Equal(TransactionStatus.Started, update.GetStatus());
                update.Commit();
            }
            Assert.Equal(new[] { byHand.Id }, Tags().Select(t => t.Id));
        }

        [Fact]
        public void In3DViewNothingIsDeletedAndTheUserIsTold()
        {
            TagWallsAndOneByHand();
            // The command does not accept a 3D view.
            var view3D = View3D.CreateIsometric(_doc, new ViewFamilyType(_doc, ViewFamily.ThreeDimensional).Id);
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) { ActiveView = view3D } };

            // Failed is returned, all three tags survive, and exactly one message reaches the
            // user.
            Assert.Equal(Result.Failed, new DeleteTagsInView().Start(uiApp));

            Assert.Equal(3, Tags().Count);
            Assert.Single(_errors);
        }
    }
}
