using BelveTra.ElementExtentions.StorageClasses.CNC;
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.DataClasses
{
    /// <summary>
    /// CNC export configuration loaded from XML; it holds command codes, command overrides, output
    /// format and warning limits.
    /// </summary>
    public class CncConfig : XmlConfigurationBase
    {
        /// <summary>
        /// Kolekce prikazu, ktere pro danou firmu dane jsou. Obsahuji nazvy PRAMETRu, ve kterych se prikaz z firemni knihovny prikazu nachazi. pokud je null, nenalezne se a tudiz nebude exportovan!
        /// </summary>
        public ObservableCollectionWithItemChangeEvent<CncCommandInfo> CncCommands
        {
            get { return cncCommands; }
            set { cncCommands = value; }
        }
        private ObservableCollectionWithItemChangeEvent<CncCommandInfo> cncCommands = new ObservableCollectionWithItemChangeEvent<CncCommandInfo>();

        public CncType CNC_Type
        {
            get { return cnc_Type; }
            set { cnc_Type = value; }
        }
        private CncType cnc_Type = CncType.Unknown;

        /// <summary>
        /// Vzhled vysledneho souboru
        /// </summary>
        public CncExportFileFormat ExportFileFormat
        {
            get { return exportFileFormat; }
            set { exportFileFormat = value; }
        }
        private CncExportFileFormat exportFileFormat = CncExportFileFormat.OnePartPerLine;

        /// <summary>
        /// Prepisy hosted detail commandu
        /// </summary>
        public List<CncCommandOverride> CncCommandOverrides = new List<CncCommandOverride>();

        /// <summary>
        /// Default = 1
        /// </summary>
        public double NumberOfScrewsCoeficient = 1.0;

        /// <summary>
        /// Rozdelovac
        /// </summary>
        public string DefaultSeparator = ",";

        /// <summary>
        /// Default profile
        /// </summary>
        public string DefaultProfile = "DEFAULT_PROFILE";

        public string ClearCutLength = null;

        public string AdditionalCutParameter = string.Empty;

        /// <summary>
        /// Jestli budeme delat spojovani konci materialu na jednom radku. DEFAULT = false.
        /// </summary>
        public bool EndToEndJoinOnSameLine = false;

        public double EndCommandFILTolerance = 0.0001;

        /// <summary>
        /// Not initialized here, so it stays null unless it is set or loaded.
        /// </summary>
        public List<CncCommandWarningSetting> ValidationSettings;


        /// <summary>
        /// konstruktor
        /// </summary>
        public CncConfig()
        {
        }

        /// <summary>
        /// vraci CNC prikaz podle setu
        /// </summary>
        public CncCommandInfo GetCncCommandInfo(CncCommand command)
        {
            try
            {
                // First throws when no command matches; that is caught, so a missing command
                // returns null, and per the comment above such a command is not exported.
                return CncCommands.First(x => x.Command == command);
            }
            catch
            {

            }

            return null;
        }

        public bool IsEndToEndOnSameLineConnetionEnabled()
        {
            return EndToEndJoinOnSameLine;
        }

        /// <summary>
        /// Nastavi vypocet sroubu, tim ze nastavi na macro CutScrewCount dany screw prikaz
        /// </summary>
        public void SetCalulateScrews()
        {
            try
            {
                CncCommand command = CncCommand.SCREW;
                // If the command list has no SCREW entry, this does nothing.
                CncCommandInfo info = CncCommands.First(x => x.Command == command);
                // Overwrites the stored code of the SCREW entry, so calling it is not undone by
                // later reads of the config.
                info.CommandCode = "SCREW_COUNT";
            }
            catch
            {
            }
        }

        public string OverrideHostedDetailCncCommand(string cncCommand)
        {
            CncCommandOverride commandOverride;
            try
            {
                // The first override whose FromCommand matches exactly (case-sensitive) wins; with
                // no list or no match the input command is returned unchanged.
                commandOverride = CncCommandOverrides?.Find(x => x.FromCommand == cncCommand);
                if (commandOverride != null)
                {
                    return commandOverride.ToCommand;
                }
            }
            catch
            {
            }

            return cncCommand;
        }
    }
}
