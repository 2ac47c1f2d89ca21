namespace BelveTra.Revit.FramingDimensioning.Plugin.Menu
{
    using Autodesk.Revit.UI;
    using BelveTra.Revit.MenuBuilder;
    using BelveTra.Revit.FramingDimensioning.Plugin.Applications;
    using BelveTra.Revit.FramingDimensioning.Plugin.Commands;
    using BelveTra.Revit.FramingDimensioning.Plugin.Providers;

    /// <summary>
    /// Registers the dockable Smart Dimensions pane under StartUp.dockGuid and adds the command
    /// that shows or hides it to the main drop-down that StandardMenuCreator built.
    /// </summary>
    public class AsyncViewMenuCreator : IMenuCreator
    {
        public void Create(UIControlledApplication uiContrApp)
        {
            uiContrApp.RegisterDockablePane(new DockablePaneId(StartUp.dockGuid), CurrentComponent.Component.DisplayName, new DockViewProvider(uiContrApp));

            var mainButton = new DropDownButton(StandardMenuCreator.MainButtonName, CurrentComponent.Component.DisplayName);
            mainButton.Items.Add(new Separator());
            mainButton.Items.Add(StandardMenuCreator.Command<cShowCloseDockView>("showCloseDockView", "Show/Close Dock Panel"));
            StandardMenuCreator.Build(uiContrApp, mainButton);
        }
    }
}
