/*
 * Switches the link-with-configuration flag on every custom connection inside a stored opening
 * configuration and saves it again. LinkWithConfigurationChanged picks the store by the join type
 * in the FrameConfigurationData given at construction: a valid joined type goes to the
 * joined-opening repository through LinkWithConfigurationChangedJ, otherwise the plain opening
 * repository is used. The configuration is found by the GUID selected in the row, and all errors
 * are swallowed, so a missing match changes nothing.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.LinkWithCusomJoinConfiguration
{
    using BelveTra.CollectionExtensions;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
    using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
    using BelveTra.ElementUtils.ReflectionUtils;
    using System.Linq;

    public class CommonLinkWithConfigurationForOpening
    {
        /// <summary>
        /// Supplies the join type, opening type and folder used to find and persist the
        /// configuration, and stays fixed for the life of the instance.
        /// </summary>
        private FrameConfigurationData _confData; 
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonLinkWithConfigurationForOpening"/> class.
        /// </summary>
        /// <param name="confData">The configuration data.</param>
        public CommonLinkWithConfigurationForOpening(FrameConfigurationData confData)
        {
            _confData = confData;
        }

        /// <summary>
        /// Jnts the link with configuration changed.
        /// </summary>
        /// <param name="linkWithConfiguration">if set to <c>true</c> [link with configuration].</param>
        /// <param name="row">The row.</param>
        public void LinkWithConfigurationChanged(bool linkWithConfiguration, CobnfigurationFromToItem row)
        {
            // Does nothing unless linking is enabled globally.
            if (!GLOBAL_SETTINGS.EnableLinkToConfiguration) return;

            try
            {
                if (_confData.OpeningToOpeningJoinType != OpeningOpeningJoinType.Invalid)
                {
                    LinkWithConfigurationChangedJ(linkWithConfiguration, row);
                    return;
                }

                // Find returns null when no template has the row's GUID, and reading Name then
                // throws, so the catch ends the update before any repository is opened.
                var rowName = row.AllTemplates.ToList().Find(x => x.GUID == row.ConfigurationGUID.GUID).Name;

                CustomConnectionBase ccb = null;

                // The repository is built on each call from the opening configuration folder, the
                // current material type and the global beam cache.
                var global = new FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>
                    (FrameInfoOpeningConfig.GetPath(_confData), ccb, GLOBAL_STATE.GetCurrentStructuralMaterialType(), GLOBAL_SETTINGS.GlobalBeamsCache, _confData.OpeningType);

                var openingConfig = global.Configurations.FirstOrDefault(x => x.Item.GUID == row.ConfigurationGUID.GUID);

                LinkWithConfigurationChanged(openingConfig?.Item, linkWithConfiguration);
            }
            catch
            { }
        }

        /// <summary>
        /// Links the with configuration changed j.
        /// </summary>
        /// <param name="linkWithConfiguration">if set to <c>true</c> [link with configuration].</param>
        /// <param name="row">The row.</param>
        public void LinkWithConfigurationChangedJ(bool linkWithConfiguration, CobnfigurationFromToItem row)
        {
            try
            {
                var rowName = row.AllTemplates.ToList().Find(x => x.GUID == row.ConfigurationGUID.GUID).Name;

                var repo = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(_confData, GLOBAL_STATE.GetCurrentStructuralMaterialType(), GLOBAL_SETTINGS.GlobalBeamsCache);
                var openingConfig = repo.Configurations.FirstOrDefault(x => x.Item.GUID == row.ConfigurationGUID.GUID);

                LinkWithConfigurationChangedJ(openingConfig?.Item, linkWithConfiguration);
            }
            catch
            { }
        }

        private void LinkWithConfigurationChanged(FrameInfoOpeningConfig openingConfig, bool linkWithConfiguration)
        {
            try
            {
                if (openingConfig != null)
                {
                    // ReflectionUtils collects each CustomConnectionBaseBase held in the
                    // configuration's properties; each gets the new flag before the whole
                    // configuration is saved with Persist for _confData.
                    var ccbs = ReflectionUtils.FindPropertiesOfType<CustomConnectionBaseBase>(openingConfig);
                    ccbs.ForEachExt(cc => cc.LinkWithConfiguration = linkWithConfiguration);
                    openingConfig.Persist(_confData);
                }
            }
            catch
            { }
        }

        private void LinkWithConfigurationChangedJ(JoinedOpeningConfig openingConfig, bool linkWithConfiguration)
        {
            try
            {
                if (openingConfig != null)
                {
                    // Same as the opening case, except that JoinedOpeningConfig.Persist writes the
                    // file named after ConfigurationName into the folder that GetPath derives from
                    // _confData.
                    var ccbs = ReflectionUtils.FindPropertiesOfType<CustomConnectionBaseBase>(openingConfig);
                    ccbs.ForEachExt(cc => cc.LinkWithConfiguration = linkWithConfiguration);
                    openingConfig.Persist(_confData);
                }
            }
            catch
            { }
        }
    }
}
