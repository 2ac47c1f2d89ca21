using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager
{
    /// <summary>
    /// A measurement manager for the view, along the view's right and up, with the standard
    /// offsets of dimension lines.
    /// </summary>
    public class MeasurementManagerFactoryByConfig
    {
        private readonly IProvider<View> _viewProvider;

        public MeasurementManagerFactoryByConfig(IProvider<View> viewProvider)
        {
            _viewProvider = viewProvider;
        }

        public MeasurementManager Create(MeasureConfigurationSettings settings)
        {
            View view = _viewProvider.Provide();
            var sorter = new MeasurementSorter(1, 1, view.Scale);
            return new MeasurementManager(view.RightDirection, view.UpDirection, sorter, view);
        }
    }
}
