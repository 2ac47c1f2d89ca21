/*
 * Holds one node of a code tree: identifiers, code, description, a Revit parameter Definition and
 * an IFDGUID, linked upward through Parent and downward through Childs.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.UniformatClasificationReader
{
	public class CCSSEntry
	{
		public string GUID;
		public string ID;
		public string Code;
		public string Description;
		public Definition definition;
		public string IFDGUID;
		public List<CCSSEntry> Childs;
		public CCSSEntry Parent;

		public CCSSEntry(string guid, string id, string code, string description, Definition definition, CCSSEntry parent)
		{
			this.GUID = guid;
			this.ID = id;
			this.Code = code;
			this.Description = description;
			this.definition = definition;
			this.Parent = parent;
			// The constructor does not add this node to the parent's Childs, so callers must link
			// both directions.
			this.Childs = new List<CCSSEntry>();
		}
	}
}
