/*
 * Declares a factory that produces a T from one helper value, such as a path string.
 */
#region Usings


#endregion
namespace BelveTra.Repository.Data.Factory.Interfaces
{
    public interface IFactory<T, THelper>
    {
        #region Methods

        T Construct(THelper helper);

        #endregion
    }
}
