/*
 * Checks that wall dimension chains reach a grid in a plan and a level in a section, and that the
 * wall rule's flip setting reverses a chain. MeasuringWallsWith switches on every measure detail
 * of the wall rule and of the given category's rule. It lets walls include only grids or only
 * levels. PlanWithGrid replaces the model's beam with a grid line, so only walls and the grid are
 * dimensioned.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Xunit;

namespace BelveTra.Tests.FramingDimensioning
{
    public class GridAndLevelTests
    {
        /// <summary>
        /// Rules of other categories keep the factory's settings; only walls and the near category
        /// measure in all three directions.
        /// </summary>
        private static MeasureConfiguration MeasuringWallsWith(BuiltInCategory near, bool flip = false)
        {
            var configuration = new DefaultMeasureConfigurationFactory().Create("Default");
            foreach (var rule in configuration.Rules.Where(r => r.Category == (int)BuiltInCategory.OST_Walls || r.Category == (int)near))
            {
                foreach (var details in rule.MeasureDetails)
                {
                    details.HorizontalDetails.Measure = true;
                    details.VerticalDetails.Measure = true;
                    details.LengthDetails.Measure = true;
                }
            }
            var walls = configuration.Rules.First(r => r.Category == (int)BuiltInCategory.OST_Walls).CommonDetails.IncludeToMeasureSettings;
            // Only the category passed as near is included; the other inclusion flag is false.
            walls.IncludeGrids = near == BuiltInCategory.OST_Grids;
            walls.IncludeLevels = near == BuiltInCategory.OST_Levels;
            configuration.Rules.First(r => r.Category == (int)BuiltInCategory.OST_Walls).CommonDetails.FlipDimension = flip;
            return configuration;
        }

        /// <summary>
        /// True for a dimension line parallel to the direction in either sense, since the cross
        /// product of parallel vectors has zero length.
        /// </summary>
        private static bool Along(Dimension d, XYZ direction) => ((Line)d.Curve).Direction.CrossProduct(direction).IsZeroLength();

        /// <summary>The plan's two walls and a grid 2 ft past the first wall's end.</summary>
        private static DimensionElementsTests.Model PlanWithGrid(out Grid grid)
        {
            var plan = new DimensionElementsTests.Model();
            // The grid runs along Y at x 12, crossing the line of both walls, which end at x 10.
            grid = new Grid(plan.Doc, Line.CreateBound(new XYZ(12, -5, 0), new XYZ(12, 10, 0)));
            plan.Elements = new List<Element> { plan.Elements[0], plan.Elements[1], grid };
            return plan;
        }

        [Fact]
        public void WallDimensionsReachTheGridInAPlanAndTheLevelInASection()
        {
            var plan = PlanWithGrid(out var grid);

            var toGrid = plan.Dimension(MeasuringWallsWith(BuiltInCategory.OST_Grids), out _, out _);

            // The chain with three references that include the grid has segments of 10 along the
            // wall and 2 from its end at x 10 to the grid at x 12.
            var chain = toGrid.Single(d => d.References.Size == 3 && d.References.Cast<Reference>().Any(r => r.ElementId == grid.Id));
            Assert.Equal(new double?[] { 10, 2 }, chain.Segments.Cast<DimensionSegment>().Select(s => s.Value));

            // The wall rule set to flip its dimensions draws its chain across the walls along the reversed line.
            var flipped = PlanWithGrid(out _).Dimension(MeasuringWallsWith(BuiltInCategory.OST_Grids, true), out _, out _);
            // Both runs have one three-reference chain across the walls, along Y, taken here from
            // the unflipped and the flipped result.
            var across = toGrid.Single(d => d.References.Size == 3 && Along(d, XYZ.BasisY));
            var acrossFlipped = flipped.Single(d => d.References.Size == 3 && Along(d, XYZ.BasisY));
            Assert.True(((Line)acrossFlipped.Curve).Direction.IsAlmostEqualTo(-((Line)across.Curve).Direction));
            // The segment values come in reverse order, since the flipped chain starts from the
            // other end.
            Assert.Equal(across.Segments.Cast<DimensionSegment>().Select(x => x.Value).Reverse(), acrossFlipped.Segments.Cast<DimensionSegment>().Select(x => x.Value));

            var section = new DimensionElementsTests.Model();
            // The level sits at elevation 9; only the first wall and this level are dimensioned.
            var level = Level.Create(section.Doc, 9);
            section.Elements = new List<Element> { section.Elements[0], level };
            // Turns the plan view into a section: X to the right, Z up, looking along +Y, so
            // heights become measurable.
            section.View.RightDirection = XYZ.BasisX;
            section.View.UpDirection = XYZ.BasisZ;
            section.View.ViewDirection = -XYZ.BasisY;

            var toLevel = section.Dimension(MeasuringWallsWith(BuiltInCategory.OST_Levels), out _, out _);

            var height = toLevel.Single(d => d.References.Cast<Reference>().Any(r => r.ElementId == level.Id));
            // The wall stands on the level at elevation 0 with no offset, so the dimension to the
            // level at 9 measures 9, drawn vertically.
            Assert.Equal(9, height.Value.Value, 6);
            Assert.True(((Line)height.Curve).Direction.IsAlmostEqualTo(XYZ.BasisZ));
        }
    }
}
