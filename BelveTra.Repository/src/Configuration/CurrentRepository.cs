/*
 * Declares a subclass that adds no members of its own to ConfigurationNameAndGuid.
 */
#region Usings
using System.Xml.Serialization;
#endregion

namespace BelveTra.Repository.Configuration
{
    public class CurrentRepository : ConfigurationNameAndGuid
    {
        #region Properties


        #endregion
    }
}
