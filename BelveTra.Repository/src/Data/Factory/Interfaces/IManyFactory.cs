/*
 * Declares a factory that produces a sequence of T from one helper value.
 */
#region Usings

using System.Collections.Generic;

#endregion
namespace BelveTra.Repository.Data.Factory.Interfaces
{
    public interface IManyFactory<T, THelper>
    {
        #region Methods

        IEnumerable<T> Construct(THelper helper);

        #endregion
    }
}
