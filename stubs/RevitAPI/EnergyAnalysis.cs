// Stand-in for the Revit host (RevitAPI): the energy analytical model, reduced to its openings. Each
// door or window hosted in a wall is one opening: a rectangle of the instance's width and height
// (instance or type parameters "Width" and "Height") standing on its location point in the wall.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Analysis
{
    public class EnergyAnalysisDetailModelOptions
    {
        public bool SimplifyCurtainSystems { get; set; }
        public bool IncludeShadingSurfaces { get; set; }
    }

    public class EnergyAnalysisOpening
    {
        private readonly Polyloop _polyloop;
        internal EnergyAnalysisOpening(string originatingUniqueId, Polyloop polyloop) { CADObjectUniqueId = originatingUniqueId; _polyloop = polyloop; }
        /// <summary>The unique id of the element the opening comes from.</summary>
        public string CADObjectUniqueId { get; }
        public Polyloop GetPolyloop() => _polyloop;
    }

    public class EnergyAnalysisDetailModel : IDisposable
    {
        private readonly List<EnergyAnalysisOpening> _openings = new List<EnergyAnalysisOpening>();

        public static EnergyAnalysisDetailModel Create(Document document, EnergyAnalysisDetailModelOptions options)
        {
            var model = new EnergyAnalysisDetailModel();
            foreach (FamilyInstance instance in document.Elements.OfType<FamilyInstance>().Where(i => i.Host is Wall && i.Category != null
                && (i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors || i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)))
            {
                double width = Size(instance, "Width"), height = Size(instance, "Height");
                XYZ origin = (instance.Location as LocationPoint)?.Point;
                if (origin == null || width <= 0 || height <= 0) continue;
                XYZ half = instance.HandOrientation * (width / 2), up = XYZ.BasisZ * height;
                model._openings.Add(new EnergyAnalysisOpening(instance.UniqueId, new Polyloop(new[] { origin - half, origin + half, origin + half + up, origin - half + up })));
            }
            return model;
        }

        private static double Size(FamilyInstance instance, string name) =>
            (instance.LookupParameter(name) ?? instance.Symbol?.LookupParameter(name))?.AsDouble() ?? 0;

        public IList<EnergyAnalysisOpening> GetAnalyticalOpenings() => _openings.ToList();
        public void Dispose() { }
    }
}
