/*
 * Adds GetForCatagory, taking an int category id, to the list Get and the id lookup;
 * IGetRepositoryWithMaybe already inherits IGetRepositoryWithId.
 */
#region Usings

using System.Collections.Generic;

#endregion
namespace BelveTra.Repository.Repositories.Interfaces
{
    public interface IGetRepositoryWithCategory<T> : IGetRepositoryWithMaybe<T>, IGetRepositoryWithId<T>
    {
        #region Methods

        List<T> GetForCatagory(int categoryId);

        #endregion
    }
}
