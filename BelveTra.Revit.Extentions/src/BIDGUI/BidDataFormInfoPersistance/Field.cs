/*
 * A catalogue entry. Name is the key stored in selections, Caption is header text, mlCode is a
 * localization key, and GroupCollection lists group names.
 */
using BelveTra.Global;

using Ac.Mui;

using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
	public class Field
	{
		public string Name;

		public string Caption;

		public string mlCode;

		public string Group;

		public List<string> GroupCollection;
		public List<FieldOrderParameter> fieldOrderIndex = new List<FieldOrderParameter>();
	}
}
