/*
 * Converts old vertical stud frame settings into a custom connection that holds one join item and
 * is named with the localized stud caption.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Block
{
	public static class FormOldSettingsMigrator
	{
		public static CustomConnectionBase Migrate(VerticalStudsFrameInfo oldSettings)
		{
			CustomConnectionBase _ = new CustomConnectionBase();

			_.Definition.ConfigurationName = FramingLocalizationUtils.GetString("globalCaptionStud", "");

			CustomJoinItemWithType jit = MigrateTJoinsToCustom.CreateStandard();

			// The migrated item is a single centered piece. Rotate180 and the core-data flag carry
			// over directly, and the type definition is built by depth from the whole old settings
			// object.
			jit.JoinItemDefinition.Position = JoinItemPossition.Center;
			jit.JoinItemDefinition.Count = 1;
			jit.JoinItemDefinition.Rotate180 = oldSettings.Rotate180;
			jit.JoinItemDefinition.DepthByLayer = oldSettings.UseCoreData;

			jit.TypeDefinition = new SerializedTypeByDepth(oldSettings);

			_.Definition.Items.Add(jit);
			return _;
		}
	}
}
