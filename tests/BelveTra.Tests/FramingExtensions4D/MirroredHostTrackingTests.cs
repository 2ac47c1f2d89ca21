/*
 * Checks the two mirror link records directly. MirrorHostInfoProvider keeps, on an original wall,
 * the unique ids of every wall mirrored from it. MirroredFrameHostInfoProvider keeps, on each
 * copy, the unique id of its original.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Mirror.Persistance;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class MirroredHostTrackingTests
    {
        [Fact]
        public void EachMirrorIsAddedToTheOriginalWallAndTheCopyKnowsItsOriginal()
        {
            // What MirrorFramesManager stores after mirroring one framed wall twice.
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var type = new WallType(doc).Id;
            var original = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type, level.Id, 8, 0, false, false);
            var copy1 = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), type, level.Id, 8, 0, false, false);
            var copy2 = Wall.Create(doc, Line.CreateBound(new XYZ(0, 40, 0), new XYZ(10, 40, 0)), type, level.Id, 8, 0, false, false);

            foreach (var copy in new[] { copy1, copy2 })
            {
                // Setting a value on the original a second time adds to it rather than replacing
                // it, so both copies are listed in the order they were set.
                new MirrorHostInfoProvider().SetValue(original, new MirrorHostInfo(copy.UniqueId));
                new MirroredFrameHostInfoProvider().SetValue(copy, new MirroredFrameHostInfo(original.UniqueId));
            }

            Assert.Equal(new[] { copy1.UniqueId, copy2.UniqueId }, new MirrorHostInfoProvider().Provide(original).MirroredFromThis);
            Assert.Equal(original.UniqueId, new MirroredFrameHostInfoProvider().Provide(copy2).OriginalHost);
            // A copy holds only the copy-side record, so its original-side record is null.
            Assert.Null(new MirrorHostInfoProvider().Provide(copy1));

            // After clearing, Provide returns null, not an empty list.
            new MirrorHostInfoProvider().ClearPersistedData(original);
            Assert.Null(new MirrorHostInfoProvider().Provide(original));
        }
    }
}
