/*
 * Keeps a list of GUID strings for a directory and stores it as XML under a fixed file name there.
 * GetFromDirectory loads the list when the file exists and otherwise, or on any error, returns an
 * empty list. Pesist writes the list back and ignores errors.
 */
using BelveTra.Utilities.AppDomainUtils;
using System.Collections.Generic;
using System.IO;

namespace BelveTra.Revit.Extentions.Common.ConfigurationFiles
{
  public class ExistingConfigurationsInDir
  {
    /// <summary>
    /// Despite the .txt extension, ApplicationData reads and writes this file as serialized XML.
    /// </summary>
    public static string FileName = "_CopiedConfigs.txt";

    public List<string> ConfigurationsGUIDS { get => _configurationsGUIDS; set => _configurationsGUIDS = value; }
    private List<string> _configurationsGUIDS = new List<string>();

    public ExistingConfigurationsInDir() { }

    public static ExistingConfigurationsInDir GetFromDirectory(string fullPathToDirectory)
    {
      try
      {
        string fullPathToFile = Path.Combine(fullPathToDirectory, FileName);
        if (File.Exists(fullPathToFile))
        {
          var obj = ApplicationData.DeserializeXmlFromPath(typeof(ExistingConfigurationsInDir), fullPathToFile, false) as ExistingConfigurationsInDir;
          if (obj != null)
          {
            return obj;
          }
        }
      }
      catch { }

      // Both "no file" and "bad file" give the same empty result, so callers cannot tell them
      // apart.
      return new ExistingConfigurationsInDir();
    }

    public void Pesist(string fullPathToDirectory)
    {
      try
      {
        string fullPathToFile = Path.Combine(fullPathToDirectory, FileName);
        ApplicationData.SerializeXmlWithPath(this, fullPathToFile);
      }
      catch { }
    }
  }
}
