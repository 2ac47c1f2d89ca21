using BelveTra.CommonControls.UI.TreeConfiguration.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// The configuration tree window's view model of a custom joint configuration.
    /// </summary>
    public class CustomJoinVmTreeWindowVM : TreeWindowVM
    {
        public CustomJoinVm CustomJoin { get; }

        public CustomJoinVmTreeWindowVM(CustomJoinVm customJoin)
        {
            CustomJoin = customJoin;
        }
    }
}
