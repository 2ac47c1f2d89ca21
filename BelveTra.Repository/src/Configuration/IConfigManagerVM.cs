/*
 * Declares a generic contract whose GetCurentConfigVM yields a T and whose SaveAndSetDefaultConfig
 * reports its outcome as a bool.
 */
#region Usings

using BelveTra.Repository.Repositories;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Repository.Configuration;

#endregion
namespace BelveTra.Repository.Configuration
{
    public interface IConfigManagerVM<T>
    {
        #region Methods

        T GetCurentConfigVM();

        bool SaveAndSetDefaultConfig();

        #endregion
    }
}
