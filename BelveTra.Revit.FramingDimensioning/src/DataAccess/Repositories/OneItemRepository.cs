/*
 * Narrows an existing repository to one fixed id. Get() and Delete act only on that id, while
 * Get(id) and Save pass straight through to the wrapped repository without any restriction. Get()
 * returns an empty list when the wrapped repository has no item for the id, otherwise a list with
 * that one item.
 */
using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class OneItemRepository<T> : BusinessLogic.DataRepositories.IRepository<T>
    {

        private BusinessLogic.DataRepositories.IRepository<T> _mainRepository;
        private string _id;

        public OneItemRepository(BusinessLogic.DataRepositories.IRepository<T> mainRepository, string id)
        {
            _mainRepository = mainRepository;
            _id = id;
        }
        public void Delete(object id)
        {
            // The comparison uses object.Equals, so an id of another type never matches the stored
            // string, and any non-matching id is ignored without error.
            if (!object.Equals(id, _id))
            {
                return;
            }
            _mainRepository.Delete(id);
        }

        public List<T> Get()
        {
            var result = new List<T>();
            _mainRepository.Get(_id).Do(item =>
            {
                result.Add(item);
            });
            return result;
        }
        public Maybe<T> Get(string id) => _mainRepository.Get(id);

        public void Save(T obj) => _mainRepository.Save(obj);
    }
}
