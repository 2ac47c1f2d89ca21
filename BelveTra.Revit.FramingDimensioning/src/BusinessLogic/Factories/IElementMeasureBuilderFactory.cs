using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.Common.Factories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories
{
    /// <summary>
    /// Gives, for a configuration, the builder that turns elements into what is to be measured.
    /// </summary>
    public interface IElementMeasureBuilderFactory<T>
    {
        IFactory<SystemMeasurementInfo, IEnumerable<ElementOrLinkedElement>> Create(T configuration);
    }
}
