/*
 * Resolves a dimension type from an id string looked up in the current document. When the id does
 * not name a dimension type, it falls back to the first linear dimension type in the project,
 * which is cached after the first successful lookup.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.DimeniosnTypeProviders
{
    public class DimensionTypeProvider : IValueProvider<string, DimensionType>
    {
        private DimensionType _defaultDimensionType = null;
        private IProvider<Document> _documentProvider;

        public DimensionTypeProvider(IProvider<Document> documentProvider)
        {
            _documentProvider = documentProvider;
        }

        public DimensionType Provide(string id)
        {
            DimensionType ret = _documentProvider.Provide().GetElement(id) as DimensionType;
            return ret ?? GetDefaultDimensionType() ;
        }

        private DimensionType GetDefaultDimensionType()
        {
            if (_defaultDimensionType == null)
            {
                // If the project has no linear dimension type, this stays null and the lookup
                // repeats on the next call.
                _defaultDimensionType = DimensionUtils.GetLinearDimensionTypesInProject(_documentProvider.Provide()).FirstOrDefault();
            }

            return _defaultDimensionType;
        }
    }
}
