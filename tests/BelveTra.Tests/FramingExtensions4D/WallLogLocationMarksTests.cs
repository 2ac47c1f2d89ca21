/*
 * Checks how WallLocationMarker writes start and end marks onto a log that lies along a wall. A 10
 * ft log runs the length of the wall at height 3. Vertical studs carrying their own location marks
 * stand at x = 1, 3, 9 and 20. For the start at x = 0, stud B at 1 is nearer than C at 3. For the
 * end at x = 10, D at 9 is nearest, while E at 20 is 10 away, beyond half the log's 5 ft and
 * outside the wall.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class WallLogLocationMarksTests
    {
        [Fact]
        public void EachLogEndTakesTheMarkOfTheNearestStudOfItsWallWithinHalfTheLog()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var type = new FamilySymbol(new Family(doc, "Log", BuiltInCategory.OST_StructuralFraming), "150x150");
            type.AddParameter(new Parameter("b", StorageType.Double, 0.5));
            type.AddParameter(new Parameter("h", StorageType.Double, 0.5));
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc) { Width = 0.5 }.Id, level.Id, 10, 0, false, false);
            FamilyInstance Beam(XYZ a, XYZ b) => CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(a, b), type, level, StructuralType.Beam);
            var log = Beam(new XYZ(0, 0, 3), new XYZ(10, 0, 3));
            // The log gets both mark parameters, empty, before the call, and the assertions read
            // them back by the same names.
            log.AddParameter(new Parameter(WallLocationMarker.ParameterName_StartLocationMark, StorageType.String, ""));
            log.AddParameter(new Parameter(WallLocationMarker.ParameterName_EndLocationMark, StorageType.String, ""));
            // Studs at 1 and 3 near the start, at 9 near the end; one outside the wall at 20.
            foreach (var (x, mark) in new[] { (1.0, "B"), (3.0, "C"), (9.0, "D"), (20.0, "E") })
                Beam(new XYZ(x, 0, 0), new XYZ(x, 0, 8)).AddParameter(new Parameter(WallLocationMarker.ParameterName_LocationMark, StorageType.String, mark));

            // Each tuple pairs a wall's framing with the logs to mark on it; here one wall and one
            // log.
            WallLocationMarker.MarkStartEndLocationMarks(new List<Tuple<WallAndFrames, List<FamilyInstance>>>
            {
                Tuple.Create(new WallAndFrames(new FramingHost(wall)), new List<FamilyInstance> { log })
            });

            Assert.Equal("B", log.GetParameters(WallLocationMarker.ParameterName_StartLocationMark)[0].AsString());
            Assert.Equal("D", log.GetParameters(WallLocationMarker.ParameterName_EndLocationMark)[0].AsString());
        }
    }
}
