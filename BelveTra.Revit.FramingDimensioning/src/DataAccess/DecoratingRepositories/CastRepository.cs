/*
 * Decorators over read-only repositories. CastRepository and CastRepositoryWithCategory turn each
 * item of an inner repository into another type through a supplied function, optionally dropping
 * items first. FilterableRepository hides items that fail a predicate without changing their type.
 * Every call is forwarded to the inner repository, so nothing is cached and results reflect its
 * current state.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.DecoratingRepositories
{
    public class CastRepository<T, TCast> : IGetRepositoryWithMaybe<TCast>
        where TCast : class
    {
        IGetRepositoryWithMaybe<T> _repository;
        readonly Func<T, TCast> _caster;
        readonly Func<T, bool> _filter;

        /// <summary>
        /// Without a filter, every item passes.
        /// </summary>
        public CastRepository(IGetRepositoryWithMaybe<T> repository, Func<T, TCast> caster) :
            this(repository, caster, t => true)
        { }

        public CastRepository(IGetRepositoryWithMaybe<T> repository, Func<T, TCast> caster, Func<T, bool> filter)
        {
            _repository = repository;
            _caster = caster;
            _filter = filter;
        }

        public List<TCast> Get()
        {
            // The filter runs on the source items before the cast, so it can test members that the
            // cast type lacks.
            return _repository.Get().Where(_filter).Select(i => _caster.Invoke(i)).ToList();
        }

        public Maybe<TCast> Get(string id)
        {
            var item = _repository.Get(id);
            Maybe<TCast> result = Maybe<TCast>.None();
            // A single lookup applies only the caster. A missing item stays None, and the filter
            // is not consulted here.
            item.Do(i => result = Maybe<TCast>.Some(_caster.Invoke(i)));
            return result;
        }
    }

    public class CastRepositoryWithCategory<T, TCast> : IGetRepositoryWithCategoryAndId<TCast>
        where TCast : class
    {
        IGetRepositoryWithCategoryAndId<T> _repository;
        readonly Func<T, TCast> _caster;
        readonly Func<T, bool> _filter;

        public CastRepositoryWithCategory(IGetRepositoryWithCategoryAndId<T> repository, Func<T, TCast> caster) :
            this(repository, caster, t => true)
        { }

        public CastRepositoryWithCategory(IGetRepositoryWithCategoryAndId<T> repository, Func<T, TCast> caster, Func<T, bool> filter)
        {
            _repository = repository;
            _caster = caster;
            _filter = filter;
        }

        public List<TCast> Get()
        {
            return _repository.Get().Where(_filter).Select(i => _caster.Invoke(i)).ToList();
        }

        public Maybe<TCast> Get(string id)
        {
            var item = _repository.Get(id);
            Maybe<TCast> result = Maybe<TCast>.None();
            item.Do(i => result = Maybe<TCast>.Some(_caster.Invoke(i)));
            return result;
        }

        /// <summary>
        /// Same filter-then-cast order as Get, applied to the inner repository's result for one
        /// category id.
        /// </summary>
        public List<TCast> GetForCatagory(int categoryId)
        {
            return _repository.GetForCatagory(categoryId).Where(_filter).Select(i => _caster.Invoke(i)).ToList();
        }
    }

    public class FilterableRepository<T> : IGetRepositoryWithMaybe<T>
    {
        Func<T, bool> _allower;
        IGetRepositoryWithMaybe<T> _repository;

        public FilterableRepository(IGetRepositoryWithMaybe<T> repository, Func<T, bool> allower)
        {
            _repository = repository;
            _allower = allower;
        }

        public List<T> Get()
        {
            return _repository.Get().Where(i => _allower.Invoke(i)).ToList();
        }

        public Maybe<T> Get(string id)
        {
            var item = _repository.Get(id);

            Maybe<T> result = Maybe<T>.None();

            item.Do(i =>
            {
                // An item that fails the predicate is reported as None, so a lookup by id cannot
                // return what Get would leave out.
                result = _allower.Invoke(i) ? item : Maybe<T>.None();
            });

            return result;
        }
    }
}
