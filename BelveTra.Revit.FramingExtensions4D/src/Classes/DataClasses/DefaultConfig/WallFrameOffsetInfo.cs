/*
 * Holds a wall framing offset configuration and turns it into editable rule parameters and back.
 * CreateRuleParameters builds ten entries from Offsets: six lengths and four "apply horizontally"
 * flags. It keeps them in _ruleParametersB and exposes only one wrapper entry, holding a
 * WallFrameOffsetInfoVm, through RuleParameters. UpdateFromRuleParameters reads the edited entries
 * from _ruleParametersB back into Offsets. ToolSettingsPropertyChanged shows or hides the two
 * sloped length entries when the tool setting changes. Both of these depend on
 * CreateRuleParameters having run first.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using Ac.Mui;

#nullable disable
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;

public class WallFrameOffsetInfo : IRuleParameterExtendedProvider, INotifyPropertyChanged
{
  /// <summary>
  /// Offsets carries no XmlIgnore, so it is the part of this class that XML serialization writes;
  /// the UI-related properties below are excluded.
  /// </summary>
  private OffsetInfo _offsets = new OffsetInfo();
  private ObservableCollection<RuleParameterExtended> _ruleParameters;
  /// <summary>
  /// Holds the ten individual entries after CreateRuleParameters; the update and visibility methods
  /// look entries up here by Name.
  /// </summary>
  private ObservableCollection<RuleParameterExtended> _ruleParametersB;
  private bool _isVisible = true;
  /// <summary>
  /// Stays INVALID until a caller assigns StudsType.
  /// </summary>
  private Mark.StudType _studsType = Mark.StudType.INVALID;

  public OffsetInfo Offsets
  {
    get => this._offsets;
    set => this._offsets = value;
  }

  /// <summary>
  /// Returns a fresh instance with a default OffsetInfo; nothing is read from a document or stored
  /// settings.
  /// </summary>
  public static WallFrameOffsetInfo GetConfig() => new WallFrameOffsetInfo();

  [XmlIgnore]
  public string GroupName
  {
    // Always returns the localized caption; the setter discards any value, and TAG returns this
    // same text.
    get => Localization.GetString("globalCaptionOffsets", "Offsets");
    set
    {
    }
  }

  [XmlIgnore]
  public bool IsVisible
  {
    get => this._isVisible;
    set => this._isVisible = value;
  }

  [XmlIgnore]
  public ObservableCollection<RuleParameterExtended> RuleParameters
  {
    get => this._ruleParameters;
    set => this._ruleParameters = value;
  }

  /// <summary>
  /// All construction runs inside a catch-all, so a failure part-way leaves _ruleParameters partly
  /// filled and _ruleParametersB unassigned, with no error reported.
  /// </summary>
  public void CreateRuleParameters(
    ToolSettings toolSettings,
    Document doc,
    string lengthFormat,
    string groupIdent)
  {
    try
    {
      this._ruleParameters = new ObservableCollection<RuleParameterExtended>();
      // Left, right, top and top sloped offsets are shown negated: a stored LeftOffset of 0.5
      // appears as -0.5, and UpdateFromRuleParameters negates again to restore 0.5.
      RuleParameterExtended rpLeftOffset = RuleParameterExtended.CreateLength(doc, "LeftOffset", groupIdent + Localization.GetString("globalCaptionWallEndOffsetL"), -this.Offsets.LeftOffset, lengthFormat, true, false, "");
      RuleParameterExtended rpRightOffset = RuleParameterExtended.CreateLength(doc, "RightOffset", groupIdent + Localization.GetString("globalCaptionWallEndOffsetR"), -this.Offsets.RightOffset, lengthFormat, true, false, "");
      // Left and right offsets are display-only; UpdateFromRuleParameters still reads them back,
      // so they return their shown value unchanged.
      rpLeftOffset.ReadOnly = true;
      rpRightOffset.ReadOnly = true;
      this._ruleParameters.Add(rpLeftOffset);
      this._ruleParameters.Add(rpRightOffset);
      // Each "apply horizontally" flag is shown only when GLOBAL_STATE.FRAME_HOST_TYPE is not
      // None; its value is the stored bool rendered as text.
      RuleParameterExtended rpBottomOffsetIsHorizontal = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleDoBottomOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.BottomOffsetIsNotOnFramePlane.ToString()
      };
      rpBottomOffsetIsHorizontal.SetDataType(typeof (bool));
      this._ruleParameters.Add(rpBottomOffsetIsHorizontal);
      // Bottom and bottom sloped offsets are not negated, unlike the left, right and top values.
      RuleParameterExtended rpBottomOffset = RuleParameterExtended.CreateLength(doc, "BottomOffset", groupIdent + Localization.GetString("globalCaptionBottomOffset"), this.Offsets.BottomOffset, lengthFormat, true, false, "");
      this._ruleParameters.Add(rpBottomOffset);
      // The top sloped pair is created here but added only at the end, so it is listed after the
      // top offset.
      RuleParameterExtended rpTopSlopedOffsetIsHorizontal = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleTopSlopedOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.TopSlopedOffsetIsNotOnFramePlane.ToString()
      };
      rpTopSlopedOffsetIsHorizontal.SetDataType(typeof (bool));
      RuleParameterExtended rpTopSlopedOffset = RuleParameterExtended.CreateLength(doc, "TopSlopedOffset", groupIdent + Localization.GetString("globalCaptionTopSlopedOffset"), -this.Offsets.TopSlopedOffset, lengthFormat, true, false, "");
      RuleParameterExtended rpBottomSlopedOffsetIsHorizontal = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleBottomSlopedOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.BottomSlopedOffsetIsNotOnFramePlane.ToString()
      };
      rpBottomSlopedOffsetIsHorizontal.SetDataType(typeof (bool));
      this._ruleParameters.Add(rpBottomSlopedOffsetIsHorizontal);
      RuleParameterExtended rpBottomSlopedOffset = RuleParameterExtended.CreateLength(doc, "BottomSlopedOffset", groupIdent + Localization.GetString("globalCaptionBottomSlopedOffset"), this.Offsets.BottomSlopedOffset, lengthFormat, true, false, "");
      // Both sloped lengths follow the EnableTopSlopedOffset tool setting, including the bottom
      // sloped one.
      rpTopSlopedOffset.IsVisible = toolSettings.EnableTopSlopedOffset;
      rpBottomSlopedOffset.IsVisible = toolSettings.EnableTopSlopedOffset;
      // This replaces the visibility set in the sloped flags' initializers: a sloped flag shows
      // only if its length shows and a frame host type is set.
      rpTopSlopedOffsetIsHorizontal.IsVisible = rpTopSlopedOffset.IsVisible && GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None;
      rpBottomSlopedOffsetIsHorizontal.IsVisible = rpBottomSlopedOffset.IsVisible && GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None;
      this._ruleParameters.Add(rpBottomSlopedOffset);
      RuleParameterExtended rpTopOffsetIsHorizontal = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleTopOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.TopOffsetIsNotOnFramePlane.ToString()
      };
      rpTopOffsetIsHorizontal.SetDataType(typeof (bool));
      this._ruleParameters.Add(rpTopOffsetIsHorizontal);
      RuleParameterExtended rpTopOffset = RuleParameterExtended.CreateLength(doc, "TopOffset", groupIdent + Localization.GetString("globalCaptionFramingTopOffset"), -this.Offsets.TopOffset, lengthFormat, true, false, "");
      this._ruleParameters.Add(rpTopOffset);
      this._ruleParameters.Add(rpTopSlopedOffsetIsHorizontal);
      this._ruleParameters.Add(rpTopSlopedOffset);
      // Each of the ten entries, including the four bool flags, gets the ValidateDouble callback
      // wrapped in a WeakFunc; ToList iterates over a copy of the collection.
      this._ruleParameters.ToList<RuleParameterExtended>().ForEach((Action<RuleParameterExtended>) (x => x.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(new Func<Document, RuleParameterExtended, string>(Validator.ValidateDouble), false)));
      WallFrameOffsetInfoVm wallFrameOffsetInfoVm = new WallFrameOffsetInfoVm()
      {
        RpLeftOffset = rpLeftOffset,
        RpRightOffset = rpRightOffset,
        RpBottomOffset = rpBottomOffset,
        RpBottomSlopedOffset = rpBottomSlopedOffset,
        RpBottomOffsetIsHorizontal = rpBottomOffsetIsHorizontal,
        RpBottomSlopedOffsetIsHorizontal = rpBottomSlopedOffsetIsHorizontal,
        RpTopOffset = rpTopOffset,
        RpTopSlopedOffset = rpTopSlopedOffset,
        RpTopOffsetIsHorizontal = rpTopOffsetIsHorizontal,
        RpTopSlopedOffsetIsHorizontal = rpTopSlopedOffsetIsHorizontal
      };
      // The copy must come before Clear, or the individual entries would be lost; RuleParameters
      // then returns only the single view-model entry.
      this._ruleParametersB = new ObservableCollection<RuleParameterExtended>((IEnumerable<RuleParameterExtended>) this.RuleParameters);
      this._ruleParameters.Clear();
      RuleParameterExtended rpOffsetsVm = new RuleParameterExtended();
      rpOffsetsVm.DataType = typeof (WallFrameOffsetInfoVm);
      rpOffsetsVm.ValueObject = (object) wallFrameOffsetInfoVm;
      this._ruleParameters.Add(rpOffsetsVm);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Precondition: CreateRuleParameters must have filled _ruleParametersB. The length reads sit
  /// outside any try, so a missing entry or null list throws from here.
  /// </summary>
  public virtual void UpdateFromRuleParameters(Document doc)
  {
    // The current stored offset is passed along with the document; the leading minus undoes the
    // negation applied when the entry was built.
    this.Offsets.LeftOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "LeftOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.LeftOffset);
    this.Offsets.RightOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "RightOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.RightOffset);
    this.Offsets.BottomOffset = this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "BottomOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.BottomOffset);
    this.Offsets.TopOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "TopOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.TopOffset);
    this.Offsets.TopSlopedOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "TopSlopedOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.TopSlopedOffset);
    this.Offsets.BottomSlopedOffset = this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "BottomSlopedOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.BottomSlopedOffset);
    // Flags are read in order inside a catch-all; if one lookup throws, that flag and those after
    // it keep their previous values.
    try
    {
      this.Offsets.BottomOffsetIsNotOnFramePlane = this._ruleParametersB.First<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "ruleDoBottomOffsetIsHorizontal")).GetValueBoolean();
      this.Offsets.TopSlopedOffsetIsNotOnFramePlane = this._ruleParametersB.First<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "ruleTopSlopedOffsetIsHorizontal")).GetValueBoolean();
      this.Offsets.BottomSlopedOffsetIsNotOnFramePlane = this._ruleParametersB.First<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "ruleBottomSlopedOffsetIsHorizontal")).GetValueBoolean();
      this.Offsets.TopOffsetIsNotOnFramePlane = this._ruleParametersB.First<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "ruleTopOffsetIsHorizontal")).GetValueBoolean();
    }
    catch
    {
    }
  }

  public event PropertyChangedEventHandler PropertyChanged;

  /// <summary>
  /// Reacts only when the sender is a RuleParameterExtended named enableTopSlopedOffset; any other
  /// change returns at once.
  /// </summary>
  public void ToolSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    try
    {
      if (!(sender is RuleParameterExtended changedParameter) || !(changedParameter.Name == "enableTopSlopedOffset"))
        return;
      // Only the two sloped length entries are toggled; their horizontal flags keep the visibility
      // set in CreateRuleParameters. A missing entry or unset list throws, and the catch-all
      // absorbs it.
      this._ruleParametersB.FirstOrDefault<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "TopSlopedOffset")).IsVisible = changedParameter.GetValueBoolean();
      this._ruleParametersB.FirstOrDefault<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "BottomSlopedOffset")).IsVisible = changedParameter.GetValueBoolean();
    }
    catch
    {
    }
  }

  [XmlIgnore]
  public string TAG
  {
    get => this.GroupName;
    set
    {
    }
  }

  public string DisplayName { get; set; }

  public Mark.StudType StudsType
  {
    get => this._studsType;
    set => this._studsType = value;
  }
}
