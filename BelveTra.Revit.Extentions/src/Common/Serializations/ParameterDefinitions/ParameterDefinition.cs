/*
 * Describes one parameter read from the definitions XML: its name, categories, type, group and
 * flags. It can also look at a document to tell whether a parameter with that name already on
 * elements of those categories is a shared parameter or a project parameter.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

using Microsoft.VisualBasic;

using static BelveTra.ElementUtils.ParameterUtilsAc;

namespace BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions
{
	public class ParameterDefinition
	{
		public bool IsReadOnly;
		public string Name;
		public List<Category> Categories;
		public string Value;
		public ForgeTypeId ValueDUT = new ForgeTypeId();

		public bool CheckValue;

		public ForgeTypeId ParameterType = new ForgeTypeId();
		public ForgeTypeId ParameterGroup = new ForgeTypeId();

		public bool InstanceParameter;
		public bool Visible;

		/// <summary>
		/// Walks the non-type elements of each listed category in order and stops at the first
		/// element that carries a parameter called Name. It returns False when that parameter is
		/// shared and True otherwise. It returns UseDefault when no element of any listed category
		/// has it, including when those categories hold no elements.
		/// </summary>
		public TriState IsProjectParameter(Document document, string name)
		{
			foreach (Category category in Categories)
			{
				FilteredElementCollector collector = new FilteredElementCollector(document);
				collector.OfCategory(category.Id).WhereElementIsNotElementType();
				foreach (Element curElement in collector)
				{
					Parameter curParameter = curElement.GetParameter(Name);
					if (curParameter != null)
					{
						if (curParameter.IsShared) return TriState.False;
						return TriState.True;
					}
				}
			}

			return TriState.UseDefault;
		}
	}
}
