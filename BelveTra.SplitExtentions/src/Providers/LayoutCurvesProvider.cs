/*
 * Turns Revit elements into layout-curve models. LayoutCurvesProvider asks an injected element
 * provider for elements, reads layout-curve data from each through the schema, and keeps only the
 * elements that have it. LayoutCurvesProviderFactory builds such an element provider for one host
 * guid. It combines a curve-driven collector over the line and generic model categories with the
 * two layout-curve filters.
 */
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.SplitExtentions.Providers
{
    public class LayoutCurvesProvider : IValueProvider<Document, List<LayoutCurve>>
    {
        private LayoutCurvePersistanceSchema _layoutCurveSchema;
        private IValueProvider<Document, List<Element>> _elementsProvider;

        public LayoutCurvesProvider(LayoutCurvePersistanceSchema dataSchema, IValueProvider<Document, List<Element>> elementsProvider)
        {
            _layoutCurveSchema = dataSchema;
            _elementsProvider = elementsProvider;
        }

        public List<LayoutCurve> Provide(Document doc)
        {
            var curves = new List<LayoutCurve>();

            // Any exception, from the element provider or while reading one element, ends the loop
            // and returns the curves gathered so far, so the result is never null.
            try
            {
                var elems = _elementsProvider.Provide(doc);
                if (!elems.IsNullOrEmptyIList())
                {
                    foreach (var e in elems)
                    {
                        var lc = LayoutCurve.GetLayoutCurveInfoFromElement(e, _layoutCurveSchema);
                        if (lc != null)
                        {
                            // The UID read from storage is overwritten with the element's own
                            // unique id, and the element is attached as the model curve.
                            lc.UID = e.UniqueId;
                            lc.ModelCurve = e;
                            curves.Add(lc);
                        }
                    }
                }
            }
            catch
            { 
            }

            return curves;
        }
    }

    public class LayoutCurvesProviderFactory : IFactory<IValueProvider<Document, List<Element>>, LayoutCurvePersistanceSchema>
    {
        private string _hostGuid;
        public LayoutCurvesProviderFactory(string hostGuid)
        {
            _hostGuid = hostGuid;
        }

        public IValueProvider<Document, List<Element>> Construct(LayoutCurvePersistanceSchema layoutCurveSchema)
        {
            // A blank host guid given to the factory disables the host check in this filter.
            IFilter<Element> hostFilter = new LayotCurveInfoFilter(layoutCurveSchema, _hostGuid);
            IFilter<Element> uidFilter = new LayotCurveInfoFilterUidNotEqual(layoutCurveSchema);
            // Both layout-curve filters go into one composite, and that composite is the only
            // entry of the multi-composite filter passed along with the collector.
            ICompositionFilter<Element> composite = new CompositeElementAndFilter<Element>();
            composite.Filters.Add(hostFilter);
            composite.Filters.Add(uidFilter);

            IMultiCompositionFilter<Element> filters = new MultiCompositeElementFilter();
            filters.Filters.Add(composite);

            // The categories are passed as integer ids, which CurveDrivenElementsProvider turns
            // back into ElementIds for its multicategory filter.
            return new ElementsProviderWithFiler(new CurveDrivenElementsProvider(new List<int>()
            {
                (int)BuiltInCategory.OST_Lines,
                (int)BuiltInCategory.OST_GenericModel
            }), filters);

        }
    }
}
