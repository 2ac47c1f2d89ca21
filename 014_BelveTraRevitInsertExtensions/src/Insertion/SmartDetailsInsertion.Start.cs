using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;

namespace BelveTra.Revit.InsertExtensions.Insertion
{
    // Piece of SmartDetailsInsertion: the start from 013's insert details dialog.
    public static partial class SmartDetailsInsertion
    {
        /// <summary>
        /// Runs the configuration chosen in the insert details dialog (its group and configuration
        /// name) on the elements; nothing when no configuration of that name is found.
        /// </summary>
        public static List<DetailInsertion> InsertDetails(IEnumerable<Element> elements, StartInsertingVm start)
        {
            var choice = start.GroupsAndConfigurations;
            var configuration = choice.ConfigurationsRepository.Configurations.Select(x => x.Item)
                .FirstOrDefault(x => x.ConfigurationName == choice.SelectedConfigurationName);
            return configuration == null ? new List<DetailInsertion>() : InsertDetails(elements, configuration);
        }
    }
}
