/*
 * Checks that InsertedDetailsUtils.GetInsertedElements reports, for a host element, only the
 * details placed on it by a saved smart details configuration. Beam builds a framing instance that
 * has real extrusion geometry, so a point-based rule has a solid to lay details on. TopRule writes
 * the same rule settings into either a configuration's rule or a bare one. The configuration is
 * written to the configurations folder before insertion. The plate rule is never saved, so only
 * the brackets' ids should come back.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Insertion;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class InsertedDetailsTests
    {
        /// <summary>A beam 10 long along X, 0.2 wide, 0.4 high, its location line through its middle at height 3.</summary>
        private static FamilyInstance Beam(Document doc)
        {
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "200x400");
            // The location line runs at z 3, halfway up the profile's 2.8 to 3.2 height, so the
            // line and the solid agree.
            var beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 3), new XYZ(10, 0, 3)), type, Level.Create(doc, 0), Autodesk.Revit.DB.Structure.StructuralType.Beam);
            var profile = new[] { new XYZ(0, -0.1, 2.8), new XYZ(0, 0.1, 2.8), new XYZ(0, 0.1, 3.2), new XYZ(0, -0.1, 3.2) };
            // Each corner is joined to the next one, and the index wraps with % 4, so the fourth
            // side runs from the last corner back to the first and the loop closes.
            var loop = CurveLoop.Create(profile.Select((p, k) => (Curve)Line.CreateBound(p, profile[(k + 1) % 4])).ToList());
            // Extruding the rectangle 10 along X gives a solid that spans the same x 0 to x 10 as
            // the location line.
            beam.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new[] { loop }.ToList(), XYZ.BasisX, 10));
            return beam;
        }

        /// <summary>Details on the beam's top from 0.5 to 9.5 at most 3 apart (4 of them), of the given type.</summary>
        private static PointBased TopRule(PointBased rule, FamilySymbol type)
        {
            rule.DetailSettings.InsertDetails = true;
            rule.DetailSettings.FamilySymbolId = type.Id;
            rule.DetailSettings.FamilySymboUID = type.UniqueId;
            rule.XAxis.Location = Location.Top;
            rule.XAxis.LayoutDirection = LayoutDirection.StartEnd;
            // With 0.5 taken off each end, the usable length is 10 - 0.5 - 0.5 = 9. At most 3
            // apart means 9 / 3 = 3 gaps, so 4 details sit at 0.5, 3.5, 6.5 and 9.5.
            rule.XAxis.LayoutRule = LayoutRule.MaximalDistance;
            rule.XAxis.FixedMaximalDistance = 3;
            rule.XAxis.StartOffset = 0.5;
            rule.XAxis.EndOffset = 0.5;
            return rule;
        }

        /// <summary>
        /// A configuration of the smart details folder places brackets on a beam; a plate inserted
        /// by a rule of no saved configuration stands on it too. The beam's inserted details are
        /// the configuration's brackets; a beam without details has none.
        /// </summary>
        [Fact]
        public void InsertedDetailsOfAHostAreThoseItsConfigurationsPlacedOnIt()
        {
            using (var model = new FramedWallModel("Details", 1.5))
            {
                var doc = model.Doc;
                var beam = Beam(doc);
                var bracket = new FamilySymbol(new Family(doc, "Bracket", BuiltInCategory.OST_StructConnections) { FamilyPlacementType = FamilyPlacementType.WorkPlaneBased }, "B1");
                var plate = new FamilySymbol(new Family(doc, "Plate", BuiltInCategory.OST_StructConnections) { FamilyPlacementType = FamilyPlacementType.WorkPlaneBased }, "P1");
                var configuration = new SmartDetailsConfiguration
                {
                    ConfigurationName = "Beam brackets",
                    ElementCategory = SmartDetailSupportedCategories.GetCategoryNameFromBuiltInCategory(BuiltInCategory.OST_StructuralFraming)
                };
                TopRule(configuration.PointBased, bracket);
                // Writing the file under the configurations path is what makes this a saved
                // configuration. The plate inserted from a bare PointBased below has no such file.
                ApplicationData.SerializeXmlWithPath(configuration, Path.Combine(ConfigManagerSettings.GetConfigurationPath(), "Beam brackets.xml"));
                // Only the ids of the inserted details are kept, for comparison with what the beam
                // reports.
                var brackets = SmartDetailsInsertion.InsertDetails(new[] { beam }, configuration).Select(i => i.Detail.Id).ToList();
                SmartDetailsInsertion.InsertDetails(new[] { beam }, TopRule(new PointBased(), plate));

                var inserted = InsertedDetailsUtils.GetInsertedElements(beam);

                Assert.Equal(4, brackets.Count);
                // Both sides are sorted by integer id, so the order GetInsertedElements returns in
                // does not affect the comparison.
                Assert.Equal(brackets.OrderBy(x => x.IntegerValue), inserted.Select(x => x.Id).OrderBy(x => x.IntegerValue));
                // A second beam built in the same document carries no details, and the result must
                // be empty rather than null.
                Assert.Empty(InsertedDetailsUtils.GetInsertedElements(Beam(doc)));
            }
        }
    }
}
