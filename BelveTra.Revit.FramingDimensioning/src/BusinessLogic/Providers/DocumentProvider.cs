/*
 * Hands back the Revit document given at construction, unchanged, to code that asks for it through
 * the provider interface.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
	public class DocumentProvider : IProvider<Document>
	{
		private Document _document;

		public DocumentProvider(Document document)
		{
			_document = document;
		}

		public Document Provide()
		{
			return _document;
		}
	}
}
