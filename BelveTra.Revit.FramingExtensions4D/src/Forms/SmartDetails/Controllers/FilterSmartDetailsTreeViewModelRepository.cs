/*
 * Loads and saves the tree filter model as XML under one fixed file name through ApplicationData.
 * Get returns Some on every path that returns: if deserialization yields null or an object of
 * another type, a new default model is used. A loaded model has no event aggregator attached, so
 * its flags publish nothing until SetEventAgregator is called.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Utilities.AppDomainUtils;
using Prism.Events;
using System.Xml.Serialization;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    public class FilterSmartDetailsTreeViewModelRepository : ISingularRepositoryWithMaybe<FilterSmartDetailsTreeViewModel>
    {
        private const string FileName = "FilterTreeViewSettings.xml";
        public Maybe<FilterSmartDetailsTreeViewModel> Get()
        {
            // The `as` cast turns a result of the wrong type into null, and `??` then replaces it
            // with defaults.
            var settings = ApplicationData.DeserializeXml(typeof(FilterSmartDetailsTreeViewModel), FileName) as FilterSmartDetailsTreeViewModel ?? new FilterSmartDetailsTreeViewModel();
            return Maybe<FilterSmartDetailsTreeViewModel>.Some(settings);
        }

        public void Save(FilterSmartDetailsTreeViewModel model)
        {
            ApplicationData.SerializeXml(model, FileName);
        }
    }
}
