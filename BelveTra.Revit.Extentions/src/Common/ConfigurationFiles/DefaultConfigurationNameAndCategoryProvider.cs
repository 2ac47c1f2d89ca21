/*
 * Holds a configuration name, category name and group name stored as XML in a file inside a given
 * directory, under a file name shared by all instances. GetDefaultConfigInfo reads that file
 * through ApplicationData and falls back to a fresh instance with empty names. Persist writes the
 * current values back. Changing the static FileName changes where both reading and writing go.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Utilities.AppDomainUtils;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.Common.ConfigurationFiles
{
  public class DefaultConfigurationNameAndCategoryProvider
  {
    string _fullPath;

    private static string _fileName = "_Default_Configuration.xml";
    public static string FileName { get { return _fileName; } set { _fileName = value; } }
    public string ConfigurationName { get; set; } = "";
    public string CategoryName { get; set; } = "";
    public string GroupName { get; set; } = "";
    public DefaultConfigurationNameAndCategoryProvider() { }

    public DefaultConfigurationNameAndCategoryProvider(string path)
    {
      _fullPath = System.IO.Path.Combine(path, _fileName);
    }

    public void Persist(string path)
    {
      try
      {
        // Any exception while writing is swallowed, so the caller gets no sign of whether the file
        // was saved.
        ApplicationData.SerializeXmlWithPath(this, path + "\\" + _fileName);
      }
      catch
      {

      }
    }

    public static DefaultConfigurationNameAndCategoryProvider GetDefaultConfigInfo(string path)
    {
      try
      {
        var fullpath = System.IO.Path.Combine(path, _fileName);
        var result = ApplicationData.DeserializeXmlFromPath(typeof(DefaultConfigurationNameAndCategoryProvider), fullpath, false) as DefaultConfigurationNameAndCategoryProvider;

        if (result != null)
        {
          // The path is recorded here because deserialization builds the object without going
          // through the path constructor.
          result._fullPath = fullpath;

          return result;
        }
      }
      catch
      {

      }
      // Reached when the file is missing, unreadable or not of this type, and the new instance
      // still gets the combined path.
      return new DefaultConfigurationNameAndCategoryProvider(path);
    }
  }
}
