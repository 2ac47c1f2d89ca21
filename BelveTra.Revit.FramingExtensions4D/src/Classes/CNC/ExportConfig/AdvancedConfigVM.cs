/*
 * Holds one advanced CNC export configuration as a set of sub-configurations (element naming, main
 * frame, membrane, sheathing, nailer marking, trimming, siding nailing) and saves or loads it as
 * an XML file in a configurations folder. Persist writes the instance to the folder under a chosen
 * name. Get reads it back from the same path, then calls AddMissingConfigItems so that files saved
 * before some settings existed still get usable sheathing values. Both use GetPath, which makes
 * sure the folder exists. GetConfig builds a fixed predefined instance in memory.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
  /// <summary>
  /// the advanced config view model
  /// </summary>
  public class AdvancedConfigVM : INotifyPropertyChanged, IXmlConfiguration
  {
    #region GUID

    /// <summary>
    /// Each new instance gets a fresh GUID string, and the public setter lets a loaded or copied
    /// value replace it.
    /// </summary>
    private string _GUID = Guid.NewGuid().ToString();

    public string GUID
    {
      get { return _GUID; }
      set { _GUID = value; }
    }

    #endregion GUID

    #region ConfigurationName

    private string _configurationName = "";

    public string ConfigurationName
    {
      get
      {
        return _configurationName;
      }

      set
      {
        _configurationName = value;
      }
    }

    #endregion ConfigurationName

    #region IsPedefinedConfig

    /// <summary>
    /// GetConfig is the one shown place that sets this to true.
    /// </summary>
    private bool _IsPedefinedConfig = false;

    public bool IsPedefinedConfig
    {
      get { return _IsPedefinedConfig; }
      set { _IsPedefinedConfig = value; }
    }

    #endregion IsPedefinedConfig

    #region Persist

    /// <summary>
    /// The file name comes from name when it has non-whitespace text, otherwise from
    /// ConfigurationName. For example, name " " with ConfigurationName "Wall" writes
    /// folder\Wall.xml.
    /// </summary>
    public void Persist(string name, string configurationsFolder)
    {
      var path = GetPath(configurationsFolder);

      // GetPath tries to create the folder but ignores failures, so a creation error here reaches
      // the caller instead.
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);

      if (string.IsNullOrWhiteSpace(name))
        AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, Path.Combine(path, ConfigurationName + ".xml"));
      else
        AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, Path.Combine(path, name + ".xml"));
    }

    /// <summary>
    /// Returns a configuration named "Test" with every other setting at its field default. Nothing
    /// is read from or written to disk.
    /// </summary>
    public static AdvancedConfigVM GetConfig()
    {
      AdvancedConfigVM config = new AdvancedConfigVM();
      config.ConfigurationName = "Test";
      config.IsPedefinedConfig = true;

      return config;
    }

    /// <summary>
    /// Loads name.xml from the configurations folder. Returns null when the result is not an
    /// AdvancedConfigVM or when any exception is thrown, such as for a missing or malformed file,
    /// so callers must check for null.
    /// </summary>
    internal static AdvancedConfigVM Get(string name, string configurationsFolder)
    {
      try
      {
        AdvancedConfigVM config;

        config = AppDomainUtils.ApplicationData.DeserializeXmlFromPath(typeof(AdvancedConfigVM), System.IO.Path.Combine(GetPath(configurationsFolder), name + ".xml"), false) as AdvancedConfigVM;

        if (config != null)
          config.AddMissingConfigItems();//new config items added after the creation of configurations should be added too after deserialization

        return config;
      }
      catch
      {
      }

      return null;
    }

    /// <summary>
    /// Repairs a loaded configuration in place. Sheathing trimming is replaced with defaults when
    /// null and otherwise topped up through AddMissing. Each sheathing nailing config is replaced
    /// entirely when it is null or has no ConfigItems, so an empty list is treated like an absent
    /// one. The other settings are left as loaded.
    /// </summary>
    public void AddMissingConfigItems()
    {
        // Exceptions are ignored, so a failure partway stops the later steps. For example, an
        // error in the interior step leaves the exterior settings as loaded.
        try
        {
            if (SheetingTrimmingSettings == null)
                SheetingTrimmingSettings = SheetingTrimmingConfig.InitNew();
            else
                SheetingTrimmingSettings.AddMissing();
            if (SheatingInteriorNailingSettings == null || CollectionUtils.IsNullOrEmptyIList(SheatingInteriorNailingSettings.ConfigItems))
                SheatingInteriorNailingSettings = SheatingNailingConfig.InitNew();
            else
                SheatingInteriorNailingSettings.AddMissing();

            if (SheatingExteriorNailingSettings == null || CollectionUtils.IsNullOrEmptyIList(SheatingExteriorNailingSettings.ConfigItems))
                SheatingExteriorNailingSettings = SheatingNailingConfig.InitNew();
            else
                SheatingExteriorNailingSettings.AddMissing();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Creates the folder when it is missing and returns the argument unchanged. Creation errors
    /// are ignored, so the returned path may still not exist.
    /// </summary>
    static public string GetPath(string configurationsDirectory)
    {
        try
        {
            if (!Directory.Exists(configurationsDirectory))
                Directory.CreateDirectory(configurationsDirectory);
        }
        catch
        {
        }

        return configurationsDirectory;
    }

    #endregion Persist

    #region ElementIdNameSettings

    /// <summary>
    /// The settings fields start from InitNew defaults, so a newly constructed instance is complete
    /// without loading a file.
    /// </summary>
    private ElementIdNameConfig _elementIdNameConfig = ElementIdNameConfig.InitNew();

    public ElementIdNameConfig ElementIdNameSettings
    {
      get
      { return _elementIdNameConfig; }
      set
      { _elementIdNameConfig = value; }
    }

    #endregion ElementIdNameSettings

    #region MainFrameSettings

    private MainFrameConfiguration _mainFrameConfig = MainFrameConfiguration.InitNew();

    public MainFrameConfiguration MainFrameConfig
    {
      get
      { return _mainFrameConfig; }
      set
      { _mainFrameConfig = value; }
    }

    #endregion MainFrameSettings

    #region MembraneNailingSettings

    private MembraneNailingConfig _membraneNailingConfig = MembraneNailingConfig.InitNew();

    public MembraneNailingConfig MembraneNailingSettings
    {
      get
      { return _membraneNailingConfig; }
      set
      { _membraneNailingConfig = value; }
    }

    #endregion MembraneNailingSettings

    #region CNC_NailingSettings

    private CncNailingConfiguration _cncNailingSettings = CncNailingConfiguration.InitNew();

    #endregion CNC_NailingSettings

    #region SheetingInteriorSettings

    private SheatingNailingConfig _sheatingInteriorNailingSettings = SheatingNailingConfig.InitNew();

    public SheatingNailingConfig SheatingInteriorNailingSettings
    {
      get
      { return _sheatingInteriorNailingSettings; }
      set
      { _sheatingInteriorNailingSettings = value; }
    }

    #endregion SheetingInteriorSettings

    #region SheetingExteriorSettings

    private SheatingNailingConfig _sheatingExteriorNailingSettings = SheatingNailingConfig.InitNew();

    public SheatingNailingConfig SheatingExteriorNailingSettings
    {
        get
        { return _sheatingExteriorNailingSettings; }
        set
        { _sheatingExteriorNailingSettings = value; }
    }

    #endregion SheetingExteriorSettings

    #region NailersMarkingSettings

    private NailersMarkingConfig _nailersMarkingConfig = NailersMarkingConfig.InitNew();

    public NailersMarkingConfig NailersMarkingSettings
    {
      get
      { return _nailersMarkingConfig; }
      set
      { _nailersMarkingConfig = value; }
    }

    #endregion NailersMarkingSettings

    #region SheatingTrimmingSettings

    private SheetingTrimmingConfig _sheetingTrimmingConfig = SheetingTrimmingConfig.InitNew();

    public SheetingTrimmingConfig SheetingTrimmingSettings
    {
      get { return _sheetingTrimmingConfig; }
      set { _sheetingTrimmingConfig = value; }
    }

    #endregion SheatingTrimmingSettings

    #region SidingTrimmingSettings

    private SidingTrimmingConfig _sidingTrimmingConfig = SidingTrimmingConfig.InitNew();

    public SidingTrimmingConfig SidingTrimmingSettings
    {
      get { return _sidingTrimmingConfig; }
      set { _sidingTrimmingConfig = value; }
    }

    #endregion SidingTrimmingSettings

    #region SidingNailingSettings

    /// <summary>
    /// Unlike the other settings, this list starts null and AddMissingConfigItems does not fill it,
    /// so readers must handle null.
    /// </summary>
    private List<SidingNailingConfig> _sidingNailingConfigs;

    public List<SidingNailingConfig> SidingNailingSettings
    {
      get { return _sidingNailingConfigs; }
      set { _sidingNailingConfigs = value; }
    }

    #endregion SidingNailingSettings

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion INotifyPropertyChanged Members
  }
}
