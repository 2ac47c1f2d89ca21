/*
 * Holds the array-axis (Y) layout settings for a rule and keeps the UI enable flags and label
 * texts consistent with them. Most setters store the value and raise a change notification through
 * the base class. PropertyChangedMY then reacts to changes of YLayoutRule, YLayoutDirection and
 * YSideOffset: it switches enable flags, forces a layout rule where a direction allows only one,
 * and refreshes the number and distance labels. Members marked XmlIgnore are left out of XML
 * serialization, so after loading they start from their initializers until a reacting change
 * recomputes them.
 */
using System;
using System.Text;
using System.Windows;
using System.ComponentModel;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules {
    public class YAxisSettings:TypeElementData {

      
        /// <summary>
        /// Stored without change notification, like YElevation, YStartOffset and YEndOffset, so
        /// assigning it never reaches the reactions in PropertyChangedMY.
        /// </summary>
        private double _sideOffsetByGravityPoint;

        #region Y_AXIS
        /// <summary>
        /// The Y-axis side offset
        /// </summary>
        private double _ysideOffset;

        /// <summary>
        /// Drives the direction branch of PropertyChangedMY, which decides which extensions,
        /// offsets and rule choices stay enabled.
        /// </summary>
        private LayoutDirection _ylayoutDirection;

        private LayoutRule ylayoutRule;

        /// <summary>
        /// Defaults to false, so the relative-to-length input starts disabled until the rule branch
        /// sees FixedNumberAndRelativeToLength.
        /// </summary>
        private bool _isEnabledRelativeToLength;
        
        /// <summary>
        /// Defaults to false; it is turned on for directions outside Real, RealIntersection,
        /// ByGravityPoint, End and Start, such as StartEnd, and under ByGravityPoint when the rule
        /// is FixedSpacing or FixedNumberAndRelativeToLength.
        /// </summary>
        private bool _isEnabledYLayoutRule;

        private bool _isEnabledYStartExtension;

        private bool _isEnabledYEndExtension;

        /// <summary>
        /// Fixed caption; its setter raises no change notification.
        /// </summary>
        private string displayName = "Array Axis";

     
        public YAxisSettings() { }

        public double SideOffsetByGravityPoint {
            get {
                return _sideOffsetByGravityPoint;
            }
            set {
                _sideOffsetByGravityPoint = value;
            }
        }

        public double YElevation { get; set; }

        public double YSideOffset {
            get {
                return _ysideOffset;
            }
            set {
                _ysideOffset = value;
                base.OnPropertyChanged("YSideOffset");
            }
        }

        public double YStartOffset { get; set; }

        public double YEndOffset { get; set; }

        public LayoutDirection YLayoutDirection {
            get {
                return _ylayoutDirection;
            }
            set {
                _ylayoutDirection = value;
                base.OnPropertyChanged("YLayoutDirection");
            }
        }

        public LayoutRule YLayoutRule {
            get {
                return ylayoutRule;
            }
            set {
                ylayoutRule = value;
                base.OnPropertyChanged("YLayoutRule");
            }
        }

        /// <summary>
        /// Defaults to 1.0 until a value is set or deserialized.
        /// </summary>
        private double _yfixedmaxDistance = 1.0;

        public double YFixedMaximalDistance {
            get {
                return _yfixedmaxDistance;
            }
            set {
                _yfixedmaxDistance = value;
                base.OnPropertyChanged("YFixedMaximalDistance");
            }
        }

        // Relative to the length
        private double _relativeToLength = 0.5;
        /// <summary>
        /// Defaults to 0.5; its enable flag is true only while the rule is
        /// FixedNumberAndRelativeToLength, and Real or RealIntersection directions turn it off.
        /// </summary>
        public double RelativeToLength {
            get {
                return _relativeToLength;
            }
            set {
                _relativeToLength = value;
                base.OnPropertyChanged("RelativeToLength");
            }
        }

        private double _layoutPrecision = 0.0;

        public double LayoutPrecision {
            get {
                return _layoutPrecision;
            }
            set {
                _layoutPrecision = value;
                base.OnPropertyChanged("LayoutPrecision");
            }
        }
      
        /// <summary>
        /// The count is kept both as a double here and as an int in YFixedNumberInteger; they are
        /// separate fields and neither setter updates the other.
        /// </summary>
        private double _yfixedNumber = 1.0;

        public double YFixedNumber {
            get {
                return _yfixedNumber;
            }
            set {
                _yfixedNumber = value;
                base.OnPropertyChanged("YFixedNumber");
            }
        }

        private int _yfixedNumberInteger = 1;
        public int YFixedNumberInteger {
            get {
                return _yfixedNumberInteger;
            }
            set {
                _yfixedNumberInteger = value;
                base.OnPropertyChanged("YFixedNumberInteger");
            }
        }

        /// <summary>
        /// Caption for the number input; it starts from localized text and is later replaced with
        /// enum descriptions by GetDescriptionForLabelNumber.
        /// </summary>
        [XmlIgnore]
        private string _labelyFixedNumberValue = Ac.Mui.Localization.GetString("labelFixedNumber");
        public string LabelYFixedNumberValue {
            get {
                return _labelyFixedNumberValue;
            }
            set {
                _labelyFixedNumberValue = value;
                base.OnPropertyChanged("LabelYFixedNumberValue");
            }
        }

        [XmlIgnore]
        private string _labelYMaxDistanceValue = Ac.Mui.Localization.GetString("labelFixedSpacing");
        /// <summary>
        /// Reading maps the localized fixed-distance text to the fixed-spacing text and stores the
        /// result without notification, so the getter does not return the fixed-distance string
        /// unless both localized strings are equal.
        /// </summary>
        public string LabelYMaxDistanceValue {
            get {
                if(_labelYMaxDistanceValue == Ac.Mui.Localization.GetString("labelFixedDistance")) {
                    _labelYMaxDistanceValue = Ac.Mui.Localization.GetString("labelFixedSpacing");
                }
                return _labelYMaxDistanceValue;
            }
            set {
                _labelYMaxDistanceValue = value;
                base.OnPropertyChanged("LabelYMaxDistanceValue");
            }

        }

        [XmlIgnore]
        public string DisplayName {
            get {
                return displayName;
            }
            set {
                displayName = value;
            }
        }

        /// <summary>
        /// PropertyChangedMY sets this to false for the ByGravityPoint direction and to true for
        /// every other direction.
        /// </summary>
        private bool _enableYOffsets = true;
        [XmlIgnore]
        public bool EnableYOffsets {
            get {
                return _enableYOffsets;
            }
            set {
                _enableYOffsets = value;
                base.OnPropertyChanged("EnableYOffsets");
            }
        }

        /// <summary>
        /// Defaults to true; the rule branch turns it off for fixedmaxdistance and FixedSpacing and
        /// back on for the other rules.
        /// </summary>
        private bool _isEnabledYFixedNumber = true;
        [XmlIgnore]
        public bool IsEnabledYFixedNumber {
            get {
                return _isEnabledYFixedNumber;
            }
            set {
                _isEnabledYFixedNumber = value;
                base.OnPropertyChanged("IsEnabledYFixedNumber");
            }
        }

        /// <summary>
        /// Defaults to true; the rule branch turns it off only for the fixednumber rule.
        /// </summary>
        private bool _isEnabledYFixedDistance = true;
        [XmlIgnore]
        public bool IsEnabledYFixedDistance {
            get {
                return _isEnabledYFixedDistance;
            }
            set {
                _isEnabledYFixedDistance = value;
                base.OnPropertyChanged("IsEnabledYFixedDistance");
            }
        }
        [XmlIgnore]
        public bool IsEnabledRelativeToLength {
            get {
                return _isEnabledRelativeToLength;
            }
            set {
                _isEnabledRelativeToLength = value;
                base.OnPropertyChanged("IsEnabledRelativeToLength");
            }
        }
        [XmlIgnore]
        public bool IsEnabledYLayoutRule {
            get {
                return _isEnabledYLayoutRule;
            }
            set {
                _isEnabledYLayoutRule = value;
                base.OnPropertyChanged("IsEnabledYLayoutRule");
            }
        }

        /// <summary>
        /// In this class only the side-offset branch writes it, and only to true: it reopens the
        /// direction picker once the offset is within tolerance and the direction is not
        /// ByGravityPoint.
        /// </summary>
        private bool _isEnabledYLayoutDirection = true;
        [XmlIgnore]
        public bool IsEnabledYLayoutDirection {
            get {
                return _isEnabledYLayoutDirection;
            }
            set {
                _isEnabledYLayoutDirection = value;
                base.OnPropertyChanged("IsEnabledYLayoutDirection");
            }
        }
        [XmlIgnore]
        public bool IsEnabledYStartExtension {
            get {
                return _isEnabledYStartExtension;
            }
            set {
                _isEnabledYStartExtension = value;
                base.OnPropertyChanged("IsEnabledYStartExtension");
            }
        }
        [XmlIgnore]
        public bool IsEnabledYEndExtension {
            get {
                return _isEnabledYEndExtension;
            }
            set {
                _isEnabledYEndExtension = value;
                base.OnPropertyChanged("IsEnabledYEndExtension");
            }
        }

        /// <summary>
        /// Calls the base handler first, then branches on the changed property name. Any exception
        /// inside a branch is caught and dropped, so the steps after the throwing one are skipped
        /// and the flags keep whatever was set up to that point.
        /// </summary>
        public override void PropertyChangedMY(object sender, PropertyChangedEventArgs e) {
            base.PropertyChangedMY(sender, e);
            
            string PropertyChangedName = e.PropertyName;
            try {
                
                // On a rule change, decides which of the number and distance inputs are editable
                // and what their labels say. The number label is rewritten only under StartEnd,
                // because other directions set their own label in the direction branch.
                if(PropertyChangedName == nameof(YLayoutRule)) {
                    // Relative-to-length is editable for exactly one rule; every other rule
                    // disables it.
                    IsEnabledRelativeToLength = YLayoutRule == LayoutRule.FixedNumberAndRelativeToLength;
                    if(YLayoutRule == LayoutRule.fixednumber) {
                        IsEnabledYFixedNumber = true;
                        IsEnabledYFixedDistance = false;
                        if(YLayoutDirection == LayoutDirection.StartEnd) {
                            GetDescriptionForLabelNumber(FixedNumberValue.fixednumber);
                        }
                    } else if(YLayoutRule == LayoutRule.fixedmaxdistance) {
                        IsEnabledYFixedNumber = false;
                        IsEnabledYFixedDistance = true;
                        if(YLayoutDirection == LayoutDirection.StartEnd) {
                            GetDescriptionForLabelNumber(FixedNumberValue.endandatartfixednumber);
                        }
                        GetDescriptionForLabelDistance(MaxDistancerValue.fixedmaximaldistance);
                    } else if(YLayoutRule == LayoutRule.FixedSpacing) {
                        IsEnabledYFixedNumber = false;
                        IsEnabledYFixedDistance = true;
                        if(YLayoutDirection == LayoutDirection.StartEnd) {
                            GetDescriptionForLabelNumber(FixedNumberValue.endandatartfixednumber);
                        }
                        GetDescriptionForLabelDistance(MaxDistancerValue.fixeddistance);
                    } else {
                        // The remaining rules, including fixednumberAndfixeddistance and
                        // FixedNumberAndRelativeToLength, enable both inputs. The distance label
                        // is filled only when it is empty, which keeps any text set earlier.
                        IsEnabledYFixedNumber = true;
                        IsEnabledYFixedDistance = true;
                        if(YLayoutDirection == LayoutDirection.StartEnd) {
                            GetDescriptionForLabelNumber(FixedNumberValue.endandatartfixednumber);
                        }
                        if(string.IsNullOrEmpty(LabelYMaxDistanceValue)) {
                            LabelYMaxDistanceValue = Ac.Mui.Localization.GetString("labelFixedMaximalDistance");
                        }
                    }
                }
                else if(PropertyChangedName == nameof(YLayoutDirection)) {
                    // Gravity-point layout disables the start and end offset inputs; every other
                    // direction enables them.
                    if(YLayoutDirection == LayoutDirection.ByGravityPoint) {
                        EnableYOffsets = false;
                    } else {
                        EnableYOffsets = true;
                    }
                    // Real, RealIntersection and ByGravityPoint share the tail of this branch:
                    // both extensions are turned off and the labels are set to plain fixed number
                    // and fixed distance.
                    if(YLayoutDirection == LayoutDirection.Real || YLayoutDirection == LayoutDirection.RealIntersection
                        || YLayoutDirection == LayoutDirection.ByGravityPoint) {

                        if(YLayoutDirection == LayoutDirection.ByGravityPoint) {
                            // ByGravityPoint keeps FixedSpacing or FixedNumberAndRelativeToLength
                            // and leaves the rule picker on. Any other rule, for example
                            // fixednumber, is replaced by fixednumberAndfixeddistance, and
                            // IsEnabledYLayoutRule is left as it was.
                            if(YLayoutRule == LayoutRule.FixedSpacing || YLayoutRule == LayoutRule.FixedNumberAndRelativeToLength) {
                                IsEnabledRelativeToLength = YLayoutRule == LayoutRule.FixedNumberAndRelativeToLength;
                                IsEnabledYLayoutRule = true;
                            } else {
                                YLayoutRule = LayoutRule.fixednumberAndfixeddistance;
                            }

                        } else {
                            // Real and RealIntersection allow only fixednumberAndfixeddistance, so
                            // the rule is forced and both the rule picker and relative-to-length
                            // are locked. Assigning YLayoutRule raises its own change
                            // notification.
                            YLayoutRule = LayoutRule.fixednumberAndfixeddistance;
                            IsEnabledYLayoutRule = false;
                            IsEnabledRelativeToLength = false;
                        }
                        IsEnabledYEndExtension = false;
                        IsEnabledYStartExtension = false;
                        GetDescriptionForLabelNumber(FixedNumberValue.fixednumber);
                        GetDescriptionForLabelDistance(MaxDistancerValue.fixeddistance);
                    } else {
                        // One-sided directions lock the rule to fixednumberAndfixeddistance and
                        // enable only the extension at the matching end: End enables the end
                        // extension, Start the start extension.
                        if(YLayoutDirection == LayoutDirection.End) {
                           
                            GetDescriptionForLabelNumber(FixedNumberValue.endfixednumber);

                            IsEnabledYLayoutRule = false;

                            IsEnabledYStartExtension = false;
                            IsEnabledYEndExtension = true;
                            YLayoutRule = LayoutRule.fixednumberAndfixeddistance;
                        } else if(YLayoutDirection == LayoutDirection.Start) {
                            
                            GetDescriptionForLabelNumber(FixedNumberValue.startfixednumber);

                            IsEnabledYLayoutRule = false;
                            IsEnabledYStartExtension = true;
                            IsEnabledYEndExtension = false;
                            YLayoutRule = LayoutRule.fixednumberAndfixeddistance;
                        } else {
                            // Any other direction, such as StartEnd, reopens the rule picker and
                            // both extensions. The number label shows plain fixed number only for
                            // the fixednumber rule under StartEnd, matching the rule branch.
                            if(YLayoutRule== LayoutRule.fixednumber && YLayoutDirection == LayoutDirection.StartEnd) {
                                GetDescriptionForLabelNumber(FixedNumberValue.fixednumber);
                            } else {
                                GetDescriptionForLabelNumber(FixedNumberValue.endandatartfixednumber);
                            }

                            IsEnabledYLayoutRule = true;
                            IsEnabledYStartExtension = true;
                            IsEnabledYEndExtension = true;
                        }
                    }
                }
                else if(PropertyChangedName == nameof(YSideOffset)) {
                    // A side offset strictly between -0.0017 and 0.0017 counts as within
                    // tolerance. For 0.001 the side-offset flag turns on, and the direction picker
                    // does too unless the direction is ByGravityPoint. For 0.002 or -0.002 the
                    // flag turns off and the direction picker keeps its current state.
                    if(-0.0017 < YSideOffset && YSideOffset < 0.0017) {
                        IsEnabledYSideOffset = true;
                        if(YLayoutDirection != LayoutDirection.ByGravityPoint) {
                            IsEnabledYLayoutDirection = true;
                        }
                    } else {
                        IsEnabledYSideOffset = false;

                    }
                }
               

            } catch {
                
            }

        }

        /// <summary>
        /// Sets the distance label from the enum description supplied by DetailSettings, which
        /// raises the label's change notification.
        /// </summary>
        private void GetDescriptionForLabelDistance(MaxDistancerValue type) {
            LabelYMaxDistanceValue = DetailSettings.GetDescription(type);
        }
        /// <summary>
        /// Does the same for the number label, using the GetDescription extension on
        /// FixedNumberValue.
        /// </summary>
        private void GetDescriptionForLabelNumber(FixedNumberValue type) {
            LabelYFixedNumberValue = type.GetDescription();
        }

        #endregion

    }
}
