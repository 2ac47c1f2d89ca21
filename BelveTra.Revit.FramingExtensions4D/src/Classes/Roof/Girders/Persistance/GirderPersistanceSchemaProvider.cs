namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Persistance {
	using BelveTra.Common.ValueProviders.Interfaces;
	using BelveTra.ElementUtils.PersistanceUtils;
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
	using System;

	/// <summary>
	/// The girder schema guid must stay different from the roof schema, or girder and roof data
	/// would overwrite each other. Changing it orphans data already saved.
	/// </summary>
	public class GirderPersistanceSchemaProvider : IProvider<GeneralElementSchema<GirderInsertionInfo>> {
		public GeneralElementSchema<GirderInsertionInfo> Provide() {
			//Use different bew application defined guid here to NOT cross persistance in roofs and in girders
			//this guid is for girder!
			return new GeneralElementSchema<GirderInsertionInfo>(
				new Guid("CA067173-E2E5-497D-BD78-302D8C7786C2"),
				"Tools4Revit_Inserted_Girder_Info_Schema",
				"Entity for persisting insertion information",
				"GirderInsertionInformation");
		}
	}
}
