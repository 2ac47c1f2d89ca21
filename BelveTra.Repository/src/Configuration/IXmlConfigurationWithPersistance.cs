/*
 * Declares Persist with an optional name that defaults to "" and a bool result; T is constrained
 * but appears in no member.
 */
#region Usings


#endregion
namespace BelveTra.Repository.Configuration
{
    public interface IXmlConfigurationWithPersistance<T> where T : IXmlConfiguration
    {
        #region Methods

        bool Persist(string name = "");

        #endregion
    }
}
