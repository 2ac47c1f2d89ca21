/*
 * Reads Revit elements of class T from the document the provider returns on each call, either all
 * of them or one by its integer element id.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.ElementRepositories
{
    public class DocumentRepository<T> :
        IGetRepositoryWithId<T> where T : class
    {
        IProvider<Document> _documentProvider;

        public DocumentRepository(IProvider<Document> documentProvider)
        {
            _documentProvider = documentProvider;
        }

        public List<T> Get()
        {
            FilteredElementCollector collector = new FilteredElementCollector(_documentProvider.Provide());
            return collector.OfClass(typeof(T)).Cast<T>().ToList();
        }

        public Maybe<T> Get(string id)
        {
            // The id must be an integer string, since int.Parse throws otherwise.
            return Maybe<T>.Some(_documentProvider.Provide().GetElement(new ElementId(int.Parse(id))) as T);

        }
    }
}
