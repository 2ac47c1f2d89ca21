/*
 * Tests the configuration tree's open and rename steps for measure configurations. The provider
 * picks a wrapper by the Guid it is given. The name dialog's OK stays disabled for the unchanged
 * name, an empty name and a reserved name. A new name set on the wrapper writes through to the
 * model, and RejectChanges restores it.
 */
using System;
using System.Linq;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.MessageViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsConfigurationNameTests
    {
        [Fact]
        public void ConfigurationTreeOpensTheConfigurationByIdAndItsNameDialogRefusesEmptyUnchangedAndReservedNames()
        {
            var a = new MeasureConfiguration { ID = Guid.NewGuid(), Name = "Config A" };
            var b = new MeasureConfiguration { ID = Guid.NewGuid(), Name = "Config B" };
            var configurations = new[] { a, b }.Select(m => new MeasureConfigurationWrapper(m, false)).ToList();
            // QuickProvider hands over b's id, so the wrapper of b must be chosen.
            var opened = new MeasureConfigCollectionProviderById(new QuickProvider<Guid>(b.ID)).Provide(configurations);
            Assert.Same(b, opened.Model);

            // Rename / save-as of the configuration tree asks for the new name here.
            var vm = new GetValueViewModel(opened.Name);
            vm.SetReservedValues(new[] { "Default" });
            bool? closedWith = null;
            // Close passes whether the dialog ended with OK.
            vm.Close += ok => closedWith = ok;
            Assert.False(vm.OkCommand.CanExecute(null));
            vm.Value = "";
            Assert.False(vm.OkCommand.CanExecute(null));
            vm.Value = "Default";
            Assert.False(vm.OkCommand.CanExecute(null));
            vm.Value = "Config C";
            Assert.True(vm.OkCommand.CanExecute(null));
            vm.OkCommand.Execute(null);
            Assert.True(closedWith);

            opened.Name = vm.Value;
            // Setting the wrapper's name changes the wrapped model directly.
            Assert.Equal("Config C", b.Name);
            Assert.True(opened.HasChanges);
            // Rolls the name back to the value it had when wrapped.
            opened.RejectChanges();
            Assert.Equal("Config B", b.Name);
        }
    }
}
