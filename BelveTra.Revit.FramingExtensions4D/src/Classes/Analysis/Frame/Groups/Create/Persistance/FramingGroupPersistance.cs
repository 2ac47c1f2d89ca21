/*
 * Stores a FrameGroupInfo record on Revit elements through an extended-data schema, so a group can
 * later be recognised as the original one of its type. FrameGroupInfoProvider reads and writes the
 * record using the schema that FrameGroupInfoSchemaProvider defines.
 */
using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance {
	class FramingGroupPersistance {
	}

	public class FrameGroupInfo {
		public FrameGroupInfo() { 

		}

		public FrameGroupInfo(Group originalGroup) : this(originalGroup.Id.ToString()) {

		}
		public FrameGroupInfo(string originalGroupId) {
			OriginalGroupId = originalGroupId;
		}

		/// <summary>
		/// String form of the original group's ElementId; GetOriginalGroup parses it back as an
		/// int.
		/// </summary>
		public string OriginalGroupId;

		public bool IsOriginalGroup(Group g) {
			if (g != null) {
				return g.Id.ToString() == OriginalGroupId;
			}
			return false;
		}

		/// <summary>
		/// Returns null for a null document, for an id that does not parse as an int, or for an
		/// element that is not a Group.
		/// </summary>
		public Group GetOriginalGroup(Document doc) {
			try {
				return doc?.GetElement(new ElementId(int.Parse(this.OriginalGroupId))) as Group;
			}
			catch {
			}
			return null;
		}
	}

	public class FrameGroupInfoSchemaProvider : IProvider<GeneralElementSchema<FrameGroupInfo>> {
		public GeneralElementSchema<FrameGroupInfo> Provide() {
			return new GeneralElementSchema<FrameGroupInfo>(new Guid("0B793FFF-9E69-4D92-83B1-6FD5BC71D1C7"), "Tools4Revit_Framing_Group_Schema", "Entity for grouped frame host tracking", "GroupInfo");
		}
	}

	public class FrameGroupInfoProvider : InfoFromExtendedDataSchemaProvider<FrameGroupInfo>, IValueSetter<Element, FrameGroupInfo> {
		public FrameGroupInfoProvider()
			: base(new FrameGroupInfoSchemaProvider()) {

		}
		/// <summary>
		/// Always reports true; when no schema provider is set, nothing is saved.
		/// </summary>
		public bool SetValue(Element element, FrameGroupInfo info) {
			this.PersistanceSchemaProvider?.Provide().SaveInfo(element, info);
			return true;
		}

		public bool ClearPersistedData(Element element) {
			this.PersistanceSchemaProvider?.Provide().DeleteAllFrom(element);
			return true;
		}
	}


}
