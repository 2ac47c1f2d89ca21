/*
 * Declares a single read-write IsValid flag, independent of IConfiguration.
 */
#region Usings


#endregion
namespace BelveTra.Repository.Configuration
{
    public interface IXmlConfigurationValid
    {
        #region Properties

        bool IsValid { get; set; }

        #endregion
    }
}
