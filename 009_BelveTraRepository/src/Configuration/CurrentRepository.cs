#region Usings
using System.Xml.Serialization;
#endregion

namespace BelveTra.Repository.Configuration
{
    /// <summary>
    /// These properties hide the ones inherited from the base class.
    /// </summary>
    public class CurrentRepository : ConfigurationNameAndGuid
    {
        #region Properties

        public string ConfigurationName { get; set; }
        public string GUID { get; set; }

        #endregion
    }
}
