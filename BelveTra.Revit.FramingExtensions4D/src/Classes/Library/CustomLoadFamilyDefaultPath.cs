/*
 * Adds a folder to Revit's library path map under one fixed description, built from the component
 * display name and CONF_PREFIX. It works through either an Application or a ControlledApplication,
 * depending on the constructor used. SetAsFirst reads the current map, replaces this component's
 * entry and writes the whole map back.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using BelveTra.Utilities.AppDomainUtils;
    using static BelveTra.Revit.FramingExtensions4D.GLOBAL_PARAMETERS;

    public class CustomLoadFamilyDefaultPath : ILibraryPathManager
    {
        private readonly Autodesk.Revit.ApplicationServices.Application _controlledApp;
        private readonly ControlledApplication _contrl;
        /// <summary>
        /// The same key is used on every call, so a later call replaces the earlier path rather
        /// than adding a second entry.
        /// </summary>
        private readonly string _libraryDescription = $"{ConfigAppDomain.GetComponentDisplayName()} {CONF_PREFIX}";

        public CustomLoadFamilyDefaultPath(Autodesk.Revit.ApplicationServices.Application controlledApp)
        {
            this._controlledApp = controlledApp;
        }

        public CustomLoadFamilyDefaultPath(Autodesk.Revit.ApplicationServices.ControlledApplication controlledApp)
        {
            this._contrl = controlledApp;
        }

        public void SetAsFirst(string path)
        {
            var pathsToLibs = this.GetPaths();

            // The old entry is removed first because Dictionary.Add throws when the key already
            // exists.
            if (pathsToLibs.ContainsKey(_libraryDescription))
            {
                pathsToLibs.Remove(_libraryDescription);
            }

            pathsToLibs.Add(_libraryDescription, path);

            this.SetPaths(pathsToLibs);
        }

        public void Remove()
        {
        }

        private void SetPaths(IDictionary<string, string> libraryPaths)
        {
            // Each constructor sets only one of the two fields, so only one of these branches can
            // act.
            if (this._controlledApp != null)
            {
                this._controlledApp?.SetLibraryPaths(libraryPaths);
            }
            else
            {
                this._contrl?.SetLibraryPaths(libraryPaths);
            }
        }

        private IDictionary<string, string> GetPaths()
        {
            if (this._controlledApp != null)
            {
                return this._controlledApp.GetLibraryPaths();
            }
            else if (this._contrl != null)
            {
                return this._contrl.GetLibraryPaths();
            }

            // With neither application set, an empty map is returned, and SetPaths then has no
            // target to write to.
            return new Dictionary<string, string>();
        }
    }
}
