/*
 * Holds the identity (family name, type name, UID) and the size (Width, Depth) of a type, copied
 * from a CommonTypeInfoBase, from a SerializedType or from plain values. The two IsEqaulTo
 * overloads test only identity against either source kind.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig {
	public class OriginalTypeInfoNotFoundInCurrentProject {
		public string TypeName {
			get;
			set;
		}

		/// <summary>
		/// With only a getter, this can be assigned only in the constructors, unlike the other
		/// properties.
		/// </summary>
		public string TypeFamilyName { get; }

		public string TypeUID {
			get;
			set;
		}

		public double Width {
			get;
			set;
		}

		public double Depth {
			get;
			set;
		}

		/// <summary>
		/// Values are copied once, so later changes to the source's properties are not seen here.
		/// </summary>
		public OriginalTypeInfoNotFoundInCurrentProject( CommonTypeInfoBase commonTypeInfo) {
			TypeName = commonTypeInfo.TypeName;
			TypeFamilyName = commonTypeInfo.TypeFamilyName;
			TypeUID = commonTypeInfo.TypeUID;
			Width = commonTypeInfo.Width;
			Depth = commonTypeInfo.Depth;
		}

		public OriginalTypeInfoNotFoundInCurrentProject( OpeningModel.Configurations.LayeredTypes.SerializedType commonTypeInfo ) {
			TypeName = commonTypeInfo.TypeName;
			TypeFamilyName = commonTypeInfo.TypeFamilyName;
			TypeUID = commonTypeInfo.TypeUID;
			Width = commonTypeInfo.Width;
			Depth = commonTypeInfo.Depth;
		}

		/// <summary>
		/// The family name comes before the type name in this parameter list.
		/// </summary>
		public OriginalTypeInfoNotFoundInCurrentProject( string typeFamilyName, string typeName, string typeUid, double width, double depth ) {
			TypeFamilyName = typeFamilyName;
			TypeName = typeName;
			TypeUID = typeUid;
			Width = width;
			Depth = depth;
		}

		/// <summary>
		/// Width and Depth are ignored, so the same identity with a different size still counts as
		/// equal. The string comparisons are case-sensitive, and null returns false.
		/// </summary>
		public bool IsEqaulTo( CommonTypeInfoBase commonTypeInfo ) {
			if ( commonTypeInfo != null )
				return commonTypeInfo.TypeName == TypeName
						&& commonTypeInfo.TypeFamilyName == TypeFamilyName
						&& commonTypeInfo.TypeUID == TypeUID;
			else
				return false;
		}

		public bool IsEqaulTo( OpeningModel.Configurations.LayeredTypes.SerializedType commonTypeInfo ) {
			if ( commonTypeInfo != null )
				return commonTypeInfo.TypeName == TypeName
						&& commonTypeInfo.TypeFamilyName == TypeFamilyName
						&& commonTypeInfo.TypeUID == TypeUID;
			else
				return false;
		}

	}
}
