/*
 * Records which configuration and which group are the default by storing this object as an XML
 * file named FileName inside a given folder. GetDefaultConfigInfo reads that file for a folder, or
 * returns a blank instance aimed at it. GetDefaultConfig re-reads the file this instance points
 * at, and Persist writes the current values back; all three catch their exceptions. The target
 * path is kept in the private _fullPath and is set again after every read, so a loaded instance
 * can be edited and persisted to the same file.
 */
#region Usings

using BelveTra.Utilities;

using BelveTra.Utilities.AppDomainUtils;
using System.IO;
using System.Xml.Serialization;

#endregion
namespace BelveTra.Repository.Configuration
{
    public class DefaultConfigurationNameProvider
    {
        #region Constructors
        public DefaultConfigurationNameProvider()
        {
        }

        public DefaultConfigurationNameProvider(string path)
        {
            _fullPath = Path.Combine(path, FileName);
        }
        #endregion

        #region Static Properties

        /// <summary>
        /// Static and settable, so changing it affects every later constructor and
        /// GetDefaultConfigInfo call, but not instances that already hold a _fullPath.
        /// </summary>
        static string _fileName = "_Default_Configuration.xml";
        public static string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Folder joined with FileName. The parameterless constructor leaves it null, so only
        /// instances given a path, or returned by the loaders from such an instance, have a persist
        /// target.
        /// </summary>
        string _fullPath;

        private string _ConfigurationName = "";
        public string ConfigurationName
        {
            get { return _ConfigurationName; }
            set { _ConfigurationName = value;}
        }

        /// <summary>
        /// Name of the configuration group chosen with the default configuration (smart details).
        /// </summary>
        public string GroupName { get; set; } = "";


        #endregion

        #region Methods
        /// <summary>
        /// Gives no signal on failure: any exception from writing is caught and dropped, so callers
        /// cannot tell whether the file changed.
        /// </summary>
        public void Persist()
        {
            try
            {
                ApplicationData.SerializeXmlWithPath(this, _fullPath);
            }
            catch { }
        }

        public static DefaultConfigurationNameProvider GetDefaultConfigInfo(string path)
        {
            try
            {
                string fullPath = Path.Combine(path, FileName);
                DefaultConfigurationNameProvider res = ApplicationData.DeserializeXmlFromPath(typeof(DefaultConfigurationNameProvider), fullPath) as DefaultConfigurationNameProvider;
                if (res != null)
                {
                    // Set after loading so that the returned object persists back to the file it
                    // came from.
                    res._fullPath = fullPath;
                    return res;
                }
            }
            catch
            { }

            // A missing or unreadable file yields an instance with empty ConfigurationName and
            // GroupName aimed at that same file path.
            return new DefaultConfigurationNameProvider(path);
        }
        public DefaultConfigurationNameProvider GetDefaultConfig()
        {
            try
            {
                DefaultConfigurationNameProvider res = ApplicationData.DeserializeXmlFromPath(typeof(DefaultConfigurationNameProvider), this._fullPath) as DefaultConfigurationNameProvider;
                if (res != null)
                {
                    res._fullPath = this._fullPath;
                    return res;
                }
            }
            catch
            { }

            // Falls back to a blank instance that shares this instance's path, rather than
            // returning null.
            return new DefaultConfigurationNameProvider() { _fullPath = this._fullPath };
        }

        #endregion

    }
}
