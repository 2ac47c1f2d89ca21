/*
 * Resolves the configuration folder path. It takes the path from the config provider and, when
 * that folder exists, tries to create a subfolder named after the display unit and returns the
 * subfolder path instead. A missing base folder or a failed creation returns the base path
 * unchanged.
 */
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using System;
using System.IO;
using Sf = BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using FD = BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning;
using System.Windows;



using System.Windows.Forms;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Repository.Repositories.Interfaces;

using BelveTra.Repository.Repositories;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers {
    public class ConfigurationPathProvider : IProvider<String> {
        private IProvider<Sf.ConfigurationPathConfig> _pathConfigProvider;
        private IProvider<DisplayUnit> _unitProvider;

        /// <summary>
        /// Wraps a fixed unit in a QuickProvider so that both constructors store the same kind of
        /// unit source.
        /// </summary>
        public ConfigurationPathProvider(IProvider<Sf.ConfigurationPathConfig> pathConfigProvider, DisplayUnit unit)
            : this(pathConfigProvider, new QuickProvider<DisplayUnit>(unit)) { }

        public ConfigurationPathProvider(IProvider<Sf.ConfigurationPathConfig> pathConfigProvider, IProvider<DisplayUnit> unitProvider) {
            _pathConfigProvider = pathConfigProvider;
            _unitProvider = unitProvider;
        }

        public String Provide() {
            Sf.ConfigurationPathConfig config = _pathConfigProvider.Provide();
            string path = config.GetPath();

            return TryCreateUnitDirectoryIfNotExists(path);
        }

        private string TryCreateUnitDirectoryIfNotExists(string path) {
            // A unit subfolder is attempted only inside an existing folder; a missing base folder
            // is returned as is and is not created.
            if(!Directory.Exists(path))
                return path;

            // The unit's enum name is lowercased and then passed through FirstLetterToUpper; with
            // no unit provider the name stays empty.
            string unitStr = "";
            if(_unitProvider != null) {
                unitStr = _unitProvider.Provide().ToString().ToLower();
                unitStr = unitStr.FirstLetterToUpper();
            }
            
            if(TryCreateUnitDirectory(path, unitStr))
                return Path.Combine(path, unitStr);
            return path;
        }

        private bool TryCreateUnitDirectory(string path, string unit) {
            string unitDir = Path.Combine(path, unit);

            // Any exception from creation, such as denied access or an invalid name, becomes
            // false, so the caller falls back to the base path. An already existing unit folder
            // does not throw, so it still counts as success.
            try {
                Directory.CreateDirectory(unitDir);
            }
            catch(Exception) {
                return false;
            }

            return true;
        }
    }
}
