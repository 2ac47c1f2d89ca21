using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    /// <summary>
    /// A smart details configuration as inserted on one host: the rules whose details stand on it.
    /// </summary>
    public class InsertedConfiguration
    {
        public InsertedConfiguration(SmartDetailsConfiguration configuration, ElementId hostId, List<SDRule> insertedElementsToHost)
        {
            Configuration = configuration;
            HostId = hostId;
            InsertedElementsToHost = insertedElementsToHost;
        }

        public SmartDetailsConfiguration Configuration { get; }

        public ElementId HostId { get; }

        public List<SDRule> InsertedElementsToHost { get; }

        /// <summary>
        /// The details on the host whose types the rules place.
        /// </summary>
        public List<Element> GetInsertedDetails(Document doc)
        {
            var types = InsertedElementsToHost.Select(x => x.DetailSettings.FamilySymbolId).ToList();
            return GetHostedDetails(doc, HostId).Where(x => types.Contains(x.GetTypeId())).ToList();
        }

        internal static List<Element> GetHostedDetails(Document doc, ElementId hostId)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(x => x.Host != null && x.Host.Id == hostId).Cast<Element>().ToList();
        }
    }
}
