/*
 * Registers four text shared parameters on the view and sheet categories, using a shared parameter
 * file in the component library folder, then puts the application's shared parameter file setting
 * back. The definitions are built first and then passed with the file path to
 * SharedParameters.CreateSharedParametersNew under the group "Assembly Views". Any exception from
 * the whole process is swallowed, so if it fails the document lacks the parameters and the caller
 * is not told.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils
{
    public class AssemblyViewSharedParameters
    {
        /// <summary>
        /// Создаю общие параметры Assembly View Type, AssemblyDimensions, AssemblyTags, AssemblyViewInfo
        /// для видов и листов. После создания восстанавливает прежний путь к файлу общих параметров
        /// </summary>
        public static void Create(Document doc)
        {
            try
            {
                var paramTypeName = "Assembly View Type";

                // Both categories go into one set, so each parameter below is bound to views and
                // sheets alike.
                var catSet = new CategorySet();
                catSet.Insert(doc.Settings.Categories[BuiltInCategory.OST_Views]);
                catSet.Insert(doc.Settings.Categories[BuiltInCategory.OST_Sheets]);

                // Each key repeats its definition's name, and the helper receives the whole map in
                // one call.
                var definitions = new Dictionary<string, SharedParameters.Definition>();
                definitions[paramTypeName] = new SharedParameters.Definition(paramTypeName, SpecTypeId.String.Text, catSet, GroupTypeId.IdentityData, false, false);
                definitions["AssemblyDimensions"] = new SharedParameters.Definition("AssemblyDimensions", SpecTypeId.String.Text, catSet, GroupTypeId.IdentityData, false, false);
                definitions["AssemblyTags"] = new SharedParameters.Definition("AssemblyTags", SpecTypeId.String.Text, catSet, GroupTypeId.IdentityData, false, false);
                definitions["AssemblyViewInfo"] = new SharedParameters.Definition("AssemblyViewInfo", SpecTypeId.String.Text, catSet, GroupTypeId.IdentityData, false, false);

                var imperialSharedParameterPath = ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial();
                var sharedParameterPath = Path.Combine(imperialSharedParameterPath, "WallFrameSharedParameters.txt");
                // This is read before the helper call, so the finally block can return the setting
                // to its earlier value even if the helper changes it.
                var oldSharedParameterPath = doc.Application.SharedParametersFilename;
                try
                {
                    SharedParameters.CreateSharedParametersNew(
                        doc, sharedParameterPath, "Assembly Views", definitions, false, false, true, false, false, false);
                }
                finally
                {
                    // This restores the user's file, even if the call above throws.
                    doc.Application.SharedParametersFilename = oldSharedParameterPath;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
