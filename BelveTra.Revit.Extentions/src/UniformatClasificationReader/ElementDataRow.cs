/*
 * Pairs one Revit element with a DataRow; the parameterless constructor leaves both null.
 */
using Autodesk.Revit.DB;
using System.Data;

namespace BelveTra.Revit.Extentions.UniformatClasificationReader
{
	public class ElementDataRow
	{
		public Element element;
		public DataRow dataRow;

		public ElementDataRow()
		{
		}

		public ElementDataRow(Element element, DataRow row)
		{
			this.element = element;
			dataRow = row;
		}
	}
}
