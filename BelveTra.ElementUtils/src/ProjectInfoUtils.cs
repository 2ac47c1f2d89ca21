using Autodesk.Revit.DB;
using Ac = BelveTra.ElementUtils;
using UtilsAc = BelveTra.Utilities;
using System.Linq;
using System;
using BelveTra.Geometry;
using BelveTra.CollectionExtensions;
using Autodesk.Revit.DB.Mechanical;

namespace BelveTra.ElementUtils
{
  /// <summary>
  /// Management of project information
  /// </summary>
  public class ProjectInfoUtils
  {
    /// <summary>
    /// Project name from project information
    /// </summary>
    /// <param name="document">Document to obtain data from</param>
    /// <returns>Empty string or project name from ProjectInformation</returns>
    public static string GetProjectInformationName( Document document )
    {
      try
      {
        // A null document throws here and is caught, giving the empty string.
        if ( document.ProjectInformation != null )
        {
          return document.ProjectInformation.Name;
        }
      }
      catch ( Exception )
      {
      }

      return "";
    }

    /// <summary>
    /// Project number from project information
    /// </summary>
    /// <param name="document">Document to obtain data from</param>
    /// <returns>Empty string or project number from ProjectInformation</returns>
    public static string GetProjectNumber( Document document )
    {
      // Unlike the name getter this has no try block; the null-conditional operator covers only a
      // null document.
      if ( document?.ProjectInformation != null )
      {
        return document.ProjectInformation.Number;
      }

      return "";
    }

    /// <summary>
    /// Project name or title
    /// </summary>
    /// <param name="document">Document to obtain data from</param>
    /// <returns>Empty string or project name/title from ProjectInformation and document</returns>
    public static string GetProjectNameOrTitle( Document document )
    {
      string returnString = GetProjectInformationName( document );
      // Falls back to the title when the project name is blank or whitespace.
      if ( string.IsNullOrWhiteSpace( returnString ) && document != null )
      {
        // Only the lowercase ".rvt" text is stripped, from any position in the title; for example
        // "Tower.rvt" becomes "Tower".
        returnString = document.Title.Replace( ".rvt", "" );
      }

      // A whitespace-only result is normalized to the empty string, so callers need only check for
      // empty.
      if ( string.IsNullOrWhiteSpace( returnString ) )
      {
        returnString = "";
      }

      return returnString;
    }
  }
}
