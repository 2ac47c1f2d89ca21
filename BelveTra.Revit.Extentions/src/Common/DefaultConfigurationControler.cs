/*
 * Manages default configurations kept as files in a folder under the multiconfiguration
 * controller's library location. SetDefault copies that folder's Default.xml over the controller's
 * serialization file in application data. It then waits briefly and raises ExternalEventHandler.
 * AddDefaultConfigurations adds one row per file in the folder to a caller's table.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Common
{
    public class DefaultConfigurationControler : IDefaultConfigurationControler
    {
        /// <summary>
        /// Relative to the controller's library location; both methods combine the two to find the
        /// files.
        /// </summary>
        string _folder;
        IMulticonfigurationController _multiconfigurationController;

        public DefaultConfigurationControler(IMulticonfigurationController elementInfoControler, string folder)
        {
            this._multiconfigurationController = elementInfoControler;
            this._folder = folder;
        }

        /// <summary>
        /// Overwrites the active serialization file with Default.xml, then sleeps 400 ms before
        /// notifying subscribers.
        /// </summary>
        public void SetDefault()
        {
            string configFolderAbsolute = Path.Combine(this._multiconfigurationController.GetLibraryLocation(), this._folder);
            string defaultFilePath = Path.Combine(configFolderAbsolute, "Default.xml");

            string serFile = AppDomainUtils.ApplicationData.GetFilePath(this._multiconfigurationController.GetSerializationName() + ".xml");

            InputOutputUtilities.CopyFile(defaultFilePath, serFile);
            Thread.Sleep(400);

            // With no subscribers nothing is raised; subscribers receive this controller as sender
            // and null arguments.
            if (this._externalEventHandler != null)
            {
                this._externalEventHandler.Invoke(this, null);
            }
        }

        /// <summary>
        /// Adds the row [full path, file name without extension, null, true] for every file in the
        /// folder, Default.xml included. For example, "Office_Metric.xml" gives the name
        /// "Office_Metric". The table needs at least four compatible columns. A missing folder or
        /// schema mismatch is swallowed, and rows added before the failure remain.
        /// </summary>
        public void AddDefaultConfigurations(ref DataTable dt)
        {
            try
            {
                string configFolderAbsolute = Path.Combine(this._multiconfigurationController.GetLibraryLocation(), this._folder);
                var files = Directory.GetFiles(configFolderAbsolute);

                var dtRows2 = files.Select(item => new { FullName = item, FileName = Path.GetFileNameWithoutExtension(item) })
                    .Select(a => new { item = a, sa = a.FileName.Split('_') })
                    .Select(a => new { act = a, col = a.sa.Length > 0 ? a.sa[0] : "" })
                    .Select(a => new { FullName = a.act.item.FullName, ConfigName = a.act.item.FileName });

                foreach (var item in dtRows2)
                {
                    dt.Rows.Add(new object[] { item.FullName, item.ConfigName, null, true });
                }

            }
            catch (Exception)
            {
            }
        }

        #region eventi

        /// <summary>
        /// Backing event for the explicit interface event below, kept private so SetDefault can
        /// raise it directly.
        /// </summary>
        event EventHandler _externalEventHandler;

        event EventHandler IDefaultConfigurationControler.ExternalEventHandler
        {
            add { this._externalEventHandler += value; }
            remove { this._externalEventHandler -= value; }
        }

        #endregion
    }
}
