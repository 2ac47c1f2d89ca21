/*
 * Declares an empty class that has only a parameterless constructor; creating it has no effect,
 * and it keeps no state, so nothing depends on the order of calls.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    using BelveTra.CollectionExtensions;
    using BelveTra.Utilities.AppDomainUtils;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Holds no state or behaviour.
    /// </summary>
    public class ConfigurationGroupsManager
    {
        public ConfigurationGroupsManager()
        {
        }
    }
}
