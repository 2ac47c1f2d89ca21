using System;
using System.Data;

namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// Restores a tool's configuration to the default shipped in its library folder.
    /// </summary>
    public interface IDefaultConfigurationControler
    {
        void SetDefault();
        void AddDefaultConfigurations(ref DataTable dt);
        /// <summary>Raised after the default configuration was copied in.</summary>
        event EventHandler ExternalEventHandler;
    }
}
