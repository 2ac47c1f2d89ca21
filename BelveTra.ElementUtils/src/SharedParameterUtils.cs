using Autodesk.Revit.DB;
using Ac = BelveTra.ElementUtils;
using UtilsAc = BelveTra.Utilities;
using System.Linq;
using System.Collections.Generic;
using System;
using System.IO;
using BelveTra.Revit.UnitUtilities;
using System.Security.AccessControl;
using System.Text;
using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.ElementUtils
{
  /// <summary>
  /// Routines regarding shared parameters and bindings
  /// </summary>
  public class SharedParameterUtils
  {

    /// <summary>
    /// Return representation of wrong parameter group - -1
    /// </summary>
    /// <returns>Wrong parameter group code</returns>
    public static ForgeTypeId GetInvalidParameterGroup()
    {
      return new ForgeTypeId();
    }

    /// <summary>
    /// This method will create a new shared parameter file with the name specified in the text filed, as well as the user groups. 
    /// </summary>
    /// <param name="sharedParametersFile">New shared parameters file.</param>
    public static void CreateNewSharedParametersFile(string sharedParametersFile)
    {
      if (!File.Exists(sharedParametersFile))
      {
        File.WriteAllText(sharedParametersFile, string.Empty, Encoding.Unicode);
      }
    }

    /// <summary>
    /// Get shared parameter proposition from the project
    /// </summary>
    /// <param name="document">Document to work with</param>
    /// <param name="parameterName">Parameter name to look for</param>
    /// <returns>Example parameter Parameter</returns>
    public static Parameter GetSharedParameterFromProject( Document document, string parameterName )
    {
      try
      {
        BindingMap bm = document.ParameterBindings;
        DefinitionBindingMapIterator borders = null;
        borders = bm.ForwardIterator();
        while ( borders.MoveNext() )
        {
          if ( borders.Key != null )
          {
            if ( borders.Key.Name == parameterName )
            {
        #region Collect categories information
              CategorySet cats = null;
              InstanceBinding ib = borders.Current as InstanceBinding;
              TypeBinding tb = null;
              if ( ib != null )
              {
                cats = ib.Categories;
              }
              else
              {
                tb = borders.Current as TypeBinding;
                if ( tb != null )
                {
                  cats = tb.Categories;
                }
              }
        #endregion

              if ( cats != null )
              {
                foreach ( Category c in cats )
                {
                  if ( c.AllowsBoundParameters )
                  {
                    try
                    {
                      FilteredElementCollector fec = new FilteredElementCollector( document );
                      List<Element> collected = null;
                      if ( tb == null )
                      {
                        collected = fec.WhereElementIsNotElementType().OfCategoryId( c.Id ).ToList();
                      }
                      else
                      {
                        collected = fec.WhereElementIsElementType().OfCategoryId( c.Id ).ToList();
                      }
                      if ( collected != null && collected.Count > 0 )
                      {
                        foreach ( Element e in collected )
                        {
                          Parameter param = ParameterUtilsAc.GetParameter( e, parameterName );
                          if ( param != null )
                          {
                            if ( param.IsShared )
                            {
                              return param;
                            }
                          }
                        }
                      }
                    }
                    catch { }
                  }
                }
              }
              return null;
            }
          }
        }
      }

      catch ( Exception )
      {
      }
      return null;
    }

    /// <summary>
    /// Collect existing shared parameter bindings file
    /// </summary>
    /// <param name="document">Document to work with</param>
    /// <returns>List <see cref="ParameterBindingInformation"/></returns>
    public static List<ParameterBindingInformation> CollectExistingSharedParameterBindigs( Document document )
    {
      List<ParameterBindingInformation> pbinds = new List<ParameterBindingInformation>();
      try
      {
        BindingMap bm = document.ParameterBindings;
        DefinitionBindingMapIterator borders = null;
        borders = bm.ForwardIterator();
        while ( borders.MoveNext() )
        {
          pbinds.Add( new ParameterBindingInformation( ( Binding ) borders.Current, borders.Key ) );
        }
      }
      catch ( Exception )
      {
      }

      return pbinds;
    }

    /// <summary>
    /// This method will obtain the DefinitionFile of the specified shared parameter file. 
    /// </summary>
    /// <param name="file">The name of the file.</param>
    /// <returns>Returns the DefinitionFile or null if the file is not found.</returns>
    public static DefinitionFile GetSharedParameterDefinition(string file, Document document)
    {
      DefinitionFile definitionFile = null;
      try
      {
        string sharedParamFilename = document.Application.SharedParametersFilename;
        document.Application.SharedParametersFilename = file;
        definitionFile = document.Application.OpenSharedParameterFile();
        document.Application.SharedParametersFilename = sharedParamFilename;
      }
      catch
      {
        definitionFile = null;
      }
      return definitionFile;
    }

    /// <summary>
    /// Get collection of groups from shared parameter file
    /// </summary>
    /// <param name="file">Shared parameter file full name</param>
    /// <param name="document">Any project document</param>
    /// <returns>List of Definition groups or null</returns>
    public static List<DefinitionGroup> GetSharedParametersFileGroups( string file, Document document )
    {
      DefinitionFile definitionFile = GetSharedParameterDefinition( file, document );
      if ( definitionFile != null )
      {
        return GetSharedParametersFileGroups( definitionFile );
      }
      else
        return null;
    }

    /// <summary>
    /// Get collection of groups from shared parameter file
    /// </summary>
    /// <param name="informationFile">Definition fiel ebtained in advance</param>
    /// <returns>List of Definition groups or null</returns>
    public static List<DefinitionGroup> GetSharedParametersFileGroups( DefinitionFile informationFile )
    {
      List<DefinitionGroup> collectedGroups = new List<DefinitionGroup>();
      try
      {
        if ( informationFile != null )
        {
          foreach ( DefinitionGroup dg in informationFile.Groups )
          {
            if ( dg != null && !string.IsNullOrWhiteSpace( dg.Name ) )
            {
              collectedGroups.Add( dg );
            }
          }
        }
      }
      catch { }

      return collectedGroups;
    }

    /// <summary>
    /// Collect parameter groups from shared parameter file
    /// </summary>
    /// <param name="file">Shared parameter file full name</param>
    /// <param name="document">Any project document</param>
    /// <returns>List of collected group names or empty list</returns>
    public static List<string> GetGroupsFromSharedParameterFile( string file, Document document )
    {
      List<string> groups = new List<string>();

      try
      {
        var collectedGroups = GetSharedParametersFileGroups( file, document );
        if ( collectedGroups != null && collectedGroups.Count > 0 )
        {
          collectedGroups.ForEach( dg =>
          {
            if ( dg != null && !string.IsNullOrWhiteSpace( dg.Name ) && !groups.Contains( dg.Name ) )
            {
              groups.Add( dg.Name );
            }
          } );
        }
      }
      catch { }
      return groups;
    }

    /// <summary>
    /// Creates a string representation of the shared parameter file.
    /// </summary>
    /// <param name="groups">Dictionary representing Revit user group names, where Key is an index within the file and Value is a group name</param>
    /// <param name="parameters"><see cref="SharedParameterEntry"/> collection to transform into text file content</param>
    /// <returns>Prepared file content string.</returns>
    public static string CreateSharedParametersFileContent(Dictionary<int, string> groups, List<SharedParameterEntry> parameters)
    {
      string sharedParamFileContent = string.Empty;
      if ( groups != null && groups.Count > 0 && parameters != null && parameters.Count > 0)
      {
        sharedParamFileContent = "# This is a Revit shared parameter file." + Environment.NewLine +
                                     "# Do not edit manually." + Environment.NewLine +
                                     "*META\tVERSION\tMINVERSION" + Environment.NewLine +
                                     "META\t2\t1" + Environment.NewLine +
                                     "*GROUP\tID\tNAME" + Environment.NewLine;
      

        foreach ( KeyValuePair<int, string> kvp in groups )
        {
          sharedParamFileContent += string.Format("GROUP\t{0}\t{1}" + Environment.NewLine, kvp.Key.ToString(), kvp.Value );
        }

        sharedParamFileContent = sharedParamFileContent + "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE" + Environment.NewLine;
        for ( int i = 0; i < parameters.Count; i++ )
        {
          sharedParamFileContent += string.Format( "PARAM\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}{6}", 
            parameters[ i ].Guid, parameters[ i ].Name, parameters[ i ].FormatOptionsName,
            parameters[ i ].DATACATEGORY.ToString(), parameters[ i ].GroupId.ToString(), parameters[ i ].Visible.ToString(), 
            i != parameters.Count - 1 ? Environment.NewLine : "" );
        }
      }

      return sharedParamFileContent;
    }

    /// <summary>
    /// This method will change the GUID in the shared parameters file. 
    /// </summary>
    /// <param name="guid">The new GUID</param>
    /// <param name="sharedParametersFile">The shared parameters file</param>
    /// <param name="parameterName">The parameter name to change</param>
    /// <returns>Returns true if the guid change is successful</returns>
    public static bool ChangeGuidForParameter(Guid guid, string sharedParametersFile, string parameterName)
    {
      bool noError = false;
      string fileContents = string.Empty;
      using (StreamReader reader = new StreamReader(sharedParametersFile))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          if (line.StartsWith("PARAM\t"))
          {
            string[] parameters = line.Split('\t');
            if (parameters != null && parameters.Length >= 7 && parameters[2] == parameterName)
            {
              parameters[1] = guid.ToString();
              noError = true;
              line = string.Join("\t", parameters);
            }
          }
          fileContents += line + Environment.NewLine;
        }
      }

      if (noError)
      {
        using (StreamWriter writer = new StreamWriter(sharedParametersFile, false))
        {
          writer.Write(fileContents);
        }
      }
      return noError;
    }

    /// <summary>
    /// Remove the shared parameter from an <see cref="BindingMap"/> of the <see cref="Document"/>
    /// </summary>
    /// <param name="document">Relevant project document</param>
    /// <param name="parameterName">Shared parameter name to remove</param>
    /// <param name="categoriesToRemoveFrom">Categories to remove the parameter from. Otherwise the whole binding cleared away.</param>
    /// <remarks>Passed category to remove from should be a InstanceBinding but not a TypeBinding. Otherwise it will be ignored.</remarks>
    public static void RemoveParameter( Document document, string parameterName, List<Category> categoriesToRemoveFrom = null )
    {
      if ( document != null )
      {
        try
        {
          if ( document.IsFamilyDocument )
          {
            FamilyParameter removableParameter = ParameterUtilsAc.GetParameter( document.FamilyManager, parameterName );
            if ( removableParameter != null )
            {
              document.FamilyManager.RemoveParameter( removableParameter );
            }
          }
          else
          {
            BindingMap bindingsMap = document.ParameterBindings;
            if ( categoriesToRemoveFrom != null && categoriesToRemoveFrom.Count > 0 )
            {
              RemoveSharedParameterCategories( bindingsMap, categoriesToRemoveFrom, parameterName );
            }
            else
            {
              CategorySet actualCategoriesUsedByParameter = null;
              Definition parameterDefinition = GetParametersDefinition( bindingsMap, parameterName, out actualCategoriesUsedByParameter );
              if ( parameterDefinition != null )
              {
                bool res = bindingsMap.Remove( parameterDefinition );
              }
            }
          }
        }
        catch ( Exception )
        {
        }
      }
    }

    private static void RemoveSharedParameterCategories( BindingMap bm, List<Category> categoriesToRemoveFrom, string parameterName )
    {
      try
      {
        DefinitionBindingMapIterator borders = null;
        borders = bm.ForwardIterator();
        while ( borders.MoveNext() )
        {
          if ( borders.Key != null )
          {
            if ( borders.Key.Name == parameterName )
            {
              InstanceBinding ib = borders.Current as InstanceBinding;
              TypeBinding tb = borders.Current as TypeBinding;
              if ( ib != null && ib.Categories.Size > 0 )
              {
                try
                {
                  foreach ( Category c in categoriesToRemoveFrom )
                  {
                    if ( ib.Categories.Contains( c ) )
                    {
                      ib.Categories.Erase( c );
                    }
                  }
                  if ( ib.Categories.Size == 0 )
                  {
                    bm.Remove( borders.Key );
                  }
                  else
                  {
                    bm.ReInsert( borders.Key, ib );
                  }
                }
                catch { }
                break;
              }
              else if ( tb != null && tb.Categories.Size > 0 )
              {
                try
                {
                  foreach ( Category c in categoriesToRemoveFrom )
                  {
                    if ( tb.Categories.Contains( c ) )
                    {
                      tb.Categories.Erase( c );
                    }
                  }
                  if ( tb.Categories.Size == 0 )
                  {
                    bm.Remove( borders.Key );
                  }
                  else
                  {
                    bm.ReInsert( borders.Key, tb );
                  }
                }
                catch { }
                break;
              }
            }
          }
        }
      }
      catch ( Exception )
      {
      }
    }

    /// <summary>
    /// Returns shared parameter definition by it's name from a <see cref="BindingMap"/>
    /// </summary>
    /// <param name="bm"><see cref="BindingMap"/> of a <see cref="Document"/></param>
    /// <param name="name">Parameter name to look for</param>
    /// <param name="categories">Categories of the instance binding, if any</param>
    /// <returns>The requested <see cref="Definition"/> and corresponding <see cref="CategorySet"/> if found, null otherwise</returns>
    public static Definition GetParametersDefinition(BindingMap bm, string name, out CategorySet categories)
    {
      categories = null;
      try
      {
        DefinitionBindingMapIterator borders = null;
        borders = bm.ForwardIterator();
        while (borders.MoveNext())
        {
          if (borders.Key != null)
          {
            if (borders.Key.Name == name)
            {
              InstanceBinding ib = borders.Current as InstanceBinding;
              if ( ib != null )
              {
                categories = ib.Categories;
              }
              return borders.Key;
            }
          }
        }
      }
      catch (Exception)
      {
      }
      return null;
    }

    /// <summary>
    /// Get Definitions map for the parameters from the BindingMap of the Document
    /// </summary>
    /// <param name="document">Document to get the data from</param>
    /// <returns>The map of Definitions to Binding</returns>
    public static List<Definition> GetParametersDefinitions( Document document )
    {
      BindingMap bm = document.ParameterBindings;
      try
      {
        List<Definition> ret = new List<Definition>();
        DefinitionBindingMapIterator borders = null;
        borders = bm.ForwardIterator();
        while ( borders.MoveNext() )
        {
          ret.Add( borders.Key );
        }
        return ret;
      }
      catch ( Exception )
      {
      }
      return null;
    }

    /// <summary>
    /// Get bindings and definitions data
    /// </summary>
    /// <param name="document">Document to look for parameter in</param>
    /// <param name="parameterName">Parameter name to search for</param>
    /// <param name="binding">Binging referenced to the parameter</param>
    /// <param name="definition">Parameter definition</param>
    public static void GetDefinitionBindingData(Document document, string parameterName, out Binding binding, out Definition definition)
    {
      binding = null;
      definition = null;
      DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
      while (iterator.MoveNext())
      {
        var b = ( Binding ) iterator.Current;
        var d = iterator.Key;
        var name = d.Name;
        if (name == parameterName)
        {
          binding = b;
          definition = d;
          break;
        }
      }
    }

    /// <summary>
    /// Find a definition with Definition groups of a DefinitionFile
    /// </summary>
    /// <param name="informationFile">File to look for a definition</param>
    /// <param name="parameterName">Parameter name to look for</param>
    /// <returns>Definition corresponding the data type if it is found</returns>
    public static Definition LookUpForDefinitionInInformationFile( DefinitionFile informationFile, string parameterName, ForgeTypeId parameterType = null )
    {
      if ( parameterType == null )
      {
        parameterType = new ForgeTypeId();
      }
      Definition requestedDefinition = null;
      try
      {
        if ( informationFile != null && informationFile.Groups != null && informationFile.Groups.Count() > 0 )
        {
          DefinitionGroups dgs = informationFile.Groups;
          foreach ( DefinitionGroup dg in dgs )
          {
            if ( dg != null && dg.Definitions != null && dg.Definitions.Size > 0 )
            {
              foreach ( Definition inFileDefinition in dg.Definitions )
              {
                if ( inFileDefinition != null && inFileDefinition.Name == parameterName )
                {
                  if ( parameterType != null && !parameterType.Empty() && inFileDefinition.GetDataType() != parameterType )
                  {
                    continue;
                  }
                  requestedDefinition = inFileDefinition;
                  break;
                }
              }
              if ( requestedDefinition != null )
              {
                break;
              }
            }
          }
        }
      }
      catch { }

      return requestedDefinition;
    }

    /// <summary>
    /// Look up for a <see cref="DefinitionGroup"/> with the <paramref name="groupName"/> in the <paramref name="informationFile"/> Definition file. 
    /// If it's not there it will be created.
    /// </summary>
    /// <param name="informationFile">The file, where to look for the group</param>
    /// <param name="groupName">The requested group name</param>
    /// <returns>The definition group with the <paramref name="groupName"/> name</returns>
    public static DefinitionGroup GetOrCreateGroupDefinition( DefinitionFile informationFile, string groupName )
    {
      DefinitionGroup toReturn = informationFile.Groups[ groupName ];
      if ( toReturn == null )
      {
        informationFile.Groups.Create( groupName );
        toReturn = informationFile.Groups[ groupName ];
      }

      return toReturn;
    }

  }
}
