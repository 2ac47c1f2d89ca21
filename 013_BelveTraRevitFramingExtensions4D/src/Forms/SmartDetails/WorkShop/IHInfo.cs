using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Smart details information kept with a host: the configurations applied to it.
    /// </summary>
    public interface IHInfo
    {
        List<SmartDetailsConfiguration> GetAllSmartDetailConfigurations();
    }
}
