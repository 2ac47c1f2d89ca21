/*
 * Extends the measure rule with rebar display settings and type/style filters. Each ApplySettings
 * overload keeps the elements whose Revit instance the filters allow, applies the common display
 * settings to those elements in the given view, and returns the kept list.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class RebarMeasureRule : MeasureRule
    {
        /// <summary>
        /// Both objects are created by their initializers, so both constructor paths start with
        /// default settings and filters.
        /// </summary>
        public RebarCommonMeasureSettings RebarCommonSettings { get; set; } = new RebarCommonMeasureSettings();
        public RebarMeasureFilters Filters { get; set; } = new RebarMeasureFilters();

        public RebarMeasureRule()
            : base()
        {
        }

        public RebarMeasureRule(IEnumerable<ElementViewType> availableViews)
            : base(availableViews)
        {
        }

        public List<ElementWithFaceMeasure> ApplySettings(IEnumerable<ElementWithFaceMeasure> elements,
                                                          Autodesk.Revit.DB.View v)
        {
            try
            {
                // The filtered list replaces elements, so Apply and the returned list both work on
                // only the allowed elements.
                elements = elements.Where(x => Filters.Allowed(x.Element.Instance)).ToList();
                this.RebarCommonSettings.Apply(v, elements);
            }
            catch
            {
            }

            return elements.ToList();
        }

        public List<ElementOrLinkedElement> ApplySettings(IEnumerable<ElementOrLinkedElement> elements,
                                                          Autodesk.Revit.DB.View v)
        {
            try
            {
                // Same filtering as the other overload, applied to the instance of each
                // ElementOrLinkedElement.
                elements = elements.Where(x => Filters.Allowed(x.Instance)).ToList();
                this.RebarCommonSettings.Apply(v, elements);
            }
            catch
            {
            }

            return elements.ToList();
        }
    }
}
