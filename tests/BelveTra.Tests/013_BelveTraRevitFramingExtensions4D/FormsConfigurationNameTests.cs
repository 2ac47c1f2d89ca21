using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.MessageViewModels;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class FormsConfigurationNameTests
    {
        [Fact]
        public void NameDialogOfTheConfigurationTreeRefusesEmptyUnchangedAndReservedNames()
        {
            // Rename / save-as of the Smart Dimensions configuration tree asks for the new name here.
            var vm = new GetValueViewModel("Config A");
            vm.SetReservedValues(new[] { "Default" });
            bool? closedWith = null;
            vm.Close += ok => closedWith = ok;

            Assert.False(vm.OkCommand.CanExecute(null));
            vm.Value = "";
            Assert.False(vm.OkCommand.CanExecute(null));
            vm.Value = "Default";
            Assert.False(vm.OkCommand.CanExecute(null));
            vm.Value = "Config B";
            Assert.True(vm.OkCommand.CanExecute(null));

            vm.OkCommand.Execute(null);
            Assert.True(closedWith);
        }
    }
}
