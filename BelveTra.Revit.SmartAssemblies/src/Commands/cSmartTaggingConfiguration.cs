/*
 * Opens the smart tag panel by building a Core through its constructor. That constructor takes the
 * application, a ShowSmartTagsPanel and the localized command name, so no static Core fields are
 * set here. The Core's Result is returned.
 */
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using BelveTra.Revit.SmartAssemblies.Core;
using BelveTra.Revit.SmartTags;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Text;

namespace BelveTra.Revit.SmartAssemblies.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class cSmartTaggingConfiguration : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            System.Windows.Media.Imaging.BitmapImage Icon = null;
            // GetType().Name gives "cSmartTaggingConfiguration", which serves as the localization
            // key.
            var s = new Core.Core(commandData.Application, new ShowSmartTagsPanel(Icon), Ac.Mui.Localization.GetString( GetType().Name));
            s.Start();
            return s.Result;
        }
    }
}
