using System.IO;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.FramingDimensionConfig
{
    /// <summary>
    /// The folder of the framing dimension configurations in the tool's application data folder.
    /// </summary>
    public static class FrameDimensionConfigRepository
    {
        public static string GetPathToDimensionConfigurations()
        {
            return Directory.CreateDirectory(Path.Combine(BelveTra.Utilities.AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "DimensionConfigurations")).FullName;
        }
    }
}
