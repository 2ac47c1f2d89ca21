/*
 * Looks up the document's own category for a built-in category and returns its display name, or
 * null when the document's category settings hold no such category.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
	public class BuiltInCategoryNameProvider : IValueProvider<BuiltInCategory, string>
	{
		private Document _document;
		public BuiltInCategoryNameProvider(Document document)
		{
			_document = document;
		}
		
		public string Provide(BuiltInCategory category)
		{
			var categoryId = new ElementId(category);
			var revitCategory = _document.Settings.Categories[category];
			if (revitCategory == null)
			{
				return null;
			}

			return revitCategory.Name;
		}
	}
}
