using System;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Application
{
    /// <summary>
    /// Settings of the tool kept between sessions: the configuration used last.
    /// </summary>
    public class AppSettings : IConfiguration
    {
        public string Name { get; set; } = "AppSettings";
        public Guid LastUsedConfiguration { get; set; }
        public string LastUsedConfigurationName { get; set; } = string.Empty;
    }
}
