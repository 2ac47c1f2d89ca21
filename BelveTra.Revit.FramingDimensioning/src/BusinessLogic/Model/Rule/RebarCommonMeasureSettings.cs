/*
 * Holds rebar display options (solid, unobscured, hidden, and a presentation mode) and applies
 * them to the rebar found among a set of elements in one view. Both Apply overloads unwrap the
 * Revit element instances. CollectElements then turns each visible rebar, rebar-in-system and
 * rebar container into RebarPredimensionInfo objects, and each of those applies this settings
 * instance to the view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Rebar = Autodesk.Revit.DB.Structure.Rebar;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class RebarCommonMeasureSettings
    {
        public bool SetSolidInView { get; set; } = true;

        public bool SetUnobscuredInView { get; set; } = true;

        /// <summary>
        /// A public field rather than a property; XmlSerializer still writes it with the other
        /// settings.
        /// </summary>
        public RebarPresentationMode PresentationMode;

        public bool HideInView { get; set; } = false;

        public void Apply(View view, IEnumerable<ElementOrLinkedElement> elements)
        {
            var results = CollectElements(view, elements.Select(x => x.Instance));
            results.ForEachExt(r => r.ApplySettings(this, view));
        }

        public void Apply(View view, IEnumerable<ElementWithFaceMeasure> elements)
        {
            List<RebarPredimensionInfo> results = CollectElements(view, elements.Select(x => x.Element.Instance));
            results.ForEachExt(r => r.ApplySettings(this, view));
        }

        private static List<RebarPredimensionInfo> CollectElements(View view, IEnumerable<Element> elements)
        {
            // Keeps only elements whose category exists and is visible in the view. Elements of
            // any other type produce no info at all.
            IEnumerable<Rebar> rebars = elements.Where(x => x is Rebar && x.Category != null && x.Category.get_Visible(view)).Cast<Rebar>();
            IEnumerable<RebarInSystem> rebarInSystems = elements.Where(x => x is RebarInSystem && x.Category != null && x.Category.get_Visible(view)).Cast<RebarInSystem>();
            IEnumerable<RebarContainer> containers = elements.Where(x => x is RebarContainer && x.Category != null && x.Category.get_Visible(view)).Cast<RebarContainer>();
            // Passed as false to every info object built here.
            bool forMeasure = false;

            List<RebarPredimensionInfo> results = new List<RebarPredimensionInfo>();
            foreach (Rebar r in rebars)
            {
                results.Add(new RebarPredimensionInfo(r, view, forMeasure));
            }
            foreach (RebarInSystem r in rebarInSystems)
            {
                results.Add(new RebarPredimensionInfo(r, view, forMeasure));
            }
            // A container yields one info for itself, built without the view, plus one per
            // container item. A container with 3 items therefore adds 4 entries.
            foreach (RebarContainer d in containers)
            {
                results.Add(new RebarPredimensionInfo(d));
                foreach (RebarContainerItem item in d)
                {
                    results.Add(new RebarPredimensionInfo(d, item, view, forMeasure));
                }
            }
            return results;
        }
    }
}
