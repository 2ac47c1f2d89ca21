/*
 * Picks the element measurer for an element. Structural framing that passes the beam check gets
 * the in-section framing measurer. Everything else gets the generic measurer, including elements
 * with no category and elements whose check throws. Both measurers share a dimension-types
 * repository that is built for the document on each call.
 */
using System;
using System.Linq;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;
using String = System.String;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers.Providers
{
    public class ElementMeasurerProviderByBuiltInCategoryAndRules : IValueProvider<Element, IElementMeasurer<Element>>
    {
        private DocumentContainer _docH;
        private ElementMeasureRule _measureRule;
        private View _view;

        public ElementMeasurerProviderByBuiltInCategoryAndRules(DocumentContainer docH, ElementMeasureRule measureRule)
        {
            _docH = docH;
            _measureRule = measureRule;
            // This constructor takes the document's active view at construction time; the other
            // constructor takes the view explicitly.
            _view = _docH.Doc.ActiveView;
        }

        public ElementMeasurerProviderByBuiltInCategoryAndRules(DocumentContainer docH, ElementMeasureRule measureRule, View view)
        {
            _docH = docH;
            _measureRule = measureRule;
            _view = view;
        }

        public IElementMeasurer<Element> Provide(Element e)
        {
            var dimensionTypesrepo = new DataAccess.Repositories.DimensionTypesRepository(new BelveTra.Common.ValueProviders.Implementations.QuickProvider<Document>(_docH.Doc));

            try
            {
                if (e.Category != null)
                {
                    // The category's integer id is cast to BuiltInCategory, so only built-in
                    // categories can match a case.
                    switch ((BuiltInCategory) e.Category.Id.IntegerValue)
                    {
                        case BuiltInCategory.OST_StructuralFraming:
                            if (IsValidBeam(e))
                            {
                                return new SingleStructuralFramingElementMeasurerInSection(
                                    _docH,
                                    _view,
                                    _measureRule,
                                    new Dimensioning.Dimensioner(_docH.Doc.Create),
                                    dimensionTypesrepo);
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached for elements that are not framing, framing that fails the beam check, and
            // any exception swallowed above.
            return new SingleElementMeasurerGeneric(_docH, _measureRule, dimensionTypesrepo, _view);

        }

        private bool IsValidBeam(Element e)
        {
            var bpp = new BeamParserOnlyBoundigPlanesProvider();
            // The parser is built with a null argument and parses the element with the identity
            // transform.
            var parser = bpp.Construct(null);
            var bp = parser.Parse(e, Transform.Identity);

            // Valid when parsing gave bounding planes and at least one side plane's normal matches
            // the view direction under IsVectorsEqualAnySideByPointCompare with tolerance 0.0001.
            return bp?.BP != null && bp.BP.SidePlanes.Any(sp => VectorUtils.IsVectorsEqualAnySideByPointCompare(sp.Normal, _view.ViewDirection, 0.0001));
        }
    }
}
