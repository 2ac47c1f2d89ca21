/*
 * Loads numbering setups from the configuration folder through the generic repository and repairs
 * each one after reading. GetRepository is the only way in: it constructs the repository, calls
 * Init, then ensures at least one setup exists, first by copying from the library repository and
 * otherwise by persisting ConstructDefault. After reading, each setup has its sort options
 * reordered, an empty parts list replaced, short framing and connection slot lists padded from the
 * default, the CNC option removed in the steel tool, and obsolete sort options migrated into free
 * slots. Writing and reading share one folder because GetPath and Persist both use
 * GetPathToConfigs with the unit prefix.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    public class NumberingSetupRepository : GenericRepository<NumberingSetupConfiguration>
    {
        private readonly Document _doc;


        private NumberingSetupRepository(Document doc) : base(false)
        {
            _doc = doc;
        }

        /// <summary>
        /// Runs after Init has loaded the folder; each fallback reloads so Configurations reflects
        /// the files just written.
        /// </summary>
        private void CheckIfAnyAvailable()
        {
            if (!this.Configurations.Any())
            {
                // Library copies are persisted into this repository's folder and reloaded; the
                // default is built only if that still yields nothing.
                this.OnNoConfigurationFoundCopyFromLibrary();

                if (!this.Configurations.Any())
                {
                    var conf = NumberingSetupConfiguration.ConstructDefault();
                    // Persist writes "Default Configuration.xml", and ReLoad reads it back so the
                    // repository returns it like any other saved setup.
                    conf.Persist();
                    this.ReLoad();
                }
            }
        }

        private void OnNoConfigurationFoundCopyFromLibrary()
        {
            // Any failure while reading the library or writing copies is swallowed, so
            // CheckIfAnyAvailable still reaches its default fallback when nothing was loaded.
            try
            {
                var r = new NumberingSetupRepositoryFromLibrary();
                foreach (var conf in r.Configurations)
                {
                    // Persist gets no explicit name here, so each library setup is saved under its
                    // own ConfigurationName.
                    conf.Item.Persist();
                }

                this.ReLoad();
            }
            catch
            { }
        }

        /// <summary>
        /// Init must run before CheckIfAnyAvailable, which inspects Configurations; the private
        /// constructor stops callers from skipping either step.
        /// </summary>
        public static NumberingSetupRepository GetRepository(Document doc)
        {
            var repo = new NumberingSetupRepository(doc);
            repo.Init();
            repo.CheckIfAnyAvailable();
            return repo;
        }

         
        /// <summary>
        /// Returns the same sequence it received, with the items changed in place; the repair steps
        /// run in a fixed order for each setup.
        /// </summary>
        protected override IEnumerable<DeserializedObjectFromFile<NumberingSetupConfiguration>> OnAllConfigurationsWasReadFromRepository(IEnumerable<DeserializedObjectFromFile<NumberingSetupConfiguration>> configs)
        {
            if (null != configs)
            {
                // FixItemsSort runs on every setup first; the null-conditional calls skip a null
                // entry or item.
                configs.ForEachExt(x =>
                {
                    x?.Item?.SortAndNumbering.FixItemsSort();
                });
            }

            // Lazy query, evaluated at the Any check below; it picks setups whose parts list has
            // no items.
            var nullSortConfigs = configs?.Where(x => !x.Item.SortParts.Items.Any());
            // One default instance serves as the template for every setup below. SortParts and
            // the connection and framing slots are cloned per setup so that setups do not share
            // them.
            NumberingSetupConfiguration defaultConfig = NumberingSetupConfiguration.ConstructDefault();

            // An empty parts list becomes the default's five empty slots.
            if (nullSortConfigs.Any())
            {
                nullSortConfigs.ForEachExt(x => x.Item.SortParts = ObjectCopier.CloneXML(defaultConfig.SortParts));
            }

            foreach (var conf in configs)
            {
                // A null Item or slot list makes the lifted comparison false, so that setup is not
                // padded. Example: a setup with 5 connection slots, against the default's 8, gets
                // clones of default slots 5, 6 and 7 appended and keeps its own first five.
                var connectionsCountDiff = conf.Item?.SortStrConnections?.Items.Count < defaultConfig.SortStrConnections.Items.Count;
                if (connectionsCountDiff)
                {
                    for (int i = conf.Item.SortStrConnections.Items.Count; i < defaultConfig.SortStrConnections.Items.Count; i++)
                    {
                        conf.Item.SortStrConnections.Items.Add(ObjectCopier.CloneXML(defaultConfig.SortStrConnections.Items[i]));
                    }
                }

                // Same padding for framing slots; frame-host lists are not padded.
                var framingsCountDiff = conf.Item?.SortStrFamings?.Items.Count < defaultConfig.SortStrFamings.Items.Count;
                if (framingsCountDiff)
                {
                    for (int i = conf.Item.SortStrFamings.Items.Count; i < defaultConfig.SortStrFamings.Items.Count; i++)
                    {
                        conf.Item.SortStrFamings.Items.Add(ObjectCopier.CloneXML(defaultConfig.SortStrFamings.Items[i]));
                    }
                }

                // Mirrors ConstructDefault so loaded setups also lose the CNC position option in
                // the steel tool.
                if (GLOBAL_STATE.IsSteelTool())
                {
                    conf?.Item?.SortAndNumbering?.Items?.RemoveAll(x => x.Item == SortAndNumberingType.WritePossitionForCncMark);
                }

                // Runs after padding, so setups saved with fewer slots have empty "-1" slots
                // available for the migrated selections.
                RemoveObsoletedOptionsAndMigrate(conf);
            }

            return configs;
        }

        /// <summary>
        /// Each of four obsolete sort options is handled the same way. If the option is present and
        /// selected, the first unselected slot with id "-1" in the framing list (or in the
        /// connection list for the connection option) is selected and pointed at a fixed sort-mark
        /// configuration. The option is then removed whether or not it was selected. If no free
        /// slot exists, the selection is dropped. Any exception silently ends migration for that
        /// setup.
        /// </summary>
        private static void RemoveObsoletedOptionsAndMigrate(DeserializedObjectFromFile<NumberingSetupConfiguration> deserialized)
        {
            try
            {
                if (deserialized?.Item?.SortAndNumbering?.Items?.Any(x => x.Item == SortAndNumberingType.SortStrFramingById) == true)
                {
                    if (deserialized?.Item?.SortAndNumbering?.Items?.Find(x => x.Item == SortAndNumberingType.SortStrFramingById)?.IsSelected == true)
                    {
                        // Each migration takes the first free slot, so several selected obsolete
                        // framing options fill successive free slots in the order handled here.
                        var defconfForMigration = deserialized.Item.SortStrFamings.Items.FirstOrDefault(x => x.IsSelected == false && x.Item?.Id == "-1");

                        if (defconfForMigration != null)
                        {
                            defconfForMigration.IsSelected = true;
                            defconfForMigration.Item = new BelveTra.Common.Model.DisplayModel("abe77aad-2476-403a-b8d7-c8371bbed898", "FM SortMark - by Frame Host &amp; Member Mark and Element ID");
                        }
                    }
                    deserialized?.Item?.SortAndNumbering?.Items?.RemoveAll(x => x.Item == SortAndNumberingType.SortStrFramingById);
                }

                if (deserialized?.Item?.SortAndNumbering?.Items?.Any(x => x.Item == SortAndNumberingType.SortStrFramingByWallMark) == true)
                {
                    if (deserialized?.Item?.SortAndNumbering?.Items?.Find(x => x.Item == SortAndNumberingType.SortStrFramingByWallMark)?.IsSelected == true)
                    {
                        var defconfForMigration = deserialized.Item.SortStrFamings.Items.FirstOrDefault(x => x.IsSelected == false && x.Item?.Id == "-1");

                        if (defconfForMigration != null)
                        {
                            defconfForMigration.IsSelected = true;
                            defconfForMigration.Item = new BelveTra.Common.Model.DisplayModel("b624594d-3419-4c64-85bd-59103b6002b0", "FM SortMark - by Frame Host and Member Mark");
                        }
                    }
                    deserialized?.Item?.SortAndNumbering?.Items?.RemoveAll(x => x.Item == SortAndNumberingType.SortStrFramingByWallMark);
                }

                if (deserialized?.Item?.SortAndNumbering?.Items?.Any(x => x.Item == SortAndNumberingType.SortStrFramingByAssemblyName) == true)
                {
                    if (deserialized?.Item?.SortAndNumbering?.Items?.Find(x => x.Item == SortAndNumberingType.SortStrFramingByAssemblyName)?.IsSelected == true)
                    {
                        var defconfForMigration = deserialized.Item.SortStrFamings.Items.FirstOrDefault(x => x.IsSelected == false && x.Item?.Id == "-1");

                        if (defconfForMigration != null)
                        {
                            defconfForMigration.IsSelected = true;
                            defconfForMigration.Item = new BelveTra.Common.Model.DisplayModel("147cfc29-9b46-4c4e-83a7-605d4aeeb789", "FM SortMark - by Assembly Name and Member Mark");
                        }
                    }
                    deserialized?.Item?.SortAndNumbering?.Items?.RemoveAll(x => x.Item == SortAndNumberingType.SortStrFramingByAssemblyName);
                }

                if (deserialized?.Item?.SortAndNumbering?.Items?.Any(x => x.Item == SortAndNumberingType.SortStrConnectionsByMark) == true)
                {
                    if (deserialized?.Item?.SortAndNumbering?.Items?.Find(x => x.Item == SortAndNumberingType.SortStrConnectionsByMark)?.IsSelected == true)
                    {
                        var defconfForMigration = deserialized.Item.SortStrConnections.Items.FirstOrDefault(x => x.IsSelected == false && x.Item?.Id == "-1");

                        if (defconfForMigration != null)
                        {
                            defconfForMigration.IsSelected = true;
                            defconfForMigration.Item = new BelveTra.Common.Model.DisplayModel("674dd494-36e0-4537-aeae-f8e1e527ae26", "FM SortMark - by Host and Connection Mark &amp; Type");
                        }
                    }
                    deserialized?.Item?.SortAndNumbering?.Items?.RemoveAll(x => x.Item == SortAndNumberingType.SortStrConnectionsByMark);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the unit-prefix subfolder, the same place Persist writes to.
        /// </summary>
        public override string GetPath()
        {
            return GetPathToConfigs();
        }

        /// <summary>
        /// Example: with addMetricImperial true the result is &lt;main tool folder&gt;\Numbering
        /// Setup Configurations\&lt;CONF_PREFIX&gt;, and false stops at the first level. The folder
        /// is created if missing and creation failures are ignored, so the returned path may not
        /// exist.
        /// </summary>
        public static string GetPathToConfigs(bool addMetricImperial = true)
        {
            string retstr = System.IO.Path.Combine(ConfigurationRepositoryPathUtils.GetFramingToolsMainToolFolder(), "Numbering Setup Configurations");

            if (addMetricImperial)
            {
                retstr = System.IO.Path.Combine(retstr, GLOBAL_PARAMETERS.CONF_PREFIX);
            }

            try
            {
                if (!System.IO.Directory.Exists(retstr))
                {
                    System.IO.Directory.CreateDirectory(retstr);
                }
            }
            catch
            { }

            return retstr;
        }
    }
}
