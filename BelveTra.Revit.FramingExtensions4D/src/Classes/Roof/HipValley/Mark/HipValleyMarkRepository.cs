/*
 * Keeps the hip and valley member mark configurations that are stored as files in a "HipValley
 * Configurations" then "Marks" folder under the framing tools folder. GetRepository creates the
 * instance, runs the base Init and then CheckIfAnyAvailable, so the check works on the loaded
 * Configurations. An empty store gets two predefined configurations, "Frame" and "Roofing",
 * written and reloaded. A non-empty store has girder and sleeper entries added in memory where
 * they are missing. GetConfiguration then returns one of those two names by frame layer type.
 */
using BelveTra.ElementUtils;
using BelveTra.Repository.Common;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark
{
    public class HipValleyMarkRepository : GenericRepository<HipValleyMarkConfiguration>
    {
        /// <summary>
        /// Private, so instances come only from GetRepository, which makes Init and the default
        /// check run before use.
        /// </summary>
        private HipValleyMarkRepository() : base(false) { }

        /// <summary>
        /// After the two defaults are persisted, ReLoad refreshes Configurations so they appear in
        /// this instance. Otherwise the existing entries are patched in memory.
        /// </summary>
        void CheckIfAnyAvailable()
        {
            if (!Configurations.Any())
            {
                ConstructDefault("Frame").Persist();
                ConstructDefault("Roofing").Persist();
                this.ReLoad();
            }
            else
            {
                AddMissingItems(Configurations);
            }

        }

        /// <summary>
        /// Entries whose Item, Marks or MemberMarkParameters is null, or whose list is empty, are
        /// skipped. For the rest, a girder entry and a sleeper entry are appended only when no
        /// entry of that RoofBeamType exists, so repeated calls add no duplicates. The additions go
        /// to the loaded objects only; nothing here persists them. Any exception ends the pass for
        /// the remaining items without being reported.
        /// </summary>
        void AddMissingItems(IEnumerable<DeserializedObjectFromFile<HipValleyMarkConfiguration>> configurations)
        {
            try
            {
                foreach (var item in configurations)
                {
                    if (CollectionUtils.IsNullOrEmptyIList(item?.Item?.Marks?.MemberMarkParameters) == false)
                    {
                        if (!item.Item.Marks.MemberMarkParameters.Any(x => x.RoofBeam == RoofBeamType.Girder))
                        {
                            item.Item.Marks.MemberMarkParameters.Add(ConstructGirderMarkingEntity());
                        }
                        if (!item.Item.Marks.MemberMarkParameters.Any(x => x.RoofBeam == RoofBeamType.Sleeper))
                        {
                            item.Item.Marks.MemberMarkParameters.Add(ConstructSleeperMarkingEntity());
                        }
                    }
                }
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Builds a predefined configuration with a fresh GUID and five wood, roof-framing entries:
        /// bottom chord and top chord (both marked CH), vertical web (W), girder and sleeper. The
        /// last two come from the same public builders that AddMissingItems uses, so defaults and
        /// patched configurations carry identical entries.
        /// </summary>
        HipValleyMarkConfiguration ConstructDefault(string configurationName)
        {
            return new HipValleyMarkConfiguration
            {
                ConfigurationName = configurationName,
                GUID = Guid.NewGuid().ToString(),
                IsPedefinedConfig = true,
                Marks = new HipValleyMarkParameters
                {
                    MemberMarkParameters = new List<RoofBeamMarkParametersWithFramingLayer>
                    {
                        new RoofBeamMarkParametersWithFramingLayer
                        {
                            RoofBeam = RoofBeamType.BottomChord,
                            FramingMember = "Chord",
                            FramingMemberDescription = "Bottom Chord",
                            FramingMemberType = "Chord",
                            FramingMemberMark = "CH",
                            FramingLayer = Config.ConfigurationType.Wood.GetDescription(),
                            Framing = "Roof",
                        },
                       new RoofBeamMarkParametersWithFramingLayer
                        {
                            RoofBeam = RoofBeamType.TopChord,
                            FramingMember = "Chord",
                            FramingMemberDescription = "Top Chord",
                            FramingMemberType = "Chord",
                            FramingMemberMark = "CH",
                            FramingLayer = Config.ConfigurationType.Wood.GetDescription(),
                            Framing = "Roof",
                        },
                       new RoofBeamMarkParametersWithFramingLayer
                        {
                            RoofBeam = RoofBeamType.VerticalWeb,
                            FramingMember = "Web",
                            FramingMemberDescription = "Vertical Web",
                            FramingMemberType = "Web",
                            FramingMemberMark = "W",
                            FramingLayer = Config.ConfigurationType.Wood.GetDescription(),
                            Framing = "Roof",
                        },
                       ConstructGirderMarkingEntity(),
                       ConstructSleeperMarkingEntity(),
                    }
                }
            };
        }

        /// <summary>
        /// Girder entry marked GR, used both in defaults and to patch configurations that lack one.
        /// </summary>
        public static RoofBeamMarkParametersWithFramingLayer ConstructGirderMarkingEntity()
        {
            return new RoofBeamMarkParametersWithFramingLayer
            {
                RoofBeam = RoofBeamType.Girder,
                FramingMember = "Girder",
                FramingMemberDescription = "Girder",
                FramingMemberType = "Girder",
                FramingMemberMark = "GR",
                FramingLayer = Config.ConfigurationType.Wood.GetDescription(),
                Framing = "Roof",
            };
        }

        public static RoofBeamMarkParametersWithFramingLayer ConstructSleeperMarkingEntity()
        {
            return new RoofBeamMarkParametersWithFramingLayer
            {
                RoofBeam = RoofBeamType.Sleeper,
                FramingMember = "Sleeper",
                FramingMemberDescription = "Sleeper",
                FramingMemberType = "Sleeper",
                FramingMemberMark = "SL",
                FramingLayer = Config.ConfigurationType.Wood.GetDescription(),
                Framing = "Roof",
            };
        }

        public static HipValleyMarkRepository GetRepository()
        {
            var listRepo = new HipValleyMarkRepository();
            listRepo.Init();
            listRepo.CheckIfAnyAvailable();
            return listRepo;
        }
        /// <summary>
        /// Returns the read configurations unchanged, with no filtering or reordering.
        /// </summary>
        protected override IEnumerable<DeserializedObjectFromFile<HipValleyMarkConfiguration>> OnAllConfigurationsWasReadFromRepository(IEnumerable<DeserializedObjectFromFile<HipValleyMarkConfiguration>> configs)
        {
            return configs;
        }
        public override string GetPath()
        {
            return GetPathToConfigs();
        }

        /// <summary>
        /// Tries to create the folder when it is absent. If creation throws, the error is ignored
        /// and the path is still returned, so a caller can receive a path that does not exist.
        /// </summary>
        public static string GetPathToConfigs()
        {
            var path = Path.Combine(ConfigurationRepositoryPathUtils.GetFramingToolsMainToolFolder(), "HipValley Configurations", "Marks");
            try
            {
                if (Directory.Exists(path) == false)
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch { }
            return path;
        }

        /// <summary>
        /// Siding layers get the configuration named exactly "Roofing", and every other layer type
        /// gets "Frame". The comparison is case-sensitive and the first match wins. Null is
        /// returned when no configuration has that name.
        /// </summary>
        internal HipValleyMarkConfiguration GetConfiguration(FrameLayerType frameLayerType)
        {
            if (frameLayerType == FrameLayerType.Siding)
            {
                return Configurations.FirstOrDefault(x => x.Item.ConfigurationName == "Roofing")?.Item;
            }
            return Configurations.FirstOrDefault(x => x.Item.ConfigurationName == "Frame")?.Item;
        }
    }
}
