/*
 * Holds the settings for one array of noggings and moves them both ways between this object and a
 * group of editable rule parameters. CreateRuleParameters builds a group named "ArrayN" plus the
 * array index, and every child parameter name ends with that same index; UpdateFromRuleParameters
 * looks the values up again by those exact names, so the two methods must change together. The
 * remaining methods turn the stored settings into geometry numbers: offset deltas from layer
 * thickness and slope, shifts for the measure-to reference face, extra sloped offsets, and
 * conversions between offsets along the slope and vertical or horizontal ones.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.Controls;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Utilities;
using ASD = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Mutable settings object for one nogging array. Its defaults are two noggings at spacing 2.0
    /// with offset 0, no array direction, bridging elements cutting other elements, offsets
    /// measured on the layer center and added to the center.
    /// </summary>
    public class ArrayNoggings
    {
        int _number = 2;
        /// <summary>
        /// A public field, not a property, so it is set directly and is still picked up by the
        /// reflection copy in the copy constructor.
        /// </summary>
        public BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.AdditionalSlopedOffsetType AdditionalSlopedOffsetType = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.AdditionalSlopedOffsetType.None;
        BridgingCutType _cutType = BridgingCutType.BridgingElementCutsOtherElements;
        double _spacing = 2.0;
        double _offset = 0.0;
        ArrayFromTopBottom _arrayDirection = ArrayFromTopBottom.None;
        /// <summary>
        /// Has no initializer, so it starts at the enum's default value. The OffsetCalculationType
        /// getter replaces Invalid with a concrete value the first time it is read.
        /// </summary>
        BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OffsetType _offsetCalculationType;
        /// <summary>
        /// Each instance is meant to own its own rows object; the copy constructor replaces the
        /// reference it copies so that two instances never share one.
        /// </summary>
        BuildInPlaceRows _buildInPlaceSettings = new BuildInPlaceRows();
        bool _attachToTopBottomPlateSide = false;
        bool _arrayInRows = true;
        ArrayNoggingOffsetType _offsetType = ArrayNoggingOffsetType.OnLayerCenter;
        BraceAddPossiton _addToSide = Classes.Framing.Bracing.Brace.BraceAddPossiton.ToCenter;

        public ASD.OffsetType OffsetCalculationType
        {
            get
            {
                // Invalid is resolved lazily from ApplyOffVerticallyForSlopedFrames: true gives
                // Vertically, false gives BySlope. The result is stored, so after the first read,
                // later changes to that flag no longer affect this value.
                if (_offsetCalculationType == ASD.OffsetType.Invalid)
                {
                    if (this.ApplyOffVerticallyForSlopedFrames)
                        _offsetCalculationType = ASD.OffsetType.Vertically;
                    else
                        _offsetCalculationType = ASD.OffsetType.BySlope;
                }
                return _offsetCalculationType;
            }
            set { _offsetCalculationType = value; }
        }
        /// <summary>
        /// Only consulted by the OffsetCalculationType getter while the stored type is still
        /// Invalid.
        /// </summary>
        public bool ApplyOffVerticallyForSlopedFrames { get; set; }

        public BridgingCutType CutType { get => _cutType; set => _cutType = value; }
        public int Number { get => _number; set => _number = value; }
        public double Spacing { get => _spacing; set => _spacing = value; }
        public double Offset { get => _offset; set => _offset = value; }

        public ArrayFromTopBottom ArrayDirection { get => _arrayDirection; set => _arrayDirection = value; }
        public bool AttachToTopBottomPlateSide { get => _attachToTopBottomPlateSide; set => _attachToTopBottomPlateSide = value; }
        /// <summary>
        /// Controls whether the AttachToSideAdditionalOffset parameter can be edited: that
        /// parameter is read-only while this flag is false.
        /// </summary>
        public bool AsStudSpacingAndOffset { get; set; }
        public double AttachToSideAdditionalOffset { get; set; }

        public MeasureTo MeasureOffsetsTo { get; set; } = MeasureTo.Center;

        public BuildInPlaceRows BuildInPlaceSettings { get => _buildInPlaceSettings; set => _buildInPlaceSettings = value; }

        public bool ArrayInRows { get => _arrayInRows; set => _arrayInRows = value; }

        public BraceAddPossiton AddToSide { get => _addToSide; set => _addToSide = value; }
        public ArrayNoggingOffsetType OffsetMeasurementLevel { get => _offsetType; set => _offsetType = value; }

        public ArrayNoggings() { }

        public ArrayNoggings(ArrayFromTopBottom arrayDirection)
        {
            this.ArrayDirection = arrayDirection;
        }
        /// <summary>
        /// Copy constructor that duplicates the whole state of another instance.
        /// </summary>
        public ArrayNoggings(ArrayNoggings fromObject)
        {

            // Collects every instance field, public or private, including the hidden fields behind
            // the auto-properties. Each value is copied as it stands, so reference-typed fields at
            // first point at the source's objects.
            FieldInfo[] fields = typeof(ArrayNoggings).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (FieldInfo field in fields)
            {
                field.SetValue(this, field.GetValue(fromObject));
            }

            // Replaces the shared BuildInPlaceRows reference with a new object built from the
            // source. Without this, editing rows on the copy would also change the original.
            this.BuildInPlaceSettings = new BuildInPlaceRows(fromObject.BuildInPlaceSettings);
        }
        /// <summary>
        /// Builds the editable parameter group for this array. The order of the Add calls sets the
        /// order of the parameters in the group. The flags decide which parameters are visible or
        /// read-only. If any step throws, the group is still returned with whatever parameters were
        /// added before the failure.
        /// </summary>
        public RuleParameterGroup CreateRuleParameters(StudType studsType, bool rotateBySlope, Document doc, string lengthFormat, ASD.Config.ConfigurationType ct, string arrayIndex, bool isHorizontalVertical = false, bool isArrayOffsetTypeVisible = false)
        {
            RuleParameterExtended rpArrayType = CreateArrayTypeRule(studsType, arrayIndex, isHorizontalVertical);
            // The group name "ArrayN" plus the index is what UpdateFromRuleParameters searches
            // for. The group caption is taken from the array-type rule, which depends on the index
            // and on isHorizontalVertical.
            RuleParameterGroup rpGr = new RuleParameterGroup("ArrayN" + arrayIndex, rpArrayType.Caption);
            try
            {
                rpGr.Add(rpArrayType);

                // Frame-side choice is shown only if the caller allows it, the configuration is
                // not siding, and the stud type is either neither a horizontal nogging nor a
                // single vertical nogging, or is an additional stud or VerticalFreeNoggingStud.
                // For example, a horizontal nogging that is not an additional stud stays hidden
                // even when isArrayOffsetTypeVisible is true.
                RuleParameterExtended rpFrameSide =  AddArrayOffsetTypeRule(arrayIndex, isArrayOffsetTypeVisible && ((!StudTypeUtilities.IsHorizontalNogging(studsType) &&
                    !StudTypeUtilities.IsVerticalNoggingSingle(studsType)) || StudTypeUtilities.IsAdditionalStud(studsType) || studsType == StudType.VerticalFreeNoggingStud  ) &&
                    !ASD.Config.ConfigurationTypeUtils.IsSidingConfiguration(ct));
                rpGr.Add(rpFrameSide);

                RuleParameterExtended rpAttachToTopBottomPlate;
                rpAttachToTopBottomPlate = RuleParameterExtended.CreateBooleanParameter("rpAttachToTopBottomPlate" + arrayIndex, FramingLocalizationUtils.GetString("globalCaptionAttachToTopBottomPlate"), this.AttachToTopBottomPlateSide, StudTypeUtilities.IsHorizontalNogging(studsType));
                rpAttachToTopBottomPlate.ToolTipDescription = "BooleanDataTemplateGreen";
                rpGr.Add(rpAttachToTopBottomPlate);

                RuleParameterExtended rpAsStudSpacingAndOffset;
                rpAsStudSpacingAndOffset = RuleParameterExtended.CreateBooleanParameter("AsStudSpacingAndOffset" + arrayIndex, FramingLocalizationUtils.GetString("globalCaptionAsStudSpacingAndOffset"), this.AsStudSpacingAndOffset, StudTypeUtilities.IsVerticalNoggingSingle(studsType));
                rpAsStudSpacingAndOffset.ToolTipDescription = "BooleanDataTemplateGreen";
                rpGr.Add(rpAsStudSpacingAndOffset);

                RuleParameterExtended rpAttachToSideAdditionalOffset = RuleParameterExtended.CreateLength(doc, "AttachToSideAdditionalOffset" + arrayIndex, FramingLocalizationUtils.GetString("globalCaptionAttachToSideAdditionalOffset"), this.AttachToSideAdditionalOffset, lengthFormat, true);
                // Editability is fixed from AsStudSpacingAndOffset at build time. The parameter is
                // only visible for single vertical noggings.
                rpAttachToSideAdditionalOffset.ReadOnly = !this.AsStudSpacingAndOffset;
                rpAttachToSideAdditionalOffset.IsVisible = StudTypeUtilities.IsVerticalNoggingSingle(studsType);
                // Each edited length value is checked through Validator.ValidateDouble, held by a
                // weak delegate.
                rpAttachToSideAdditionalOffset.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
                rpAttachToSideAdditionalOffset.ToolTipDescription = "LengthDataTemplateGreen";
                rpGr.Add(rpAttachToSideAdditionalOffset);

                // Both helpers can overwrite OffsetCalculationType and OffsetMeasurementLevel on
                // this object for single vertical noggings, so building the parameters can change
                // the stored settings.
                rpGr.Add(CreateOffsetCalculationTypeRule(studsType, arrayIndex, rotateBySlope));
                rpGr.Add(CreateOffsetMeasurementLevelRule(studsType, arrayIndex));

                RuleParameterExtended rpArrayOffset = RuleParameterExtended.CreateLength(doc, "ruleArrayOffset" + arrayIndex, FramingLocalizationUtils.GetString("globalCaptionOffsetFromTopFace"), this.Offset, lengthFormat, true);
                // Offset, spacing, number and both build-in-place row counts are all locked while
                // the array direction is None.
                rpArrayOffset.ReadOnly = this.ArrayDirection == ArrayFromTopBottom.None;
                rpArrayOffset.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
                rpGr.Add(rpArrayOffset);

                rpGr.Add(CreateAdditionalSlopedOffsetTypeRule(arrayIndex));


                RuleParameterExtended rpArraySpacing = RuleParameterExtended.CreateLength(doc, "ruleArraySpacing" + arrayIndex, Ac.Mui.Localization.GetString("globalCaptionSpacing"), this.Spacing, lengthFormat, true);
                rpArraySpacing.ReadOnly = this.ArrayDirection == ArrayFromTopBottom.None;
                rpArraySpacing.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
                rpGr.Add(rpArraySpacing);

                RuleParameterExtended rpArrayInRow = RuleParameterExtended.CreateBooleanParameter("ruleArrayInRows" + arrayIndex, Ac.Mui.Localization.GetString("globalCaptionArrayInRow"), this.ArrayInRows);
                // Shown only in the horizontal/vertical layout, but it is always added so that
                // UpdateFromRuleParameters can find it.
                rpArrayInRow.IsVisible = isHorizontalVertical;
                rpGr.Add(rpArrayInRow);

                RuleParameterExtended rpNumber = RuleParameterExtended.CreateIntParameter("ruleArrayNumber" + arrayIndex, Ac.Mui.Localization.GetString("globalCaptionNumber"), this.Number);
                rpNumber.ReadOnly = this.ArrayDirection == ArrayFromTopBottom.None;
                rpGr.Add(rpNumber);

                // In a siding configuration the second array, matched by the string index "2", has
                // its type, offset, spacing and number locked no matter what the direction is.
                if(ASD.Config.ConfigurationTypeUtils.IsSidingConfiguration(ct) && arrayIndex == "2")
                {
                    rpArrayType.ReadOnly = true;
                    rpArrayOffset.ReadOnly = true;
                    rpArraySpacing.ReadOnly = true;
                    rpNumber.ReadOnly = true;
                }
                // The braces only group the setup statements. Every MeasureTo value is offered,
                // with captions that depend on the stud type.
                RuleParameterExtended rpMeasureTo = new RuleParameterExtended();
                {
                    rpMeasureTo.IsVisible = true;
                    rpMeasureTo.Name = "ruleMeasureOffsetsTo" + arrayIndex;
                    rpMeasureTo.Caption = Ac.Mui.Localization.GetString("globalCaptionMeasurementTo");

                    foreach (MeasureTo element in Enum.GetValues(typeof(MeasureTo)))
                    {
                        rpMeasureTo.AddKeyValue(Enum.GetName(typeof(MeasureTo), element), MeasureToUtils.GetCaption(element, studsType));
                    }

                    // The value is stored as the enum member name, which UpdateFromRuleParameters
                    // turns back into a value with Enum.Parse.
                    rpMeasureTo.ValueString = Enum.GetName(typeof(MeasureTo), this.MeasureOffsetsTo);
                    rpGr.Add(rpMeasureTo);
                }

                bool isVisibleBuildInPlaceSets = true;
                // A label-only parameter that heads the two build-in-place row counts below it.
                var rpEmpty = RuleParameterExtended.CreateLabelTextParameter("ruleEmpty" + arrayIndex, FramingLocalizationUtils.GetString("labelBuildInPlaceAndLinkToConnected") + ":");
                rpGr.Add(rpEmpty);

                // Row count from the bottom. For single vertical noggings it is worded as "from
                // start", because the array runs along the element rather than up the wall.
                RuleParameterExtended rpRowBottom = new RuleParameterExtended();
                {
                    rpRowBottom.IsVisible = isVisibleBuildInPlaceSets;
                    rpRowBottom.ReadOnly = this.ArrayDirection == ArrayFromTopBottom.None;
                    rpRowBottom.Name = "ruleBuildInPlaceFromBottom" + arrayIndex;
                    if (StudTypeUtilities.IsVerticalNoggingSingle(studsType))
                    {
                        rpRowBottom.Caption = FramingLocalizationUtils.GetString("globalCaptionBuildInPlaceFromStart");
                    }
                    else
                    {
                        rpRowBottom.Caption = FramingLocalizationUtils.GetString("globalCaptionBuildInPlaceFromBottom");
                    }
                    // Stored as text and typed as Int32, so UpdateFromRuleParameters reads it back
                    // with GetValueInteger.
                    rpRowBottom.ValueString = Convert.ToString(this.BuildInPlaceSettings.NumberOfRowsFromBottom);
                    rpRowBottom.SetDataType(typeof(Int32));
                    rpGr.Add(rpRowBottom);
                }

                RuleParameterExtended rpRowTop = new RuleParameterExtended();
                {
                    rpRowTop.ReadOnly = this.ArrayDirection == ArrayFromTopBottom.None;
                    rpRowTop.IsVisible = isVisibleBuildInPlaceSets;
                    rpRowTop.Name = "ruleBuildInPlaceFromTop" + arrayIndex;
                    rpRowTop.Caption = FramingLocalizationUtils.GetString("globalCaptionBuildInPlaceFromTop");
                    if (StudTypeUtilities.IsVerticalNoggingSingle(studsType))
                    {
                        rpRowTop.Caption = FramingLocalizationUtils.GetString("globalCaptionBuildInPlaceFromEnd");
                    }
                    else
                    {
                        rpRowTop.Caption = FramingLocalizationUtils.GetString("globalCaptionBuildInPlaceFromTop");
                    }
                    rpRowTop.ValueString = Convert.ToString(this.BuildInPlaceSettings.NumberOfRowsFromTop);
                    rpRowTop.SetDataType(typeof(Int32));
                    rpGr.Add(rpRowTop);
                }
            }
            catch
            {

            }
            return rpGr;
        }

        /// <summary>
        /// Offers every OffsetType except Invalid, so the user can never pick the unresolved value.
        /// The parameter is hidden when the global state is a wall.
        /// </summary>
        private RuleParameterExtended CreateOffsetCalculationTypeRule(StudType studsType, string arrayIndex, bool rotateBySlope)
        {
            RuleParameterExtended rpOffsetCalculationType = new RuleParameterExtended()
            {
                Name = "OffsetCalculationType" + arrayIndex,
                Caption = FramingLocalizationUtils.GetString("globalCaptionOffsetCalculationType"),
            };

            foreach (ASD.OffsetType element in Enum.GetValues(typeof(ASD.OffsetType)))
            {
                if (element != ASD.OffsetType.Invalid)
                {
                    rpOffsetCalculationType.AddKeyValue(Enum.GetName(typeof(ASD.OffsetType), element),
                        EnumHellper.GetDescription(element));
                }
            }

            rpOffsetCalculationType.IsVisible = !GLOBAL_STATE.IsWall();
            if (StudTypeUtilities.IsVerticalNoggingSingle(studsType))
            {
                // For single vertical noggings the choice is locked and forced to BySlope. This
                // runs before ValueString is set, so the displayed value is BySlope as well.
                rpOffsetCalculationType.ReadOnly = IsOffsetCalculationTypeAlwaysReadOnly(studsType);
                this.OffsetCalculationType = OffsetType.BySlope;
            }

            rpOffsetCalculationType.ValueString = Enum.GetName(typeof(ASD.OffsetType), OffsetCalculationType);
            rpOffsetCalculationType.SetDataType(typeof(String));


            return rpOffsetCalculationType;
        }

        /// <summary>
        /// Static so callers can check the lock without an instance. It uses the same test that
        /// CreateOffsetCalculationTypeRule applies.
        /// </summary>
        public static bool IsOffsetCalculationTypeAlwaysReadOnly(StudType studsType)
        {
            return StudTypeUtilities.IsVerticalNoggingSingle(studsType);
        }

        /// <summary>
        /// Offers every ArrayNoggingOffsetType value and is hidden for walls. For single vertical
        /// noggings it is locked and forced to OnLayerCenter before its value is shown.
        /// </summary>
        private RuleParameterExtended CreateOffsetMeasurementLevelRule(StudType studsType, string arrayIndex)
        {
            RuleParameterExtended rpOffsetMeasurementLevel = new RuleParameterExtended()
            {
                Name = "OffsetMeasurementLevel" + arrayIndex,
                Caption = FramingLocalizationUtils.GetString("globalCaptionOffsetMeasurementLevel"),
            };

            foreach (ArrayNoggingOffsetType element in Enum.GetValues(typeof(ArrayNoggingOffsetType)))
            {
                rpOffsetMeasurementLevel.AddKeyValue(Enum.GetName(typeof(ArrayNoggingOffsetType), element),
                        EnumHellper.GetDescription(element));
            }

            rpOffsetMeasurementLevel.IsVisible = !GLOBAL_STATE.IsWall();
            if (StudTypeUtilities.IsVerticalNoggingSingle(studsType))
            {
                rpOffsetMeasurementLevel.ReadOnly = IsOffsetMeasurementLevelAlwaysReadOnly(studsType);
                this.OffsetMeasurementLevel = ArrayNoggingOffsetType.OnLayerCenter;
            }

            rpOffsetMeasurementLevel.ValueString = Enum.GetName(typeof(ArrayNoggingOffsetType), OffsetMeasurementLevel);
            rpOffsetMeasurementLevel.SetDataType(typeof(String));


            return rpOffsetMeasurementLevel;
        }

        /// <summary>
        /// Same test as the one used to lock the measurement-level parameter, exposed so callers
        /// can check it without an instance.
        /// </summary>
        public static bool IsOffsetMeasurementLevelAlwaysReadOnly(StudType studsType)
        {
            return StudTypeUtilities.IsVerticalNoggingSingle(studsType);
        }

        /// <summary>
        /// Lists every AdditionalSlopedOffsetType with its description, hidden for walls. No
        /// stud-type rule applies here.
        /// </summary>
        private RuleParameterExtended CreateAdditionalSlopedOffsetTypeRule(string arrayIndex)
        {
            RuleParameterExtended rpAdditionalSlopedOffsetType = new RuleParameterExtended()
            {
                Name = "AdditionalSlopedOffsetType" + arrayIndex,
                Caption = FramingLocalizationUtils.GetString("globalCaptionAdditionalSlopedOffsetType"),
            };

            foreach (AdditionalSlopedOffsetType element in Enum.GetValues(typeof(AdditionalSlopedOffsetType)))
            {
                rpAdditionalSlopedOffsetType.AddKeyValue(Enum.GetName(typeof(AdditionalSlopedOffsetType), element),
                        EnumHellper.GetDescription(element));                
            }

            rpAdditionalSlopedOffsetType.IsVisible = !GLOBAL_STATE.IsWall();

            rpAdditionalSlopedOffsetType.ValueString = Enum.GetName(typeof(AdditionalSlopedOffsetType), this.AdditionalSlopedOffsetType);
            rpAdditionalSlopedOffsetType.SetDataType(typeof(String));


            return rpAdditionalSlopedOffsetType;
        }

        /// <summary>
        /// Builds the direction choice. Options are filtered by stud type, and captions are worded
        /// either as array directions or, when isHorizontalVertical is set, as offsets from an end.
        /// </summary>
        private RuleParameterExtended CreateArrayTypeRule(StudType studsType, string arrayIndex, bool isHorizontalVertical)
        {

            RuleParameterExtended rpArrayType = new RuleParameterExtended();
            rpArrayType.Name = "ruleArrayType" + arrayIndex;
            // The caption is the localized array word followed by the index; for index "2" that is
            // the word then " 2". In the horizontal/vertical layout it is replaced by the offset
            // caption.
            rpArrayType.Caption = Ac.Mui.Localization.GetString("globalCaptionArray", "Array") +" "+ arrayIndex;
            if (isHorizontalVertical)
            {
                rpArrayType.Caption = Ac.Mui.Localization.GetString("globalCaptonOffset");
            }
            
            foreach (ArrayFromTopBottom element in Enum.GetValues(typeof(ArrayFromTopBottom)))
            {
                // The two "higher element in pair" directions are offered only for additional
                // studs.
                if (!StudTypeUtilities.IsAdditionalStud(studsType) && (element == ArrayFromTopBottom.FromHigherElementInPairFromBottom || element == ArrayFromTopBottom.FromHigherElementInPairFromTop))
                    continue;

                // FromMiddle is offered only for horizontal noggings that are not additional
                // studs.
                if (element == ArrayFromTopBottom.FromMiddle)
                {
                    if (StudTypeUtilities.IsAdditionalStud(studsType) || !StudTypeUtilities.IsHorizontalNogging(studsType))
                        continue;
                }

                if (!isHorizontalVertical)
                {
                    switch (element)
                    {
                        case ArrayFromTopBottom.FromBottom:
                            string caption = FramingLocalizationUtils.GetString("globalCaptionArrayFromBottom");
                            // Vertical noggings get their own from-bottom and from-top wording;
                            // other values fall through to their enum description.
                            if(StudTypeUtilities.IsVerticalNogging(studsType))
                            {
                                caption = Ac.Mui.Localization.GetString("globalCaptionArrayFromBottomVertical");

                            }
                            rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), caption);
                            break;
                        case ArrayFromTopBottom.FromTop:
                            string caption2 = FramingLocalizationUtils.GetString("globalCaptionArrayFromTop");
                            if (StudTypeUtilities.IsVerticalNogging(studsType))
                            {
                                caption2 = Ac.Mui.Localization.GetString("globalCaptionArrayFromTopVertical");

                            }
                            rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), caption2);
                            break;
                        default:
                            rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), EnumHellper.GetDescription(element));
                            break;
                    }
                }
                else
                {
                    // In offset wording, additional studs use lower-end start/end captions. Other
                    // studs use bottom/top for wall frames and base/end for any other frame host.
                    if (element == ArrayFromTopBottom.FromBottom)
                    {
                        if(StudTypeUtilities.IsAdditionalStud(studsType))
                        {
                            rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromLowerEndStart"));
                        }
                        else
                        {
                            if(GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            {
                                rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromBottom"));

                            }
                            else
                            {
                                rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromBase"));
                            }
                        }
                    }
                    else if (element == ArrayFromTopBottom.FromTop)
                    {
                        if (StudTypeUtilities.IsAdditionalStud(studsType))
                        {
                            rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromLowerEndEnd"));
                        }
                        else
                        {
                            if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                            {
                                rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromTop"));

                            }
                            else
                            {
                                rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromEnd"));
                            }
                        }
                    }
                    else if (element == ArrayFromTopBottom.FromHigherElementInPairFromTop)
                    {
                        rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromHigherEndEnd"));
                    }
                    else if (element == ArrayFromTopBottom.FromHigherElementInPairFromBottom)
                    {
                        rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), Ac.Mui.Localization.GetString("globalCaptionOffsetFromHigherEndStart"));
                    }
                    else
                    {
                        // For HorAdditionalElementStud, every value other than the four
                        // from-bottom/top kinds (None, for example) is left out of the list.
                        if(studsType != StudType.HorAdditionalElementStud)
                        {
                            rpArrayType.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), element), EnumHellper.GetDescription(element));
                        }

                    }
                }
            }

            rpArrayType.ValueString = Enum.GetName(typeof(ArrayFromTopBottom), this.ArrayDirection);
            rpArrayType.SetDataType(typeof(String));
                


            return rpArrayType;
        }


        private RuleParameterExtended AddArrayOffsetTypeRule(string arrayIndex, bool isVisible)
        {
            // UpdateFromRuleParameters reads AddToSide back from "ruleFrameSide" plus the index,
            // so that lookup has to match the name this helper gives the parameter.
            RuleParameterExtended result =  HorAdditionalElementVM.CreateFrameSideRule(this.AddToSide, arrayIndex);
            result.IsVisible = isVisible;
            return result;
        }


        /// <summary>
        /// Reads edited values back into this object by the same names CreateRuleParameters used.
        /// Most fields are read inside their own try, so a missing or unparsable parameter leaves
        /// only that field unchanged and the other fields are still read.
        /// </summary>
        public void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters, Document doc, string arrayIndex)
        {
            try
            {

                ObservableCollectionEx<RuleParameterExtended> collection = ruleParameters;
                try
                {
                    // The as-cast yields null when the name is missing or is not a group. Reading
                    // GroupParameters then throws, the catch swallows it, and the search falls
                    // back to the collection that was passed in.
                    collection = (collection.FindParameter("ArrayN" + arrayIndex) as RuleParameterGroup).GroupParameters;
                }
                catch
                {
                }

                try
                {
                    this.AddToSide = (BraceAddPossiton)Enum.Parse(typeof(BraceAddPossiton), collection.FindParameter("ruleFrameSide" + arrayIndex).GetValueString());
                }
                catch
                {

                }

                try
                {
                    // The current value is passed as the fallback the helper may use when the text
                    // cannot be read as a length.
                    this.Spacing = collection.FindParameter("ruleArraySpacing" + arrayIndex).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Spacing);
                }
                catch
                {

                }

                try
                {
                    this.Offset = collection.FindParameter("ruleArrayOffset" + arrayIndex).GetLenghtValueDoubleFromDoubleOfFractional(doc, this.Offset);
                }
                catch
                {

                }

                try
                {
                    this.Number = collection.FindParameter("ruleArrayNumber" + arrayIndex).GetValueInteger(this.Number);
                }
                catch
                {

                }

                try
                {
                    // Enum.Parse expects the member name that CreateArrayTypeRule stored as the
                    // ValueString.
                    this.ArrayDirection = (ArrayFromTopBottom)Enum.Parse(typeof(ArrayFromTopBottom), collection.FindParameter("ruleArrayType" + arrayIndex).GetValueString());
                }
                catch
                {

                }


                // These three helper calls sit outside any inner try. If one throws, only the
                // outer catch stops it, and every update after it is skipped.
                this.AttachToTopBottomPlateSide = collection.UpdateBoolean("rpAttachToTopBottomPlate" + arrayIndex, this.AttachToTopBottomPlateSide);
                this.AsStudSpacingAndOffset = collection.UpdateBoolean("AsStudSpacingAndOffset" + arrayIndex, this.AsStudSpacingAndOffset);
                this.AttachToSideAdditionalOffset = collection.UpdateDoubleLength("AttachToSideAdditionalOffset" + arrayIndex, doc, this.AttachToSideAdditionalOffset);

                try
                {
                    this.MeasureOffsetsTo = (MeasureTo)Enum.Parse(typeof(MeasureTo), collection.FindParameter("ruleMeasureOffsetsTo" + arrayIndex).GetValueString());
                }
                catch
                {

                }

                try
                {
                    this.BuildInPlaceSettings.NumberOfRowsFromBottom = collection.FindParameter("ruleBuildInPlaceFromBottom" + arrayIndex).GetValueInteger(this.BuildInPlaceSettings.NumberOfRowsFromBottom);
                }
                catch
                {

                }

                try
                {
                    this.BuildInPlaceSettings.NumberOfRowsFromTop = collection.FindParameter("ruleBuildInPlaceFromTop" + arrayIndex).GetValueInteger(this.BuildInPlaceSettings.NumberOfRowsFromTop);
                }
                catch
                {

                }


                try
                {
                    // GetValueBoolean takes no fallback, so a failure leaves ArrayInRows unchanged
                    // only because of the surrounding catch.
                    this.ArrayInRows = collection.FindParameter("ruleArrayInRows" + arrayIndex).GetValueBoolean();
                }
                catch
                {

                }

                try
                {
                    // Both enums share one try, so a failure on the first one also skips the
                    // measurement level.
                    this.OffsetCalculationType = collection.UpdateEnum<ASD.OffsetType>("OffsetCalculationType" + arrayIndex, this.OffsetCalculationType);
                    this.OffsetMeasurementLevel = collection.UpdateEnum<ArrayNoggingOffsetType>("OffsetMeasurementLevel" + arrayIndex, this.OffsetMeasurementLevel);

                }
                catch
                {

                }

                try
                {
                    this.AdditionalSlopedOffsetType = collection.UpdateEnum<AdditionalSlopedOffsetType>("AdditionalSlopedOffsetType" + arrayIndex, this.AdditionalSlopedOffsetType);
                }
                catch
                {

                }
            }
            catch { }
        }

        /// <summary>
        /// Adds the layer-level delta to an offset. The measurement level comes from the passed
        /// arrayNoggings, while the array direction comes from this instance inside
        /// GetOffsetLevelDelta.
        /// </summary>
        internal double ApplyOffsetLevelDelta(double layerThickness, double frameHostSlope, ArrayNoggings arrayNoggings, ExternalInternalType externalInternalType, double offset)
        {
            double delta = GetOffsetLevelDelta(layerThickness, frameHostSlope, arrayNoggings.OffsetMeasurementLevel, externalInternalType);
            return offset + delta;
        }

        /// <summary>
        /// Shift needed to measure an offset on the top or bottom face of a sloped layer instead of
        /// its center. The slope is passed to Math.Tan, so it is in radians. Vertically always
        /// gives 0.
        /// </summary>
        public double GetOffsetLevelDelta(double layerThickness, double frameHostSlope, ArrayNoggingOffsetType offsetLevel, ExternalInternalType externalInternalType)
        {
            if(externalInternalType == ExternalInternalType.Vertically)
            {
                return 0.0;
            }
            // Example: thickness 0.2 and slope 0.5236 rad (tan about 0.577) give 0.1 × 0.577 =
            // 0.0577.
            double delta = layerThickness / 2.0 * Math.Tan(frameHostSlope);

            //Инвертируем значение если направление массива от верха.
            if (ArrayFromTopBottomUtils.IsFromTop(this.ArrayDirection))
                delta = -delta;

            //Else offsetLevel == ArrayNoggingOffsetType.OnLayerCenter
            if(offsetLevel == ArrayNoggingOffsetType.OnLayerTop)
            {
                delta = delta;
                return delta;
            }
            else if(offsetLevel == ArrayNoggingOffsetType.OnLayerBottom)
            {
                delta = -delta;
                return delta;
            }

            // OnLayerCenter, and any other level, gives no shift.
            return 0.0;
        }

        /// <summary>
        /// Overload that reads the slope from frame.CommonWallFrameInfo. Any exception, for example
        /// when that info is missing, makes it report false.
        /// </summary>
        internal bool IsOffsetTypeRecalculationNeeded(TotalFrame frame, double layerThickness)
        {
            try
            {
                return IsOffsetTypeRecalculationNeeded(frame, layerThickness, frame.CommonWallFrameInfo.FrameHostSlope);
                
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A recalculation is needed only on a nonzero slope with positive layer thickness, when
        /// the frame end the array is measured from is not rotated by the slope. That end is the
        /// top for from-top directions and the bottom otherwise. For example, a from-bottom array
        /// on a sloped frame with an unrotated bottom returns true.
        /// </summary>
        internal bool IsOffsetTypeRecalculationNeeded(TotalFrame frame, double layerThickness, double frameHostSlope)
        {
            try
            {
                if (!DoubleUtilities.IsDoublesEqual(frameHostSlope, 0.0) && layerThickness > 0)
                {
                    if (ArrayFromTopBottomUtils.IsFromTop(this.ArrayDirection))
                    {
                        bool isTopRotated = frame.IsTopRotateBySlope();
                        return !isTopRotated;
                    }
                    else
                    {
                        bool isBottomRotated = frame.IsBottomRotateBySlope();
                        return !isBottomRotated;
                    }
                }
            }
            catch
            {
            }
            return false;           
        }

        /// <summary>
        /// Distance from the section center to the chosen reference face, signed for the array
        /// direction. Center always gives 0.
        /// </summary>
        internal double GetMeasureToDeltaInVector(FamilySymbol fs, bool rotate90, bool rotate180)
        {
            double myReturn = 0.0;

            // For non-wall hosts the meaning of rotate90 is inverted before it is used.
            if(!GLOBAL_STATE.IsWall())
            {
                rotate90 = !rotate90;
            }

            try
            {
                if (this.MeasureOffsetsTo != MeasureTo.Center)
                {
                    double side;
                    double opposite;



                    // For a rotated section the two face offsets come from the family symbol, and
                    // rotate180 swaps which one counts as the measured side. Otherwise both sides
                    // are half the section height H.
                    if (rotate90)
                    {
                        double a1, a2;
                        BeamOpenClosedFaceUtils.GetFaseSideOffset(fs, out a1, out a2);
                        if (rotate180)
                        {
                            side = a1;
                            opposite = a2;
                        }
                        else
                        {
                            side = a2;
                            opposite = a1;
                        }
                    }
                    else
                    {
                        double h = FramingBeamUtils.GetH(fs);
                        opposite = h / 2.0;
                        side = h / 2.0;
                    }

                    // Bottom gives +side from the bottom and -side from the top. For example, H =
                    // 0.3 unrotated, measured to Bottom from the bottom, gives 0.15.
                    if (this.MeasureOffsetsTo == MeasureTo.Bottom)
                    {
                        //Если от верха, то пойдет вычитаться
                        if (ArrayFromTopBottomUtils.IsFromBottom(this.ArrayDirection))
                        {
                            return side;
                        }
                        else
                        {
                            return -side;
                        }
                    }
                    else
                    {
                        //Если от верха, то пойдет вычитаться
                        if (ArrayFromTopBottomUtils.IsFromBottom(this.ArrayDirection))
                        {
                            return -opposite;
                        }
                        else
                        {
                            return opposite;
                        }
                    }

                }
            }
            catch
            {

            }
            return myReturn;
        }

        /// <summary>
        /// Extra offset for a sloped cut, based on block depth. With blockHeight 0.2 and slope 0.5
        /// rad (tan about 0.5463), HalfDepth gives 0.0546, FullDepth gives 0.1093 and None gives 0.
        /// </summary>
        public double GetAdditionalOffsetBySlope(double frameHostSlope, double blockHeight)
        {
            switch (this.AdditionalSlopedOffsetType)
            {
                case ASD.AdditionalSlopedOffsetType.None:
                    break;
                case ASD.AdditionalSlopedOffsetType.HalfDepth:
                    return blockHeight / 2.0 * DoubleUtilities.SafeTan(frameHostSlope);                    
                case ASD.AdditionalSlopedOffsetType.FullDepth:
                    return blockHeight * DoubleUtilities.SafeTan(frameHostSlope);
                default:
                    break;
            }
            return 0.0;
        }
        /// <summary>
        /// Same rule as the overload above, with the depth taken from the family symbol: B when
        /// rotate90 is set, otherwise H.
        /// </summary>
        public double GetAdditionalOffsetBySlope(double frameHostSlope, FamilySymbol fs, bool rotate90)
        {
            switch (this.AdditionalSlopedOffsetType)
            {
                case ASD.AdditionalSlopedOffsetType.None:
                    break;
                case ASD.AdditionalSlopedOffsetType.HalfDepth:
                    if (rotate90)
                    {
                        return FramingBeamUtils.GetB(fs) / 2.0 * DoubleUtilities.SafeTan(frameHostSlope);
                    }
                    else
                    {
                        return FramingBeamUtils.GetH(fs) / 2.0 * DoubleUtilities.SafeTan(frameHostSlope);
                    }

                case ASD.AdditionalSlopedOffsetType.FullDepth:
                    if (rotate90)
                    {
                        return FramingBeamUtils.GetB(fs) * DoubleUtilities.SafeTan(frameHostSlope);
                    }
                    else
                    {
                        return FramingBeamUtils.GetH(fs) * DoubleUtilities.SafeTan(frameHostSlope);
                    }
                default:
                    break;
            }
            return 0.0;
        }

        /// <summary>
        /// Turns an offset given vertically or horizontally into one measured along the slope. At a
        /// slope of 0.5236 rad, an offset of 0.5 becomes 0.5 / 0.5 = 1.0 when vertical, or 0.5 /
        /// 0.866 = 0.577 when horizontal.
        /// </summary>
        public double RecalculateOffsetByCalculationType(double offset, double frameHostSlope)
        {
            if (this.OffsetCalculationType.IsVertical())
            {
                // Dividing by a zero sine is skipped. Control then falls through to the horizontal
                // check, and otherwise the offset is returned unchanged.
                if(!DoubleUtilities.IsZero(DoubleUtilities.SafeSin(frameHostSlope)))
                {
                    return offset / DoubleUtilities.SafeSin(frameHostSlope);
                }
                    
            }
            if (this.OffsetCalculationType.IsHorizontal())
                return offset / DoubleUtilities.SafeCos(frameHostSlope);

            return offset;
        }
        /// <summary>
        /// Reverse of RecalculateOffsetByCalculationType: multiplies instead of dividing. At 0.5236
        /// rad a slope offset of 1.0 becomes 0.5 when vertical, giving a round trip with the method
        /// above.
        /// </summary>
        public double ConvertOffsetBySlopeToOffsetCalculationType(double offsetBySlope, double frameHostSlope)
        {
            if (this.OffsetCalculationType.IsVertical())
            {
                if(!DoubleUtilities.IsZero(DoubleUtilities.SafeSin(frameHostSlope)))
                {
                    return offsetBySlope * DoubleUtilities.SafeSin(frameHostSlope);
                }
            }
            if (this.OffsetCalculationType.IsHorizontal())
                return offsetBySlope * DoubleUtilities.SafeCos(frameHostSlope);

            return offsetBySlope;
        }

    }


}
