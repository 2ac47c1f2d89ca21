/*
 * Checks that breaking a wall join pulls the selected wall's start back by half the other wall's
 * width plus a gap, records what it did on the wall, and that restoring the join puts the ends
 * back and allows joining again. Every test runs its body through InUserSettings, which points
 * XDG_CONFIG_HOME at a folder unique to the run, writes a 0.5 ft start-point configuration and
 * restores the old value afterwards. The last test also writes a per-type table, whose entry for
 * the 1 ft type sets a different gap or keeps the join.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.BID.WallJoins;
using BelveTra.Revit.Extentions.BID.WallJoins.Configuration;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// Two 1 ft walls meeting in an L at the origin: wall A runs along X from the corner, wall B
    /// comes down the Y axis into it. The user's setting shortens walls at their start point by a
    /// 0.5 ft gap.
    /// </summary>
    public class WallJoinsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from its own document
        /// and walls.
        /// </summary>
        private readonly Document _doc = new Document();
        private readonly UIApplication _uiApp;
        private readonly Wall _a, _b;

        public WallJoinsTests()
        {
            _uiApp = new UIApplication { ActiveUIDocument = new UIDocument(_doc) };
            Level level = Level.Create(_doc, 0);
            var type = new WallType(_doc) { Name = "Wall 1ft", Width = 1 };
            // The family name "Basic Wall" together with the type name "Wall 1ft" is what the
            // per-type gap table in the last test is keyed on.
            type.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_FAMILY_NAME, "Family Name", StorageType.String, "Basic Wall"));
            // A starts at the corner, so its start point is the end the start-point setting
            // shortens.
            _a = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, false);
            // B runs from (0,10) to the origin, so its end meets the corner and its start is free.
            _b = Wall.Create(_doc, Line.CreateBound(new XYZ(0, 10, 0), XYZ.Zero), type.Id, level.Id, 10, 0, false, false);
        }

        /// <summary>
        /// End 0 of the location curve is the start, and end 1 is the end.
        /// </summary>
        private static XYZ Start(Wall wall) => ((LocationCurve)wall.Location).Curve.GetEndPoint(0);
        private static XYZ End(Wall wall) => ((LocationCurve)wall.Location).Curve.GetEndPoint(1);

        private static void InUserSettings(Action run)
        {
            // The old value is kept so the finally block can put it back even when the test fails.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // A fresh GUID folder keeps configuration files from other runs and tests out of this
            // one.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "wj-" + Guid.NewGuid().ToString("N")));
            try
            {
                ApplicationData.SerializeXml(new WallJoinsConfiguration { GapDistanceInFeet = 0.5, ShorteringType = WallShorteningType.AtStartPoint }, "WallJoinsConfiguration.xml");
                run();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
        }

        [Fact]
        public void TheJoinIsBrokenWithAGapAndRestoredFromWhatTheWallKeeps()
        {
            InUserSettings(() =>
            {
                var manager = new WallJoinsManager(_uiApp);

                // The change has to run inside a started transaction, which is committed before
                // the asserts read the walls.
                using (var t = new Transaction(_doc, "Break joins")) { t.Start(); manager.DisallowWallJoinsToSelectedFormConfig(new List<Wall> { _a }, _uiApp); t.Commit(); }

                // A stops half a wall and the gap short of B's centre line; B reaches on to A's far face.
                Assert.True(Start(_a).IsAlmostEqualTo(new XYZ(1.0, 0, 0)));
                Assert.True(End(_b).IsAlmostEqualTo(new XYZ(0, -0.5, 0)));
                // Join index 0 is A's start, the end that was gapped.
                Assert.False(Autodesk.Revit.DB.WallUtils.IsWallJoinAllowedAtEnd(_a, 0));
                // The gap is read back from what the persistence class kept on A, not from the
                // user configuration.
                WallEnds kept = WallJoinsPersistance.GetWallJoinInformation(_a);
                Assert.True(kept.wallEnds[BelveTra.ElementUtils.WallUtils.WallEndType.Start].Shortened);
                Assert.Equal(0.5, kept.wallEnds[BelveTra.ElementUtils.WallUtils.WallEndType.Start].GapDistance, 6);

                // Restoring works from what A kept, so the same manager call needs no gap value.
                using (var t = new Transaction(_doc, "Restore joins")) { t.Start(); manager.AllowWallJoinsToSelectedFormConfig(new List<Wall> { _a }, _uiApp); t.Commit(); }

                // Restored walls are nudged by 0.0001 ft so that Revit joins them again.
                Assert.True(Start(_a).IsAlmostEqualTo(XYZ.Zero, 1e-3));
                Assert.True(End(_b).IsAlmostEqualTo(XYZ.Zero, 1e-3));
                Assert.True(Autodesk.Revit.DB.WallUtils.IsWallJoinAllowedAtEnd(_a, 0));
            });
        }

        [Fact]
        public void EverySelectedWallIsGappedNotOnlyTheLastOne()
        {
            InUserSettings(() =>
            {
                // B, selected last, has no joint at its start; A's joint is still broken.
                using (var t = new Transaction(_doc, "Break joins")) { t.Start(); new WallJoinsManager(_uiApp).DisallowWallJoinsToSelectedFormConfig(new List<Wall> { _a, _b }, _uiApp); t.Commit(); }

                // The same positions as with A alone show that B's free start changes nothing and
                // does not undo A's gap.
                Assert.True(Start(_a).IsAlmostEqualTo(new XYZ(1.0, 0, 0)));
                Assert.True(End(_b).IsAlmostEqualTo(new XYZ(0, -0.5, 0)));
            });
        }

        [Fact]
        public void TheGapOfTheWallTypeReplacesTheUserGapAndALockedTypeKeepsItsJoin()
        {
            InUserSettings(() =>
            {
                var types = new WallTypesXmlInformation();
                // The walls are created non-structural, so the 0.25 non-structural gap applies
                // here rather than the gap of 2.
                types.AddUpdateType(new WallTypeGapInformation { TypeName = "Wall 1ft", TypeFamilyName = "Basic Wall", AllowJoins = true, GapDistance = 2, GapDistanceNonStructural = 0.25 });
                ApplicationData.SerializeXml(types, WallJoinsManager.wallTypesXmlFileName);
                // GetGapDistanceForType matches A by type and family name and returns 0.25, not
                // the user's 0.5.
                Assert.Equal(0.25, WallTypeGapInformationUtils.InitalizeWallTypeGaps().GetGapDistanceForType(_a), 6);

                using (var t = new Transaction(_doc, "Break joins")) { t.Start(); new WallJoinsManager(_uiApp).DisallowWallJoinsToSelectedFormTypesConfig(new List<Wall> { _a }, _uiApp); t.Commit(); }
                // 0.5 (half of B's 1 ft width) plus the 0.25 type gap gives a start at x = 0.75.
                Assert.True(Start(_a).IsAlmostEqualTo(new XYZ(0.75, 0, 0)));

                // A second corner of the same type, once the type is set to keep its joins.
                types.AddUpdateType(new WallTypeGapInformation { TypeName = "Wall 1ft", TypeFamilyName = "Basic Wall", AllowJoins = false });
                ApplicationData.SerializeXml(types, WallJoinsManager.wallTypesXmlFileName);
                // C and its partner form a second L at (20,0), away from the first corner.
                Wall c = Wall.Create(_doc, Line.CreateBound(new XYZ(20, 0, 0), new XYZ(30, 0, 0)), _a.GetTypeId(), _a.LevelId, 10, 0, false, false);
                Wall.Create(_doc, Line.CreateBound(new XYZ(20, 10, 0), new XYZ(20, 0, 0)), _a.GetTypeId(), _a.LevelId, 10, 0, false, false);
                using (var t = new Transaction(_doc, "Break joins")) { t.Start(); new WallJoinsManager(_uiApp).DisallowWallJoinsToSelectedFormTypesConfig(new List<Wall> { c }, _uiApp); t.Commit(); }
                // With AllowJoins false, C's start stays on the corner and its join stays allowed.
                Assert.True(Start(c).IsAlmostEqualTo(new XYZ(20, 0, 0)));
                Assert.True(Autodesk.Revit.DB.WallUtils.IsWallJoinAllowedAtEnd(c, 0));
            });
        }
    }
}
