using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Smart details information kept with an element: the configuration it was made by.
    /// </summary>
    public interface IEInfo
    {
        SmartDetailsConfiguration Rule { get; }
    }
}
