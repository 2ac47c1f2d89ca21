/*
 * Holds the editable settings for one layout axis of a smart-detail rule and keeps its UI enable
 * flags and labels consistent with them. Setters store a value and then raise change notifications
 * by name through OnPropertyChanged. PropertyChangedMY reacts to changes of LayoutRule,
 * LayoutDirection and Location: it enables or disables groups of inputs, may force a different
 * LayoutRule, and swaps localized labels. Start and end offsets can be given as an absolute value
 * or as a fraction of the curve; the derived IsEnabled… flags make the two mutually exclusive.
 * GetStartOffsetDistance and GetEndOffsetDistance turn these settings into a distance for a given
 * Revit curve.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Resources;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using Localization = Ac.Mui.Localization;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;
using LayoutRule = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutRule;
using LayoutDirection = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.LayoutDirection;
using ExpanderOptions = BelveTra.Common.UI.ConfigurableWindowSettings;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Derives from TypeElementData, which supplies OnPropertyChanged, LocationName and the
    /// PropertyChangedMY hook overridden below. Clone copies the instance shallowly.
    /// </summary>
    public class XAxisSettings : TypeElementData, ICloneable
    {

        #region Private memder


        private Location _location;
        private LayoutDirection _layoutDirection;
        private LayoutRule layoutRule;
        private bool _isEnabledRelativeToLength;
        private double _endOffset;
        private double _startOffset;
        private double _startOffsetRelativeToLength;
        private double _endOffsetRelativeToLength;
        private double _sideOffset = 0;
        private double _startLayoutRotate = 0;
        private double _endLayoutRotate = 0;
        private double _centerLayoutRotate = 0;
        private bool _isRotated90Degrees;
        /// <summary>
        /// Read from localization when the instance is constructed. PropertyChangedMY later
        /// switches it between the center and start rotation labels.
        /// </summary>
        private string _labelStartCenterRotate = Localization.GetString("labelCenterLayoutRotate");
        private string _displayName = "Layout Axis";
        /// <summary>
        /// These defaults (1 for spacing and count, 0.5 for the relative position) apply until a
        /// loaded or edited value replaces them.
        /// </summary>
        private double _fixedmaxDistance = 1;
        private double _relativeToLength = 0.5;
        private int _fixedNumberInteger = 1;
        private double _fixedNumber = 1;
        /// <summary>
        /// Cached copy of the expander state; the Expandered getter overwrites it from the shared
        /// options file on every read.
        /// </summary>
        private bool _expandered = false;
        /// <summary>
        /// Initial enable states of the inputs; PropertyChangedMY rewrites them whenever LayoutRule
        /// or LayoutDirection changes.
        /// </summary>
        private bool _enableOffsets = true;
        private bool _isEnabledFixedNumber = true;
        private bool _isEnabledFixedDistance = true;
        private bool _isEnabledLayoutRule = false;
        private bool _isEnabledStartExtension = false;
        private bool _isEnabledStartRotation = true;
        private bool _isEnabledEndExtension = false;
        [XmlIgnore]
        private string _labelMaxDistanceValue = Localization.GetString("labelFixedSpacing");
        [XmlIgnore]
        private string _labelFixedNumberValue = Localization.GetString("labelFixedNumber");
        /// <summary>
        /// Plain stored values; their properties raise no change notification.
        /// </summary>
        private double _splitEndOffset = 0;
        private double _freeEndOffset = 0;

        public double SplitEndOffset { get => _splitEndOffset; set => _splitEndOffset = value; }
        public double FreeEndOffset { get => _freeEndOffset; set => _freeEndOffset = value; }
        /// <summary>
        /// Each instance gets its own RuleActivationLimits, but a Clone shares this same object
        /// with its source.
        /// </summary>
        public RuleActivationLimits RuleActivationConstraints { get; set; } = new RuleActivationLimits();

        #endregion


        /// <summary>
        /// Public backing field of LayoutPrecision; writing it directly skips the "LayoutPrecision"
        /// notification.
        /// </summary>
        public double _layoutPrecision = 0;
        #region Properties

        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }



        public double SideOffset
        {
            get
            {
                return _sideOffset;
            }
            set
            {
                _sideOffset = value;
            }
        }

        /// <summary>
        /// StartOffset and StartOffsetRelativeToLength exclude each other through
        /// IsEnabledStartOffset and IsEnabledStartRelativeLength, so their setters refresh those
        /// flags.
        /// </summary>
        public double StartOffset
        {
            get
            {
                return _startOffset;
            }
            set
            {
                _startOffset = value;
                // Raises the derived start flags rather than "StartOffset" itself, so a nonzero
                // value immediately disables the relative-to-length input.
                StartRelatedFieldChanged();
            }
        }

        public double EndOffset
        {
            get
            {
                return _endOffset;
            }
            set
            {
                _endOffset = value;
                // Same as the start side: a nonzero EndOffset disables the end relative-to-length
                // input through EndRelatedFieldChanged.
                EndRelatedFieldChanged();
            }
        }

        /// <summary>
        /// Fraction of the curve's normalized parameter; GetStartOffsetDistance only uses it when
        /// it is above zero and within 0..1.
        /// </summary>
        public double StartOffsetRelativeToLength
        {
            get
            {
                return _startOffsetRelativeToLength;
            }
            set
            {
                _startOffsetRelativeToLength = value;
                StartRelatedFieldChanged();
            }
        }

        public double EndOffsetRelativeToLength
        {
            get
            {
                return _endOffsetRelativeToLength;
            }
            set
            {
                _endOffsetRelativeToLength = value;
                EndRelatedFieldChanged();
            }
        }
        /// <summary>
        /// Bound label text, set by PropertyChangedMY to the center rotation label or to the start
        /// rotation label depending on LayoutDirection.
        /// </summary>
        public string LabelStartCenterRotate
        {
            get
            {
                return _labelStartCenterRotate;
            }
            set
            {
                _labelStartCenterRotate = value;
                OnPropertyChanged("LabelStartCenterRotate");
            }
        }


        public double StartLayoutRotate
        {
            get
            {
                return _startLayoutRotate;
            }
            set
            {
                _startLayoutRotate = value;
                OnPropertyChanged("StartLayoutRotate");
            }
        }

        public double EndLayoutRotate
        {
            get
            {
                return _endLayoutRotate;
            }
            set
            {
                _endLayoutRotate = value;
                OnPropertyChanged("EndLayoutRotate");
            }
        }
        /// <summary>
        /// Passed to DetailsLayoutPrecisionManager, which adjusts the distances computed from
        /// relative offsets.
        /// </summary>
        public double LayoutPrecision
        {
            get
            {
                return _layoutPrecision;
            }
            set
            {
                _layoutPrecision = value;
                OnPropertyChanged("LayoutPrecision");
            }
        }

        public double CenterLayoutRotate
        {
            get
            {
                return _centerLayoutRotate;
            }
            set
            {
                _centerLayoutRotate = value;
                OnPropertyChanged("CenterLayoutRotate");
            }
        }

        public Location Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        public LayoutDirection LayoutDirection
        {
            get
            {
                return _layoutDirection;
            }
            set
            {
                _layoutDirection = value;
                OnPropertyChanged("LayoutDirection");
            }
        }
        /// <summary>
        /// A fixed layout: the details keep the spacing the rule gives instead of their own length.
        /// </summary>
        [XmlIgnore]
        public bool IsFixed => LayoutRule == LayoutRule.Fixed;

        /// <summary>
        /// Changing the rule raises "LayoutRule", which PropertyChangedMY handles by updating the
        /// count and distance inputs and their labels; IsFixed reads this value but gets no
        /// notification of its own.
        /// </summary>
        public LayoutRule LayoutRule
        {
            get
            {
                return layoutRule;
            }
            set
            {
                layoutRule = value;
                OnPropertyChanged("LayoutRule");
            }
        }

        public double FixedMaximalDistance
        {
            get
            {
                return _fixedmaxDistance;
            }
            set
            {
                _fixedmaxDistance = value;
                OnPropertyChanged("FixedMaximalDistance");
            }
        }

        public double RelativeToLength
        {
            get
            {
                return _relativeToLength;
            }
            set
            {
                _relativeToLength = value;
                OnPropertyChanged("RelativeToLength");
            }
        }
        /// <summary>
        /// FixedNumberInteger and FixedNumber are stored independently; setting one does not update
        /// the other.
        /// </summary>
        public int FixedNumberInteger
        {
            get
            {
                return _fixedNumberInteger;
            }
            set
            {
                _fixedNumberInteger = value;
                OnPropertyChanged("FixedNumberInteger");
            }
        }
        public double FixedNumber
        {
            get
            {
                return _fixedNumber;
            }
            set
            {
                _fixedNumber = value;
                OnPropertyChanged("FixedNumber");
            }
        }

        public string LabelFixedNumberValue
        {
            get
            {
                return _labelFixedNumberValue;
            }
            set
            {
                _labelFixedNumberValue = value;
                OnPropertyChanged("LabelFixedNumberValue");
            }
        }
        public bool IsRotated90Degrees
        {
            get
            {
                return _isRotated90Degrees;
            }
            set
            {
                _isRotated90Degrees = value;
                OnPropertyChanged("IsRotated90Degrees");
            }
        }

        /// <summary>
        /// Label shown for the distance input; its value is chosen by
        /// GetDescriptionForLabelDistance.
        /// </summary>
        public string LabelMaxDistanceValue
        {
            get
            {
                // If the stored label equals the localized fixed-distance text, the getter
                // replaces it with the fixed-spacing text; the field changes silently, with no
                // notification.
                if (_labelMaxDistanceValue == Localization.GetString("labelFixedDistance"))
                {
                    _labelMaxDistanceValue = Localization.GetString("labelFixedSpacing");
                }
                return _labelMaxDistanceValue;
            }
            set
            {
                _labelMaxDistanceValue = value;
                OnPropertyChanged("LabelMaxDistanceValue");
            }
        }
        /// <summary>
        /// Expander state is shared through one options file, not kept per instance, so every
        /// XAxisSettings reports the same persisted value.
        /// </summary>
        [XmlIgnore]
        public bool Expandered
        {
            get
            {
                // Re-reads the file on each get; if no options are found the last cached value is
                // returned.
                ExpanderOptions optio = ExpanderOptions.Get("ExpanderOptions.xml");
                if (optio != null)
                {
                    _expandered = optio.IsExpanded;
                }
                return _expandered;
            }
            set
            {
                _expandered = value;
                // Writes a fresh options object holding only IsExpanded, then persists it before
                // notifying.
                ExpanderOptions optio = new ExpanderOptions();
                optio.IsExpanded = _expandered;
                optio.Pesisit("ExpanderOptions.xml");
                OnPropertyChanged("Expandered");
            }
        }
        #region Private properties

        /// <summary>
        /// Cleared by PropertyChangedMY when the direction is ByGravityPoint and set again for
        /// every other direction.
        /// </summary>
        [XmlIgnore]
        public bool EnableOffsets
        {
            get
            {
                return _enableOffsets;
            }
            set
            {
                _enableOffsets = value;
                OnPropertyChanged("EnableOffsets");
            }
        }

        [XmlIgnore]
        public bool IsEnabledFixedNumber
        {
            get
            {
                return _isEnabledFixedNumber;
            }
            set
            {
                _isEnabledFixedNumber = value;
                OnPropertyChanged("IsEnabledFixedNumber");
            }
        }

        [XmlIgnore]
        public bool IsEnabledFixedDistance
        {
            get
            {
                return _isEnabledFixedDistance;
            }
            set
            {
                _isEnabledFixedDistance = value;
                OnPropertyChanged("IsEnabledFixedDistance");
            }
        }

        [XmlIgnore]
        public bool IsEnabledRelativeToLength
        {
            get
            {
                return _isEnabledRelativeToLength;
            }
            set
            {
                _isEnabledRelativeToLength = value;
                OnPropertyChanged("IsEnabledRelativeToLength");
            }
        }
        [XmlIgnore]
        public bool IsEnabledLayoutPrecision
        {
            // Equivalent to: rule is FixedNumberAndRelativeToLength, or either end's
            // relative-length input is enabled. Example: rule fixednumber, end extension enabled,
            // EndOffset 0 gives true; the same rule with both extensions disabled gives false.
            get => !(LayoutRule != LayoutRule.FixedNumberAndRelativeToLength && !IsEnabledEndRelativeLength) || IsEnabledStartRelativeLength;
        }
        
        
        [XmlIgnore]
        public bool IsEnabledLayoutRule
        {
            get
            {
                return _isEnabledLayoutRule;
            }
            set
            {
                _isEnabledLayoutRule = value;
                OnPropertyChanged("IsEnabledLayoutRule");
            }
        }

        /// <summary>
        /// Turning an extension on or off changes three derived flags, so the setter goes through
        /// StartRelatedFieldChanged instead of a single notification.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledStartExtension
        {
            get
            {
                return _isEnabledStartExtension;
            }
            set
            {
                _isEnabledStartExtension = value;
                StartRelatedFieldChanged();
            }
        }

        /// <summary>
        /// Refreshes every start-side flag that depends on IsEnabledStartExtension, StartOffset or
        /// StartOffsetRelativeToLength; called from each of those setters.
        /// </summary>
        private void StartRelatedFieldChanged()
        {
            OnPropertyChanged("IsEnabledStartExtension");
            OnPropertyChanged("IsEnabledStartRelativeLength");
            OnPropertyChanged("IsEnabledStartOffset");
        }

        [XmlIgnore]
        public bool IsEnabledStartRotation
        {
            get
            {
                return _isEnabledStartRotation;
            }
            set
            {
                _isEnabledStartRotation = value;
                OnPropertyChanged("IsEnabledStartRotation");
            }
        }

        [XmlIgnore]
        public bool IsEnabledEndExtension
        {
            get
            {
                return _isEnabledEndExtension;
            }
            set
            {
                _isEnabledEndExtension = value;
                EndRelatedFieldChanged();
            }
        }

        /// <summary>
        /// End-side counterpart of StartRelatedFieldChanged, called from the EndOffset,
        /// EndOffsetRelativeToLength and IsEnabledEndExtension setters.
        /// </summary>
        private void EndRelatedFieldChanged()
        {
            OnPropertyChanged("IsEnabledEndExtension");
            OnPropertyChanged("IsEnabledEndRelativeLength");
            OnPropertyChanged("IsEnabledEndOffset");
        }

        [XmlIgnore]
        public bool IsEnabledEndRelativeLength
        {
            // The relative end input is available only while the end extension is on and EndOffset
            // is zero; for example EndOffset 0.5 locks it.
            get => IsEnabledEndExtension && DoubleUtilities.IsZero(EndOffset);
        }

        [XmlIgnore]
        public bool IsEnabledStartRelativeLength
        {
            // Start relative input follows the same rule: StartOffset must be zero and the start
            // extension enabled.
            get => IsEnabledStartExtension && DoubleUtilities.IsZero(StartOffset);
        }

        [XmlIgnore]
        public bool IsEnabledStartOffset
        {
            // The absolute start offset is editable only while the relative start value is zero,
            // which completes the mutual exclusion with IsEnabledStartRelativeLength.
            get => IsEnabledStartExtension && DoubleUtilities.IsZero(StartOffsetRelativeToLength);
        }

        [XmlIgnore]
        public bool IsEnabledEndOffset
        {
            // End counterpart: EndOffsetRelativeToLength must be zero for the absolute end offset
            // to be editable.
            get => IsEnabledEndExtension && DoubleUtilities.IsZero(EndOffsetRelativeToLength);
        }

        #endregion Private properties



        #endregion




        #region Public methods

        /// <summary>
        /// Runs the base handling first, then dispatches on the changed property name. Only
        /// "LayoutRule", "LayoutDirection" and "Location" are handled here; other names fall
        /// through with no effect.
        /// </summary>
        public override void PropertyChangedMY(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.PropertyChangedMY(sender, e);
            string propname = e.PropertyName;
            // Any exception in the handlers is swallowed, so flags and labels already set before
            // the failure stay as they are.
            try
            {
                if (propname == "LayoutRule")
                {
                    // Relative-to-length input is enabled for exactly one rule and disabled for
                    // all others.
                    IsEnabledRelativeToLength = LayoutRule == LayoutRule.FixedNumberAndRelativeToLength;
                    // fixednumber enables only the count input; its label changes only for the
                    // StartEnd direction.
                    if (LayoutRule == LayoutRule.fixednumber)
                    {
                        IsEnabledFixedNumber = true;
                        IsEnabledFixedDistance = false;
                        if (LayoutDirection == LayoutDirection.StartEnd)
                            GetDescriptionForLabelNumber(FixedNumberValue.fixednumber);

                    }
                    else if (LayoutRule == LayoutRule.fixedmaxdistance)
                    {
                        IsEnabledFixedNumber = false;
                        IsEnabledFixedDistance = true;
                        // fixedmaxdistance and FixedSpacing both enable only the distance input
                        // but select different label texts.
                        GetDescriptionForLabelDistance(MaxDistancerValue.fixedmaximaldistance);
                    }
                    else if (LayoutRule == LayoutRule.FixedSpacing)
                    {
                        IsEnabledFixedNumber = false;
                        IsEnabledFixedDistance = true;
                        GetDescriptionForLabelDistance(MaxDistancerValue.fixeddistance);
                    }
                    else
                    {
                        // Any other rule (for example fixednumberAndfixeddistance or
                        // FixedNumberAndRelativeToLength) enables both count and distance.
                        IsEnabledFixedNumber = true;
                        IsEnabledFixedDistance = true;
                        GetDescriptionForLabelDistance(MaxDistancerValue.fixeddistance);

                        if (LayoutDirection == LayoutDirection.StartEnd)
                            GetDescriptionForLabelNumber(FixedNumberValue.endandatartfixednumber);
                        // If the description lookup produced an empty label, the resource text for
                        // the maximal-distance label is used instead.
                        if (string.IsNullOrEmpty(LabelMaxDistanceValue))
                        {
                            LabelMaxDistanceValue = Resources.ResourceSmartDetails.ResourceManager.GetString("labelFixedMaximalDistance");
                        }
                    }
                    // IsEnabledLayoutPrecision depends on LayoutRule, so it is refreshed after
                    // every rule change.
                    OnPropertyChanged("IsEnabledLayoutPrecision");
                }
                else if (propname == "LayoutDirection")
                {
                    // By-gravity-point layouts disable the offset inputs; every other direction
                    // enables them again.
                    if (LayoutDirection == LayoutDirection.ByGravityPoint)
                    {
                        EnableOffsets = false;
                    }
                    else
                    {
                        EnableOffsets = true;
                    }
                    // These four directions lay out from a fixed reference, so both extensions are
                    // turned off and default labels are restored.
                    if (LayoutDirection == LayoutDirection.StartEnd ||
                        LayoutDirection == LayoutDirection.ByGravityPoint ||
                        LayoutDirection == LayoutDirection.ConnectedEnd ||
                        LayoutDirection == LayoutDirection.ConnectionCenter)
                    {

                        // Only ByGravityPoint keeps the rule selectable; it keeps
                        // FixedNumberAndRelativeToLength if already chosen and otherwise forces
                        // fixednumberAndfixeddistance.
                        if (LayoutDirection == LayoutDirection.ByGravityPoint)
                        {
                            if (LayoutRule == LayoutRule.FixedNumberAndRelativeToLength)
                            {
                                IsEnabledRelativeToLength = true;
                            }
                            else
                            {
                                LayoutRule = LayoutRule.fixednumberAndfixeddistance;
                            }
                            IsEnabledLayoutRule = true;
                        }
                        else
                        {
                            // StartEnd, ConnectedEnd and ConnectionCenter force
                            // fixednumberAndfixeddistance and lock both the rule and the
                            // relative-to-length input.
                            LayoutRule = LayoutRule.fixednumberAndfixeddistance;
                            IsEnabledLayoutRule = false;
                            IsEnabledRelativeToLength = false;
                        }
                        IsEnabledStartExtension = false;
                        IsEnabledEndExtension = false;
                        IsEnabledStartRotation = true;
                        GetDescriptionForLabelNumber(FixedNumberValue.fixednumber);
                        GetDescriptionForLabelDistance(MaxDistancerValue.fixeddistance);
                        LabelStartCenterRotate = Localization.GetString("labelCenterLayoutRotate");
                        OnPropertyChanged("IsEnabledLayoutPrecision");
                        // Returns early, which skips the shared notification after the branches;
                        // that is why IsEnabledLayoutPrecision is raised just above.
                        return;
                    }
                    else if (LayoutDirection == LayoutDirection.End)
                    {

                        // End direction: only the end side can be extended, and start rotation is
                        // disabled.
                        GetDescriptionForLabelNumber(FixedNumberValue.endfixednumber);
                        IsEnabledStartRotation = false;
                        IsEnabledLayoutRule = true;
                        IsEnabledStartExtension = false;
                        IsEnabledEndExtension = true;
                        // FixedSpacing is kept for the End direction; any other rule is replaced
                        // by fixednumberAndfixeddistance.
                        if (LayoutRule != LayoutRule.FixedSpacing)
                            LayoutRule = LayoutRule.fixednumberAndfixeddistance;
                    }
                    else if (LayoutDirection == LayoutDirection.Start)
                    {

                        // Start direction mirrors End: only the start extension is enabled, and
                        // the rotation label becomes the start-rotation text.
                        GetDescriptionForLabelNumber(FixedNumberValue.startfixednumber);
                        IsEnabledStartRotation = true;
                        IsEnabledLayoutRule = true;
                        IsEnabledStartExtension = true;
                        IsEnabledEndExtension = false;
                        LabelStartCenterRotate = Localization.GetString("labelStartRotate");
                        if (LayoutRule != LayoutRule.FixedSpacing)
                            LayoutRule = LayoutRule.fixednumberAndfixeddistance;
                    }
                    else
                    {
                        // Remaining directions enable both extensions and pick the count label
                        // based on the rule and direction.
                        if (LayoutRule == LayoutRule.fixednumber && LayoutDirection == LayoutDirection.StartEnd)
                            GetDescriptionForLabelNumber(FixedNumberValue.fixednumber);
                        else
                            GetDescriptionForLabelNumber(FixedNumberValue.endandatartfixednumber);
                        IsEnabledStartRotation = true;
                        IsEnabledLayoutRule = true;
                        IsEnabledStartExtension = true;
                        IsEnabledEndExtension = true;
                        LabelStartCenterRotate = Localization.GetString("labelStartRotate");
                    }
                    // The extension flags just changed affect IsEnabledLayoutPrecision through the
                    // relative-length flags, so it is refreshed here.
                    OnPropertyChanged("IsEnabledLayoutPrecision");
                }
                else if (propname == "Location")
                {
                    // Keeps the inherited LocationName text in step with the enum value.
                    LocationName = Location.ToString();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the label text for the distance input from DetailSettings.GetDescription for the
        /// given value and stores it through LabelMaxDistanceValue, which raises its notification.
        /// </summary>
        public void GetDescriptionForLabelDistance(MaxDistancerValue type)
        {
            LabelMaxDistanceValue = DetailSettings.GetDescription(type);
        }

        /// <summary>
        /// Shallow copy: value fields are duplicated, but reference members such as
        /// RuleActivationConstraints are shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Uses the enum's description as the count label and stores it through the notifying
        /// property.
        /// </summary>
        private void GetDescriptionForLabelNumber(FixedNumberValue type)
        {
            LabelFixedNumberValue = type.GetDescription();
        }

        #endregion // Private methods

        #region GetOffsetDistances methods
        /// <summary>
        /// Returns the absolute StartOffset unless a usable relative offset is set. Example:
        /// StartOffsetRelativeToLength 0.25 on a bound curve evaluates the point at normalized
        /// parameter 0.25 and measures from the curve's index-0 end point.
        /// </summary>
        public double GetStartOffsetDistance(Curve curve)
        {
            // A relative value of zero or less means "not used", so the absolute offset applies.
            if (DoubleUtilities.IsMoreThenZero(StartOffsetRelativeToLength))
            {
                // Unbound curves have no 0..1 normalized range, and a null curve or an
                // out-of-range fraction also falls back to StartOffset.
                if (curve != null && curve.IsBound && DoubleUtilities.IsBetween(StartOffsetRelativeToLength, 0, 1))
                {
                    // Curve.Evaluate with true treats the fraction as a normalized parameter;
                    // GetDistance also receives StartOffset as its second argument.
                    double distance = CurveUtils.GetEndPoint(curve, 0).GetDistance(curve.Evaluate(StartOffsetRelativeToLength, true), StartOffset);
                    // The computed distance is passed through the precision manager built from
                    // LayoutPrecision; the fallback StartOffset is returned without that
                    // adjustment.
                    return new DetailsLayoutPrecisionManager(LayoutPrecision).Apply(distance);
                }
            }
            return StartOffset;
        }

        /// <summary>
        /// Same decision sequence as GetStartOffsetDistance, using EndOffsetRelativeToLength and
        /// EndOffset; a fraction of zero, a null or unbound curve, or an out-of-range value returns
        /// EndOffset.
        /// </summary>
        public double GetEndOffsetDistance(Curve curve)
        {
            if (DoubleUtilities.IsMoreThenZero(EndOffsetRelativeToLength))
            {
                if (curve != null && curve.IsBound && DoubleUtilities.IsBetween(EndOffsetRelativeToLength, 0, 1))
                {
                    // Measures from the curve's index-0 end point to the point at the end
                    // fraction, passing EndOffset to GetDistance.
                    double distance = CurveUtils.GetEndPoint(curve, 0).GetDistance(curve.Evaluate(EndOffsetRelativeToLength, true), EndOffset);
                    return new DetailsLayoutPrecisionManager(LayoutPrecision).Apply(distance);
                }
            }
            return EndOffset;
        }

        #endregion // GetOffsetDistances methods

    }


}
