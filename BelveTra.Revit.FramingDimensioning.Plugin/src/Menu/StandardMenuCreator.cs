namespace BelveTra.Revit.FramingDimensioning.Plugin.Menu
{
    using Ac.Mui;
    using Autodesk.Revit.UI;
    using BelveTra.Revit.MenuBuilder;
    using BelveTra.Revit.FramingDimensioning.Plugin.Commands;

    /// <summary>
    /// Builds the Smart Dimensions panel: one main drop-down whose commands run the starts, the
    /// floating panel first.
    /// </summary>
    public class StandardMenuCreator : IMenuCreator
    {
        internal const string PanelName = "SmartDimensions";
        internal const string MainButtonName = "SmartDimensionsMain";

        public void Create(UIControlledApplication uiContrApp)
        {
            var mainButton = new DropDownButton(MainButtonName, CurrentComponent.Component.DisplayName);
            mainButton.Items.Add(Command<cOpenAsyncView>("openAsyncView", "Smart Dimensions Panel"));
            mainButton.Items.Add(Command<cOpenAsyncCollapsableSubView>("openAsyncCollapsableSubView", "Collapsible Smart Dimensions Panel"));
            mainButton.Items.Add(new Separator());
            mainButton.Items.Add(Command<cOpenConfigurations>("openConfigurations", "Configurations"));
            mainButton.Items.Add(Command<cDimensionElementsInView>("dimensionElementsInView", "Dimension Elements in View"));
            mainButton.Items.Add(Command<cUpdateDimensionsInView>("updateDimensionsInView", "Update Dimensions in View"));
            mainButton.Items.Add(Command<cDeleteDimensionsInView>("deleteDimensionsInView", "Delete Dimensions in View"));
            mainButton.Items.Add(Command<cModifyDimensions>("modifyDimensions", "Modify Dimensions"));
            mainButton.Items.Add(Command<cDimensionSelectedElements>("dimensionSelectedElements", "Dimension Selected Elements"));
            mainButton.Items.Add(Command<cUpdateDimensions>("updateDimensions", "Update Dimensions"));
            mainButton.Items.Add(Command<cDeleteDimensions>("deleteDimensions", "Delete Dimensions"));
            mainButton.Items.Add(Command<cDimensionElement>("dimensionElement", "Dimension Element"));
            mainButton.Items.Add(Command<cOpenElementConfiguration>("openElementConfiguration", "Dimension Configuration"));
            mainButton.Items.Add(Command<cOpenConfigLocations>("openConfigLocations", "Configuration Locations"));
            CurrentComponent.SetBitmapForMainButton(mainButton, false);

            Build(uiContrApp, mainButton);
        }

        /// <summary>
        /// A command of this assembly named after its text key; the tooltip is the key's
        /// "Tooltip" text.
        /// </summary>
        internal static Command Command<T>(string key, string defaultText)
        {
            return new Command(key, Localization.GetString(key, defaultText), typeof(T).Assembly.Location, typeof(T).FullName)
            {
                ToolTip = Localization.GetString(key + "Tooltip", defaultText)
            };
        }

        /// <summary>
        /// The panel goes on the package's tab; MenuCreator reuses a panel and a drop-down that
        /// already have these names, so later creators add to them.
        /// </summary>
        internal static void Build(UIControlledApplication uiContrApp, DropDownButton mainButton)
        {
            var panel = new Panel(PanelName, CurrentComponent.Component.DisplayName);
            panel.Items.Add(mainButton);
            MenuCreator.Create(uiContrApp, panel, CurrentPackage.Package.Definition.Owner, null);
        }
    }
}
