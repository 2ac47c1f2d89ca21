using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Common.Persistance.ExtendedData
{
    /// <summary>
    /// Reads the info an element keeps in the extensible storage schema given by
    /// <see cref="PersistanceSchemaProvider"/>; null when there is none.
    /// </summary>
    public class InfoFromExtendedDataSchemaProvider<TInfo> : IValueProvider<Element, TInfo> where TInfo : class
    {
        public InfoFromExtendedDataSchemaProvider(IProvider<GeneralElementSchema<TInfo>> persistanceSchemaProvider)
        {
            PersistanceSchemaProvider = persistanceSchemaProvider;
        }

        public IProvider<GeneralElementSchema<TInfo>> PersistanceSchemaProvider { get; set; }

        public TInfo Provide(Element item) => PersistanceSchemaProvider?.Provide().GetInfo(item);
    }
}
