/*
 * Builds the extensible-storage schema descriptor for sleeper insertion data.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance
{
	public class SleeperPersistanceSchemaProvider : IProvider<GeneralElementSchema<SleeperInsertionInfo>>
	{
		#region IProvider implementation
		public GeneralElementSchema<SleeperInsertionInfo> Provide()
		{
			// A new descriptor is built on every call, but the GUID and names are fixed, so all
			// calls describe the same schema.
			GeneralElementSchema<SleeperInsertionInfo> psc = new GeneralElementSchema<SleeperInsertionInfo>(new Guid("682FE3E9-195D-4716-A1D0-E0BBAAA031A6"),
				"Tools4Revit_Inserted_Sleeper_Info_Schema", "Entity for persisting insertion information", "SleeperInsertionInformation");


			return psc;
		}
		#endregion-//IProvider implementation
	}
}
