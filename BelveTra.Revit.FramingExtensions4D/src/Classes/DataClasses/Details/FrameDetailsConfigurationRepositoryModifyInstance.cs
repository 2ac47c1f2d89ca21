/*
 * Repository that lists the saved configurations together with the configuration of one frame
 * being modified; that configuration replaces any saved configuration of the same name.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Common;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class FrameDetailsConfigurationRepositoryModifyInstance : FrameDetailsConfigurationRepository
    {
        private FrameDetailsConfiguration _frameDetailsConfiguration;

        public FrameDetailsConfigurationRepositoryModifyInstance(FrameDetailsConfiguration instanceConfiguration)
        {
            _frameDetailsConfiguration = instanceConfiguration;
        }

        /// <summary>
        /// Needed because the base factory builds the base type; Init and CheckIfAnyAvailable run
        /// in the same order as there.
        /// </summary>
        public static FrameDetailsConfigurationRepositoryModifyInstance GetRepository(FrameDetailsConfiguration instanceConfiguration)
        {
            var repo = new FrameDetailsConfigurationRepositoryModifyInstance(instanceConfiguration);
            repo.Init();
            repo.CheckIfAnyAvailable();
            return repo;
        }

        protected override IEnumerable<DeserializedObjectFromFile<FrameDetailsConfiguration>> OnAllConfigurationsWasReadFromRepository(
            IEnumerable<DeserializedObjectFromFile<FrameDetailsConfiguration>> configs)
        {
            if (configs != null)
            {
                // Example: saved "A" and "B" with an instance named "A" give "B" followed by the
                // instance "A", which has an empty file path. The query is lazy and runs again on
                // each enumeration.
                configs = configs
                    .Where(x => x.Item.ConfigurationName != this._frameDetailsConfiguration.ConfigurationName)
                    .Concat(new[] { new DeserializedObjectFromFile<FrameDetailsConfiguration>(_frameDetailsConfiguration, "") });

                try
                {
                    // The instance object itself is padded here, since the appended entry holds
                    // the same reference.
                    configs?.ForEachExt(x => { x.Item?.AdditionalDetails?.InitAdditionalTabs(x.Item?.DetailsOnStud); });
                }
                catch
                {
                }
            }

            return configs;
        }
    }
}
