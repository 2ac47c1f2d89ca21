using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Common.Providers.ParameterProviders
{
    public partial class DocumentSharedParameterProvider
    {
        /// <summary>
        /// Ids of the categories an instance or type binding is bound to; none for other bindings.
        /// </summary>
        private static IEnumerable<int> GetCategoriesOfParameterBinding(Binding binding)
        {
            return binding is ElementBinding elementBinding && elementBinding.Categories != null
                ? elementBinding.Categories.Cast<Category>().Select(c => c.Id.IntegerValue)
                : Enumerable.Empty<int>();
        }
    }
}
