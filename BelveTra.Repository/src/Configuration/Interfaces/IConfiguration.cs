/*
 * Pairs a configuration name with a GUID string; ConfigurationNameAndGuid implements it and
 * compares instances by GUID.
 */
#region Usings


#endregion
namespace BelveTra.Repository.Configuration.Interfaces
{
    public interface IConfiguration
    {
        #region Properties

        string ConfigurationName { get; set; }
        string GUID { get; set; }

        #endregion
    }
}
