/*
 * Extends the name-and-GUID contract of IConfiguration with a read-write IsPedefinedConfig flag.
 */
#region Usings

using BelveTra.Repository.Configuration.Interfaces;

#endregion
namespace BelveTra.Repository.Configuration
{
    public interface IXmlConfiguration : IConfiguration
    {
        #region Properties

        bool IsPedefinedConfig { get; set; }

        #endregion
    }
}
