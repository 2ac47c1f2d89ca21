/*
 * Holds the missing-type log items for the report view, sorted by message. The field initializer
 * first points at the shared static list. The constructor then replaces it with the list passed
 * in, and then with a new sorted copy, so items logged afterwards do not appear in this view
 * model.
 */
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes
{
    public class FramingMissingTypesLogerVm
    {
        public List<AssemblyErrorLogItemFraming> LogItems = FramingMissingTypesErrorLoger.LogItems;
        public string ProjectName { get; set; } = "";

        public FramingMissingTypesLogerVm(List<AssemblyErrorLogItemFraming> logItems)
        {
            LogItems = logItems;
            // OrderBy is a stable sort, so items with equal messages keep their logged order.
            // ToList creates a separate list.
            LogItems = LogItems.OrderBy(x => x.Message).ToList();
        }
    }
}
