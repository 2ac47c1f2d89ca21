using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Calculate.Areas;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.Common.StorageClasses;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    /// <summary>
    /// The areas job: the rules dialog's tables are loaded from the model, the default rules get a room
    /// parameter, and the openings of a 10 × 8 ft room are summed into it. The room data pass and the
    /// commands show Ac's progress window, which does not load under Mono, so the openings of the room
    /// are handed to the calculation as that pass lists them (one list per category).
    /// </summary>
    public class AreasCalculatorTests
    {
        private static T Call<T>(object target, string method, params object[] args) =>
            (T)target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

        private static FamilyInstance Opening(Document doc, Wall wall, BuiltInCategory category, double x, double width, double height)
        {
            var type = new FamilySymbol(new Family(doc, category.ToString(), category), width + "x" + height);
            type.AddParameter(new Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM, "Width", StorageType.Double, width));
            type.AddParameter(new Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM, "Height", StorageType.Double, height));
            return doc.Create.NewFamilyInstance(new XYZ(x, -0.5, 0), type, wall, null, StructuralType.NonStructural);
        }

        /// <summary>A 10 × 8 ft room of a new model and a 1 ft wall along its side on y = 0, on a level at 0.</summary>
        internal static (Document doc, UIApplication uiApp, Level level, Wall wall, Room room) RoomWithWall()
        {
            var doc = new Document();
            var uiApp = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
            Level level = Level.Create(doc, 0);
            var wall = Wall.Create(doc, Line.CreateBound(new XYZ(0, -0.5, 0), new XYZ(10, -0.5, 0)), new WallType(doc) { Name = "1ft", Width = 1 }.Id, level.Id, 10, 0, false, false);
            var p = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 8, 0), new XYZ(0, 8, 0) };
            var room = new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])), 0, 9);
            return (doc, uiApp, level, wall, room);
        }

        [Fact]
        public void TheDoorsOfARoomAreSummedIntoTheChosenParameterAndWindowsLeftOutWhenNotIncluded()
        {
            var (doc, uiApp, level, wall, room) = RoomWithWall();
            room.AddParameter(new Parameter(new InternalDefinition { Name = "Openings Area", DataType = SpecTypeId.Area }, StorageType.Double, 0.0));
            room.AddParameter(new Parameter(new InternalDefinition { Name = "Floor Level", DataType = SpecTypeId.Length }, StorageType.Double, 0.0));
            var door = Opening(doc, wall, BuiltInCategory.OST_Doors, 3, 3, 7);
            var window = Opening(doc, wall, BuiltInCategory.OST_Windows, 7, 4, 4);

            var calc = new AreasCalculator(uiApp, "Update areas");
            List<RelatedElementsList> none = null;
            bool canceled = false;
            Assert.Equal(Result.Succeeded, calc.LoadConfigurationData(ref none, false, ref canceled, true));
            var rules = Call<RuleParameterSet>(calc, "InitDefaultSet");
            rules.GetRuleParameter(AreasCalculator.RoomParameter_RuleParameterName).DataSource.SelectedDisplayName = "Openings Area";
            rules.GetRuleParameter(AreasCalculator.IncludedWindows_RuleParameterName).ValueString = false.ToString();
            // The room's list may hold an opening of another room first (the pass lists them by the room's box).
            var farWall = Wall.Create(doc, Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), wall.WallType.Id, level.Id, 10, 0, false, false);
            var doors = new RelatedElementsList(room) { AdditionalObject = BuiltInCategory.OST_Doors };
            doors.AddRelatedElement(doc.Create.NewFamilyInstance(new XYZ(3, 20, 0), door.Symbol, farWall, null, StructuralType.NonStructural));
            doors.AddRelatedElement(door);
            var windows = new RelatedElementsList(room) { AdditionalObject = BuiltInCategory.OST_Windows };
            windows.AddRelatedElement(window);

            Call<object>(calc, "CalculateArea", new List<RelatedElementsList> { doors, windows }, rules);

            Assert.Equal(21.0, room.LookupParameter("Openings Area").AsDouble(), 6);
        }
    }
}
