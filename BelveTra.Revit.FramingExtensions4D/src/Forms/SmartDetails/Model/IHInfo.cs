using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model
{
    /// <summary>
    /// Smart details information kept with a host: the configurations applied to it.
    /// </summary>
    public partial class IHInfo
    {
        private readonly List<SmartDetailsConfiguration> _configurations = new List<SmartDetailsConfiguration>();

        public List<SmartDetailsConfiguration> GetAllSmartDetailConfigurations()
        {
            return _configurations;
        }
    }
}
