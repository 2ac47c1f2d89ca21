/*
 * Measures one element by wiring up a Dimensioner, a Measurer and an ElementMeasurerGeneric for
 * the stored view and document, then passing the stored rule to MeasureElement. The dimension type
 * is fetched from the repository by the rule's DisplayModel id. If the rule's DimensionType or its
 * Id is null, the Dimensioner's type stays null.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers
{
    /// <summary>
    /// Dimensions one element by the element rule, with the generic measurer in the view and the
    /// rule's dimension type.
    /// </summary>
    public class SingleElementMeasurerGeneric : IElementMeasurer<Element>
    {
        private readonly DocumentContainer _docH;
        private readonly ElementMeasureRule _rule;
        private readonly DimensionTypesRepository _dimensionTypesRepository;
        private readonly View _view;

        public SingleElementMeasurerGeneric(DocumentContainer docH, ElementMeasureRule rule, DimensionTypesRepository dimensionTypesRepository, View view)
        {
            _docH = docH;
            _rule = rule;
            _dimensionTypesRepository = dimensionTypesRepository;
            _view = view;
        }

        public IEnumerable<Dimension> Measure(Element element)
        {
            // A new Dimensioner and measurer are built on every call, so nothing carries over
            // between elements.
            var dimensioner = new Dimensioner(_docH.Doc.Create)
            {
                DimensionType = _rule.DimensionType?.Id == null ? null : _dimensionTypesRepository.GetDimensionType(_rule.DimensionType.Id)
            };
            // The view and document are wrapped in QuickProvider so that ElementMeasurerGeneric
            // receives them as providers.
            var measurer = new ElementMeasurerGeneric(new Measurer(_view), dimensioner,
                new QuickProvider<View>(_view), new QuickProvider<Document>(_docH.Doc));
            return measurer.MeasureElement(element, _rule, _view);
        }
    }
}
