/*
 * Declares a factory that produces a T from no input.
 */
#region Usings


#endregion
namespace BelveTra.Repository.Data.Factory.Interfaces
{
    public interface IFactory<T>
    {
        #region Methods

        T Construct();

        #endregion
    }
}
