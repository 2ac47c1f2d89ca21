/*
 * Contract that returns parameters with their categories, either all of them or through an
 * overload that takes a predicate over integer category values.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;

namespace BelveTra.Revit.FramingDimensioning.Common.Providers.ParameterProviders
{
    public interface ISharedParameterProvider
    {
        IEnumerable<ParameterWithCategories> Provide();
        IEnumerable<ParameterWithCategories> Provide(Func<int, bool> categoryAllower);
    }
}
