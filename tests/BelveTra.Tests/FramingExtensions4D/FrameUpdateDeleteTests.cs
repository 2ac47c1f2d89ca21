/*
 * Frames one wall, lengthens it by moving its location line, updates the frame from the selected
 * wall and then deletes that frame. The members are checked after each step. Members are told
 * apart by their axis: upright studs have both ends at one X, and plates run along X. Ids taken
 * before the update show that the old end stud was moved rather than made again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FrameUpdateDeleteTests
    {
        [Fact]
        public void AFramedWallMadeLongerIsUpdatedByItsFrameThenItsFrameIsDeleted()
        {
            // The 1.5 passed here is the stud spacing that the inner gaps are checked against
            // below.
            using (var model = new FramedWallModel("Update wall", 1.5))
            {
                var doc = model.Doc; var uiDoc = new UIDocument(doc);
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // These are the ids of the members as first framed. They are read again after the
                // update to find the moved end stud.
                var framed = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).Select(f => f.Id).ToList();

                // The wall is made 4 ft longer and the selected wall's frame updated.
                ((LocationCurve)model.Wall.Location).Curve = Line.CreateBound(XYZ.Zero, new XYZ(14, 0, 0));
                // Both the updater and the deleter act on the selected wall, so the wall is
                // selected before each of them runs.
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                Assert.Equal(Result.Succeeded, new MultiHostFrameUpdater(uiDoc).UpdateFrame());

                // This is the member depth, 45 mm in feet at 304.8 mm a foot. Stud centres sit
                // half of it in from each wall end.
                double b = 45 / 304.8;
                Func<FamilyInstance, Curve> axis = f => ((LocationCurve)f.Location).Curve;
                var members = doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
                // Upright members have equal end X within 1e-9. They are sorted by X, so the first
                // and last are the end studs.
                var studs = members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) < 1e-9).Select(f => axis(f).GetEndPoint(0).X).OrderBy(v => v).ToList();
                var plates = members.Where(f => Math.Abs(axis(f).GetEndPoint(0).X - axis(f).GetEndPoint(1).X) > 1e-9).ToList();
                // The plates run the new length; the end studs moved to the new ends (the old end
                // stud is reused, none is left at 10 ft) and the studs between keep the spacing.
                Assert.Equal(2, plates.Count);
                Assert.All(plates, p => Assert.Equal(14, Math.Max(axis(p).GetEndPoint(0).X, axis(p).GetEndPoint(1).X), 6));
                Assert.Equal(b / 2, studs.First(), 6);
                Assert.Equal(14 - b / 2, studs.Last(), 6);
                // No stud may stay where the end stud stood at the old 10 ft end.
                Assert.DoesNotContain(studs, v => Math.Abs(v - (10 - b / 2)) < 1e-6);
                var inner = studs.Skip(1).Take(studs.Count - 2).ToList();
                // There are eight inner studs at the 1.5 ft spacing, with seven equal gaps between
                // neighbours.
                Assert.Equal(8, inner.Count);
                Assert.All(inner.Zip(inner.Skip(1), (a, c) => c - a), g => Assert.Equal(1.5, g, 6));
                // One id taken before the update now lies at the new end, so the update moved the
                // old end stud rather than making a new one.
                Assert.Contains(framed, id => doc.GetElement(id) != null && Math.Abs(axis((FamilyInstance)doc.GetElement(id)).GetEndPoint(0).X - (14 - b / 2)) < 1e-6);

                // Deleting the selected wall's frame removes every member and the stored frame.
                uiDoc.Selection.SetElementIds(new List<ElementId> { model.Wall.Id });
                Assert.Equal(Result.Succeeded, new MultiHostFrameDeleter(doc).DeleteFrame());
                Assert.DoesNotContain(doc.Elements.OfType<FamilyInstance>(), f => f.Symbol == model.Stud);
                // The frame data kept on the wall is gone too, not only its members.
                Assert.Empty(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
            }
        }
    }
}
