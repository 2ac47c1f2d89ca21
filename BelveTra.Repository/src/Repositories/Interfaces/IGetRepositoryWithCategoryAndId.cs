/*
 * Declares the same three members as IGetRepositoryWithCategory, but Get() is declared directly,
 * so neither interface implies the other.
 */
#region Usings

using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Common;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IGetRepositoryWithCategoryAndId<T> : IGetRepositoryWithId<T>
    {
        #region Methods
        List<T> GetForCatagory(int categoryId);

        List<T> Get();
        #endregion

    }
}
