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

/// <summary>
/// Wall framing offsets shown on the settings screen. Offsets is serialized to XML, while the
/// display rows are rebuilt for each session and marked XmlIgnore.
/// </summary>
public class WallFrameOffsetInfo : IRuleParameterExtendedProvider, INotifyPropertyChanged
{
  private OffsetInfo _offsets = new OffsetInfo();
  private ObservableCollection<RuleParameterExtended> _ruleParameters;
  private ObservableCollection<RuleParameterExtended> _ruleParametersB;
  private bool _isVisible = true;
  /// <summary>
  /// Stays INVALID until assigned.
  /// </summary>
  private Mark.StudType _studsType = Mark.StudType.INVALID;

  public OffsetInfo Offsets
  {
    get => this._offsets;
    set => this._offsets = value;
  }

  /// <summary>
  /// Each call returns a fresh instance with default offsets, so nothing is shared between callers.
  /// </summary>
  public static WallFrameOffsetInfo GetConfig() => new WallFrameOffsetInfo();

  [XmlIgnore]
  public string GroupName
  {
    get => Localization.GetString("globalCaptionOffsets", "Offsets");
    // Assignments are discarded. The caption always comes from localization, with "Offsets" as the
    // fallback.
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
  /// Builds one row per offset and flag, then empties RuleParameters and puts back a single row
  /// that carries the view model. The individual rows stay in _ruleParametersB, so this must run
  /// before UpdateFromRuleParameters or ToolSettingsPropertyChanged.
  /// </summary>
  public void CreateRuleParameters(
    ToolSettings toolSettings,
    Document doc,
    string lengthFormat,
    string groupIdent)
  {
    // Any exception is swallowed, which can leave RuleParameters partly built and _ruleParametersB
    // null or from an earlier call.
    try
    {
      this._ruleParameters = new ObservableCollection<RuleParameterExtended>();
      // Left, right, top and top sloped offsets are shown with the sign flipped; bottom and bottom
      // sloped are shown as stored. For example, a stored LeftOffset of 0.5 is shown as -0.5, and
      // UpdateFromRuleParameters negates it back to 0.5. The signs here and there must stay
      // paired.
      RuleParameterExtended ruleParameterExtended1 = RuleParameterExtended.CreateLength(doc, "LeftOffset", groupIdent + Localization.GetString("globalCaptionWallEndOffsetL"), -this.Offsets.LeftOffset, lengthFormat, true, false, "");
      RuleParameterExtended ruleParameterExtended2 = RuleParameterExtended.CreateLength(doc, "RightOffset", groupIdent + Localization.GetString("globalCaptionWallEndOffsetR"), -this.Offsets.RightOffset, lengthFormat, true, false, "");
      ruleParameterExtended1.ReadOnly = true;
      ruleParameterExtended2.ReadOnly = true;
      this._ruleParameters.Add(ruleParameterExtended1);
      this._ruleParameters.Add(ruleParameterExtended2);
      RuleParameterExtended ruleParameterExtended3 = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleDoBottomOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.BottomOffsetIsNotOnFramePlane.ToString()
      };
      ruleParameterExtended3.SetDataType(typeof (bool));
      this._ruleParameters.Add(ruleParameterExtended3);
      RuleParameterExtended ruleParameterExtended4 = RuleParameterExtended.CreateLength(doc, "BottomOffset", groupIdent + Localization.GetString("globalCaptionBottomOffset"), this.Offsets.BottomOffset, lengthFormat, true, false, "");
      this._ruleParameters.Add(ruleParameterExtended4);
      RuleParameterExtended ruleParameterExtended5 = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleTopSlopedOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.TopSlopedOffsetIsNotOnFramePlane.ToString()
      };
      ruleParameterExtended5.SetDataType(typeof (bool));
      RuleParameterExtended ruleParameterExtended6 = RuleParameterExtended.CreateLength(doc, "TopSlopedOffset", groupIdent + Localization.GetString("globalCaptionTopSlopedOffset"), -this.Offsets.TopSlopedOffset, lengthFormat, true, false, "");
      RuleParameterExtended ruleParameterExtended7 = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleBottomSlopedOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.BottomSlopedOffsetIsNotOnFramePlane.ToString()
      };
      ruleParameterExtended7.SetDataType(typeof (bool));
      this._ruleParameters.Add(ruleParameterExtended7);
      RuleParameterExtended ruleParameterExtended8 = RuleParameterExtended.CreateLength(doc, "BottomSlopedOffset", groupIdent + Localization.GetString("globalCaptionBottomSlopedOffset"), this.Offsets.BottomSlopedOffset, lengthFormat, true, false, "");
      // Both sloped length rows follow the top sloped setting; there is no separate flag for the
      // bottom sloped one.
      ruleParameterExtended6.IsVisible = toolSettings.EnableTopSlopedOffset;
      ruleParameterExtended8.IsVisible = toolSettings.EnableTopSlopedOffset;
      // This overrides the initializer. Each sloped toggle shows only when its length row shows
      // and the host type is not NONE.
      ruleParameterExtended5.IsVisible = ruleParameterExtended6.IsVisible && GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None;
      ruleParameterExtended7.IsVisible = ruleParameterExtended8.IsVisible && GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None;
      this._ruleParameters.Add(ruleParameterExtended8);
      RuleParameterExtended ruleParameterExtended9 = new RuleParameterExtended()
      {
        IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.None,
        Group = this.GroupName,
        Name = "ruleTopOffsetIsHorizontal",
        Caption = groupIdent + Localization.GetString("globalCaptionApplyHorizontaly"),
        ValueString = this.Offsets.TopOffsetIsNotOnFramePlane.ToString()
      };
      ruleParameterExtended9.SetDataType(typeof (bool));
      this._ruleParameters.Add(ruleParameterExtended9);
      RuleParameterExtended ruleParameterExtended10 = RuleParameterExtended.CreateLength(doc, "TopOffset", groupIdent + Localization.GetString("globalCaptionFramingTopOffset"), -this.Offsets.TopOffset, lengthFormat, true, false, "");
      this._ruleParameters.Add(ruleParameterExtended10);
      // These are added after the top rows, so the top sloped pair ends the list.
      this._ruleParameters.Add(ruleParameterExtended5);
      this._ruleParameters.Add(ruleParameterExtended6);
      // Uses a ToList snapshot. The callback is set on the row objects themselves, so the same
      // rows copied into _ruleParametersB keep it.
      this._ruleParameters.ToList<RuleParameterExtended>().ForEach((Action<RuleParameterExtended>) (x => x.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(new Func<Document, RuleParameterExtended, string>(Validator.ValidateDouble), false)));
      WallFrameOffsetInfoVm wallFrameOffsetInfoVm = new WallFrameOffsetInfoVm()
      {
        RpLeftOffset = ruleParameterExtended1,
        RpRightOffset = ruleParameterExtended2,
        RpBottomOffset = ruleParameterExtended4,
        RpBottomSlopedOffset = ruleParameterExtended8,
        RpBottomOffsetIsHorizontal = ruleParameterExtended3,
        RpBottomSlopedOffsetIsHorizontal = ruleParameterExtended7,
        RpTopOffset = ruleParameterExtended10,
        RpTopSlopedOffset = ruleParameterExtended6,
        RpTopOffsetIsHorizontal = ruleParameterExtended9,
        RpTopSlopedOffsetIsHorizontal = ruleParameterExtended5
      };
      // The copy must happen before Clear, or _ruleParametersB would be empty. Rows are later
      // found by Name, so those strings must match exactly.
      this._ruleParametersB = new ObservableCollection<RuleParameterExtended>((IEnumerable<RuleParameterExtended>) this.RuleParameters);
      this._ruleParameters.Clear();
      RuleParameterExtended ruleParameterExtended11 = new RuleParameterExtended();
      ruleParameterExtended11.DataType = typeof (WallFrameOffsetInfoVm);
      ruleParameterExtended11.ValueObject = (object) wallFrameOffsetInfoVm;
      this._ruleParameters.Add(ruleParameterExtended11);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Throws NullReferenceException if CreateRuleParameters never completed, because
  /// _ruleParametersB is then null.
  /// </summary>
  public virtual void UpdateFromRuleParameters(Document doc)
  {
    // These numeric reads are not guarded. A row missing by Name makes Find return null and
    // throws.
    this.Offsets.LeftOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "LeftOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.LeftOffset);
    this.Offsets.RightOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "RightOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.RightOffset);
    this.Offsets.BottomOffset = this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "BottomOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.BottomOffset);
    this.Offsets.TopOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "TopOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.TopOffset);
    this.Offsets.TopSlopedOffset = -this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "TopSlopedOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.TopSlopedOffset);
    this.Offsets.BottomSlopedOffset = this._ruleParametersB.ToList<RuleParameterExtended>().Find((Predicate<RuleParameterExtended>) (x => x.Name == "BottomSlopedOffset")).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offsets.BottomSlopedOffset);
    // The first missing flag row throws and is swallowed here. Flags already read stay assigned,
    // and later ones keep their old values.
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
  /// Reacts only when the sender is the "enableTopSlopedOffset" row. Only the two sloped length
  /// rows change here; their horizontal toggles keep the visibility set at creation. Missing rows
  /// or an unbuilt list are swallowed.
  /// </summary>
  public void ToolSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    try
    {
      if (!(sender is RuleParameterExtended ruleParameterExtended) || !(ruleParameterExtended.Name == "enableTopSlopedOffset"))
        return;
      this._ruleParametersB.FirstOrDefault<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "TopSlopedOffset")).IsVisible = ruleParameterExtended.GetValueBoolean();
      this._ruleParametersB.FirstOrDefault<RuleParameterExtended>((Func<RuleParameterExtended, bool>) (x => x.Name == "BottomSlopedOffset")).IsVisible = ruleParameterExtended.GetValueBoolean();
    }
    catch
    {
    }
  }

  [XmlIgnore]
  public string TAG
  {
    // Mirrors GroupName; assignments are discarded.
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
