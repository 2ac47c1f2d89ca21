/*
 * Implements the shared IFactory contract for turning a StandardViewModelFactoryModel into a
 * MeasureRuleViewModel, so it can be used wherever that factory interface is expected.
 */
using System.Collections.ObjectModel;
using Ac.Mui;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.FactoryModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Models;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.ViewModelFactories
{
	public class StandardMeasureRuleViewModelFactory : IFactory<MeasureRuleViewModel, StandardViewModelFactoryModel>
    {
        /// <summary>
        /// Ignores the helper argument and yields null for every call, so any caller must check the
        /// result before using it.
        /// </summary>
        public MeasureRuleViewModel Create(StandardViewModelFactoryModel helper)
        {
            return null;
        }
    }
}
