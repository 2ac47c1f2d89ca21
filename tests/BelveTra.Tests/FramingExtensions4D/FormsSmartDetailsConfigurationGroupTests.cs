/*
 * Checks that the group filter behind the insert-details dialog returns the configurations of the
 * current group, and falls back to the predefined ones when no configuration belongs to that
 * group. The groups are saved to the repository first. The filter manager is then built over a
 * repository, a Prism event aggregator and the starting group "Walls". Creating a configuration
 * through the manager stamps it with the current group. Setting a new current group publishes the
 * group-changed event.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using Prism.Events;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsSmartDetailsConfigurationGroupTests
    {
        [Fact]
        public void TheInsertDialogOffersTheConfigurationsOfTheChosenGroupElseThePredefinedOnes()
        {
            // The model only gives the user folder the configurations and their groups live in.
            using (new FramedWallModel("Groups", 1.5))
            {
                // These groups are saved before the manager is built, so the "Walls" group named
                // at construction already exists in the repository, here with id "7".
                ConfigurationsGroupRepository.GetRepository().Save(new ConfigurationGroupItem("7", "Walls"));
                ConfigurationsGroupRepository.GetRepository().Save(new ConfigurationGroupItem("8", "Roofs"));
                // Builds a configuration whose group items carry only a name and an empty id.
                // "Studs" still matches the saved "Walls" group (id "7"), which shows the filter
                // matches groups by name.
                SmartDetailsConfiguration Config(string name, bool predefined, params string[] groups)
                {
                    var c = new SmartDetailsConfiguration { ConfigurationName = name, IsPedefinedConfig = predefined };
                    c.ConfigurationGroup.Groups.AddRange(groups.Select(g => new ConfigurationGroupItem("", g)));
                    return c;
                }
                // One configuration per saved group, plus a predefined one that belongs to no
                // group.
                var configs = new List<SmartDetailsConfiguration> { Config("Studs", false, "Walls"), Config("Rafters", false, "Roofs"), Config("Default", true) };
                var events = new EventAggregator();
                int changes = 0;
                // Counts publications of the group-changed event. Building the manager and
                // creating configurations must not publish it, or the count at the end would
                // exceed 1.
                events.GetEvent<SmartDetailsConfigurationGroupChangedEvent>().Subscribe(() => changes++);

                var manager = new FilterByConfigGroupsManager(ConfigurationsGroupRepositoryWithNoneAndNotAssigned.GetRepository(), events, "Walls");

                // Only "Studs" is returned. "Rafters" is in "Roofs", and the predefined "Default"
                // is left out because the current group has a match.
                Assert.Equal(new[] { "Studs" }, manager.Filter(configs).Select(x => x.ConfigurationName));
                var created = Config("New", false);
                // The same object is passed twice, and the single "Walls" entry checked next shows
                // the group is not added a second time.
                manager.OnCreateNewConfiguration(created);
                manager.OnCreateNewConfiguration(created);
                Assert.Equal(new[] { "Walls" }, created.ConfigurationGroup.Groups.Select(x => x.Name));

                // A group no configuration is in falls back to the predefined ones.
                manager.CurrentGroup = new ConfigurationGroupItem("9", "Floors");
                // Exactly one publication, caused by the one change of current group.
                Assert.Equal(1, changes);
                // No configuration is in "Floors", so the filter falls back to the predefined
                // "Default".
                Assert.Equal(new[] { "Default" }, manager.Filter(configs).Select(x => x.ConfigurationName));
            }
        }
    }
}
