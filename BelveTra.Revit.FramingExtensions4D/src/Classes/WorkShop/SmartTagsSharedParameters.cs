/*
 * Adds a text shared parameter named SmartViewTags to a document, bound to the Views category
 * under Identity Data, by way of a temporary shared-parameters file in the component library
 * folder. The application's shared-parameters file setting is saved beforehand and restored
 * afterwards. Any exception is swallowed, so the caller never sees a failure.
 */
using BelveTra.Revit.Extentions.Utilities;
using Definition = BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class SmartTagsSharedParameters
    {
        public static void Create(Autodesk.Revit.DB.Document doc)
        {
            try
            {
                CategorySet categoryBinding = new Autodesk.Revit.DB.CategorySet();
          
                // Only the Views category is bound, so the parameter appears on views and not on
                // other elements.
                categoryBinding.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views));

                Dictionary<string, Definition> definitions = new Dictionary<string, Definition>();

                definitions["SmartViewTags"] = new Definition("SmartViewTags", SpecTypeId.String.Text, categoryBinding, 
                    GroupTypeId.IdentityData, false, false);

                var workFolder = ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial();
                // The folder is created if absent, so the file path passed below lies in an
                // existing folder.
                if (!Directory.Exists(workFolder))
                {
                    Directory.CreateDirectory(workFolder);
                }

                string tmpSpFilepath = Path.Combine(workFolder, "SmartTagsSharedParameters.txt");

                //remember current shared parameters file
                var spFileNameOriginal = doc.Application.SharedParametersFilename;

                try
                {
                    SharedParameters.CreateSharedParametersNew(doc, tmpSpFilepath, "Smart Tags", definitions, false, false, true, false, false, false);
                }
                finally
                {
                    // Restored even if creation throws.
                    doc.Application.SharedParametersFilename = spFileNameOriginal;
                }
            }
            catch
            {
              
            }
        }
    }
}
