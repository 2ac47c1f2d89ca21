/*
 * Helpers for trimmer stud settings in opening configuration. TrimmerVM's static methods copy a
 * chosen custom trimmer type onto a SingleTrimmerStudManager and initialise its analyzer, and they
 * also fill the option list for the second-row trimmer position. TrimmerBaseVm adds stud count,
 * row count, position and second-row position rule parameters to a component's list. Each
 * parameter is named from the component's group name, a fixed key and an index, so the parameters
 * of one trimmer item can be found together. SecondRowTrimmerTypeVisible is a change handler: when
 * any of these parameters changes, it recomputes for that index whether the second-row position is
 * shown, which options it offers and the allowed row count range.
 */
using BelveTra.Common;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using Autodesk.Revit.DB.Structure;
using Ac.Mui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class TrimmerVM
    {
        public static readonly string GroupNameConst = "Trimmer Studs";

        #region Methods

        public static void UpdateTrimmerManager(SingleTrimmerStudManager trimmerManager, CustomTrimmerType customTrimmerType, 
            Autodesk.Revit.DB.Document doc, TotalFrame frame, bool isPreassembled = false, bool isMainRight = false)
        {
            // This overload pulls the frame vector, the current layer width and the symbol and
            // dimension provider from the frame, then delegates to the overload below.
            UpdateTrimmerManager(trimmerManager, customTrimmerType, doc,
                frame.CommonWallFrameInfo.FrameV, frame.GetCurrentLayerWidth(), frame.GetIFamilySymbolAndDimensionDataProvider(),
                isPreassembled, isMainRight);
        }

        public static void UpdateTrimmerManager(SingleTrimmerStudManager trimmerManager, 
            CustomTrimmerType customTrimmerType, Autodesk.Revit.DB.Document doc, FrameVectorBase fv, double currentLayerWidth, 
            IFamilySymbolAndDimensionDataProvider familySymbolAndDimensionProvider = null, bool isPreassembled = false, bool isMainRight = false)
        {
            // The order of steps matters. The type is stored first, then the left custom type may
            // be replaced by the right one, and only then is the analyzer initialised, so it sees
            // the final left type.
            SetCustomTrimmerManager(trimmerManager, customTrimmerType, isPreassembled);
            
            if (isMainRight)
            {
                trimmerManager.CustomTrimmerType.CustomTypeLeft = trimmerManager.CustomTrimmerType.CustomTypeRight;
            }

            trimmerManager.InitCustomTypeAnalyzer(currentLayerWidth, doc, fv, familySymbolAndDimensionProvider);            
        }

        public static void SetCustomTrimmerManager(SingleTrimmerStudManager trimmerManager, 
            CustomTrimmerType customTrimmerType, bool isPreassembled = false)
        {
            trimmerManager.CustomTrimmerType = customTrimmerType;
            trimmerManager.IsPreassembled = isPreassembled;
        }

        public static void FillSecondRowTrimmePossitionValidOptions(RuleParameterExtended openingTrimmerType, TrimmerType selectedrimmerPossition,
            bool excludeBottomFrameToTopFrame = false, bool excludeBottomFrameToHeader = false)
        {
            // Options are added in a fixed order: bottom frame to top frame, bottom frame to
            // header, bottom frame to sill. The sill option is always present; the other two can
            // be excluded by the flags.
            List<KeyValue> secondRowItems = new List<KeyValue>();

            if (!excludeBottomFrameToTopFrame)
                secondRowItems.Add(new KeyValue(Enum.GetName(typeof(TrimmerType), TrimmerType.BottomFrameToTopFrame),
                    OpeningHeaderTypeUtils.GetDescription(TrimmerType.BottomFrameToTopFrame)));

            if (!excludeBottomFrameToHeader)
                secondRowItems.Add(new KeyValue(Enum.GetName(typeof(TrimmerType), TrimmerType.BottomFrameToHeader),
                    OpeningHeaderTypeUtils.GetDescription(TrimmerType.BottomFrameToHeader)));

            secondRowItems.Add(new KeyValue(Enum.GetName(typeof(TrimmerType), TrimmerType.BottomFrameToSill),
                OpeningHeaderTypeUtils.GetDescription(TrimmerType.BottomFrameToSill)));

            // KeyValues passes through null before the new list is assigned.
            openingTrimmerType.KeyValues = null;
            openingTrimmerType.KeyValues = secondRowItems;
            // The selected value is set without being checked against the list just built. For
            // example, a caller can select BottomFrameToSill after excluding both other options,
            // leaving it as the only choice.
            openingTrimmerType.ValueString = Enum.GetName(typeof(TrimmerType), selectedrimmerPossition);
        }

        #endregion

    }

    public class TrimmerBaseVm
    {
        /// <summary>
        /// This component supplies the group name used in every parameter name, and the rule
        /// parameter list that every method adds to.
        /// </summary>
        ComponentWithLayeredTypesVM component;

        #region Constructor

        public TrimmerBaseVm(ComponentWithLayeredTypesVM component)
        {
            this.component = component;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add Trimmer Stud Count rule paramaters.
        /// </summary>
        public void AddTrimmerStudCountRule(SerializedTypeByDepthAndCount layeredType, int index, string caption = "", bool addRightStudCount = false)
        {
            // Names follow the group name, a key and the index; for example, group "Header" with
            // index 2 gives "HeaderTrimmerStudCount2". The right count adds "Right" after the key,
            // so the left name is a prefix of the right one, which the change handler has to
            // account for.
            RuleParameterExtended ruleParam4 = new RuleParameterExtended
            {
                Name = component.GroupName + "TrimmerStudCount" + index.ToString(),
                ValueString = Convert.ToString(layeredType.StudCount)
            };

            // An empty or whitespace caption falls back to the localized default. The right count
            // always uses its own localized caption.
            if (string.IsNullOrWhiteSpace(caption))
            {
                caption = Localization.GetString("globalCaptionTrimmerStudCount");
            }

            ruleParam4.Caption = ComponentWithTypeVM.GroupIdent + caption;
            ruleParam4.SetDataType(typeof(int));
            component.RuleParameters.Add(ruleParam4);

            if (addRightStudCount)
            {
                var ruleParam5 = new RuleParameterExtended
                {
                    Name = component.GroupName + "TrimmerStudCountRight" + index.ToString(),
                    ValueString = Convert.ToString(layeredType.StudCountRight)
                };
                ruleParam5.Caption = ComponentWithTypeVM.GroupIdent + Localization.GetString("globalCaptionTrimmerStudCountRight");
                ruleParam5.SetDataType(typeof(int));
                component.RuleParameters.Add(ruleParam5);
            }
        }

        public void AddTrimmerRowCountRule(SerializedTrimmerItem layeredType, int index)
        {
            RuleParameterExtended ruleParam = new RuleParameterExtended();
            ruleParam.Name = component.GroupName + "TrimmerRowCount" + index.ToString();
            ruleParam.Caption = ComponentWithTypeVM.GroupIdent + Localization.GetString("globalCaptionTrimmerRowCount");

            // A stored row count of zero is written back to the item as 1, which changes the
            // caller's object.
            if (layeredType.RowCount == 0)
            {
                layeredType.RowCount = 1;
            }

            ruleParam.ValueString = Convert.ToString(layeredType.RowCount);
            ruleParam.SetDataType(typeof(int));
            // The tooltip description encodes the allowed range, here one to two rows.
            // SecondRowTrimmerTypeVisible raises the maximum to three in one case.
            ruleParam.ToolTipDescription = "maximum2;minimum1";
            component.RuleParameters.Add(ruleParam);
        }

        public void AddTrimmerPositionRule(SerializedTrimmerItem layeredType, int index, bool allowSplitted = false)
        {
            RuleParameterExtended ruleParam = new RuleParameterExtended();

            ruleParam.Name = component.GroupName + "TrimmerType" + index.ToString();
            ruleParam.Caption = ComponentWithTypeVM.GroupIdent + Localization.GetString("globalCaptionTrimmerPosition");

            // The list offers every TrimmerType except BottomFrameToSill and HeaderToTopFrame.
            // Split-sill types and SillToSplittedHeader appear only when allowSplitted is true.
            // Every remaining type must also pass IsTrimmerPossiotionAllowedInThisTool.
            foreach (TrimmerType type in Enum.GetValues(typeof(TrimmerType)))
            {
                if (type == TrimmerType.BottomFrameToSill || type == TrimmerType.HeaderToTopFrame)
                    continue;

                bool addItem = true;

                if (TrimmerTypeUtils.IsSplitedSill(type) || type == TrimmerType.SillToSplittedHeader)
                {
                    addItem = allowSplitted;
                }

                if (addItem)
                    if (TrimmerTypeUtils.IsTrimmerPossiotionAllowedInThisTool(type))
                        ruleParam.AddKeyValue(Enum.GetName(typeof(TrimmerType), type), OpeningHeaderTypeUtils.GetDescription(type));
            }
            // The item's current position is selected even if it was filtered out of the options
            // above.
            ruleParam.ValueString = Enum.GetName(typeof(TrimmerType), layeredType.TrimmerPosition);
            ruleParam.SetDataType(typeof(string));

            component.RuleParameters.Add(ruleParam);
        }

        public void AddSecondRowTrimmerPositionRule(SerializedTrimmerItem layeredType, int index)
        {
            bool possitionInFrame = TrimmerTypeUtils.IsTrimmerTypeValidToAllowSillToHeaderHeaderToTop(layeredType.TrimmerPosition);

            RuleParameterExtended secondRowPossitionRuleParam = new RuleParameterExtended();
            // The second-row position is shown only with more than one row, at least one stud on
            // either side, and a first-row position that allows a second row. The change handler
            // applies the same three conditions.
            secondRowPossitionRuleParam.IsVisible = layeredType.RowCount > 1 && (layeredType.StudCount > 0 || layeredType.StudCountRight > 0) && possitionInFrame;
            secondRowPossitionRuleParam.Name = component.GroupName + "SecondRowTrimmerType" + index.ToString();

            secondRowPossitionRuleParam.Caption = ComponentWithTypeVM.GroupIdent + Localization.GetString("globalCaptionSecondRowTrimmerPosition");

            // Any stored second-row value other than the three second-row options is reset on the
            // item to BottomFrameToTopFrame.
            if (layeredType.InternalSecondRowTrimmerPossition != TrimmerType.BottomFrameToTopFrame && 
                layeredType.InternalSecondRowTrimmerPossition != TrimmerType.BottomFrameToSill &&
                layeredType.InternalSecondRowTrimmerPossition != TrimmerType.BottomFrameToHeader)
            {
                layeredType.InternalSecondRowTrimmerPossition = TrimmerType.BottomFrameToTopFrame;
            }

            TrimmerVM.FillSecondRowTrimmePossitionValidOptions(secondRowPossitionRuleParam, layeredType.InternalSecondRowTrimmerPossition);
            secondRowPossitionRuleParam.SetDataType(typeof(string));

            component.RuleParameters.Add(secondRowPossitionRuleParam);
        }

        public void SecondRowTrimmerTypeVisible(object sender, PropertyChangedEventArgs e)
        {
            // Any exception in this handler, such as a missing parameter for First or a value that
            // is not a TrimmerType name, is swallowed. Changes already made before the failure
            // stay in place.
            try
            {
                var rp = sender as RuleParameterExtended;
                if (rp != null)
                {
                    // The second-row parameter's own name has "SecondRow" between the group name
                    // and "TrimmerType", so a change to it does not match any of these keys.
                    if (rp.Name.Contains(component.GroupName + "TrimmerType") ||
                        rp.Name.Contains(component.GroupName + "TrimmerRowCount") ||
                        rp.Name.Contains(component.GroupName + "TrimmerStudCount") ||
                        rp.Name.Contains(component.GroupName + "TrimmerStudCountRight"))
                    {
                        int index = -1;
                        // The longer key TrimmerStudCountRight is removed before TrimmerStudCount.
                        // Otherwise "HeaderTrimmerStudCountRight2" would leave "Right2" instead of
                        // "2". If anything else remains in the name, TryParse fails and the
                        // handler does nothing.
                        if (Int32.TryParse(rp.Name.Replace(component.GroupName + "TrimmerType", "").Replace(component.GroupName + "TrimmerRowCount", "")
                            .Replace(component.GroupName + "TrimmerStudCountRight", "").Replace(component.GroupName + "TrimmerStudCount", ""), out index))
                        {
                            int studCount = component.RuleParameters.FindParameter(component.GroupName + "TrimmerStudCount" + index.ToString()).
                                GetValueInteger(0);

                            int studCountRight = 0;
                            // Only the right count is looked up with a null check, because
                            // AddTrimmerStudCountRule adds it only when asked.
                            var rightStudCountRP = component.RuleParameters.FindParameter(component.GroupName + "TrimmerStudCountRight" + index.ToString());
                            if (rightStudCountRP != null)
                            {
                                studCountRight = rightStudCountRP.GetValueInteger(0);
                            }

                            bool studCountGood3 = studCount > 0 || studCountRight > 0;

                            RuleParameterExtended trimmerRowCountRP = component.RuleParameters.First(x => x.Name == component.GroupName + "TrimmerRowCount" + index.ToString());
                            int rowCount = trimmerRowCountRP.GetValueInteger(0);

                            TrimmerType trimmerType1 = (TrimmerType)Enum.Parse(typeof(TrimmerType), 
                                component.RuleParameters.First(x => x.Name == component.GroupName + "TrimmerType" + index.ToString()).GetValueString());

                            bool enableSecondRowTrimmer4 = (rowCount > 1 && studCountGood3 && TrimmerTypeUtils.IsTrimmerTypeValidToAllowSillToHeaderHeaderToTop(trimmerType1));

                            RuleParameterExtended secondRowTrimmerTypeRp = component.RuleParameters.First(x => x.Name == component.GroupName + "SecondRowTrimmerType" + index.ToString());
                            secondRowTrimmerTypeRp.IsVisible = enableSecondRowTrimmer4;

                            TrimmerType trimmerType2 = (TrimmerType)Enum.Parse(typeof(TrimmerType), secondRowTrimmerTypeRp.GetValueString());

                            // The first row is at the header, and the top-frame option is excluded
                            // further down in that case. So a second row still at
                            // BottomFrameToTopFrame moves to BottomFrameToHeader so that it
                            // selects an option the list keeps.
                            if (trimmerType2 == TrimmerType.BottomFrameToTopFrame && 
                                trimmerType1 == TrimmerType.BottomFrameToHeader)
                            {
                                trimmerType2 = TrimmerType.BottomFrameToHeader;
                            }

                            // With three rows, an enabled second row and a first row at
                            // BottomFrameToTopFrame, the second row is left with BottomFrameToSill
                            // as its only option and that option is selected.
                            bool useSpecialOptions = (rowCount == 3 && enableSecondRowTrimmer4 && trimmerType1 == TrimmerType.BottomFrameToTopFrame);

                            if (useSpecialOptions)
                            {
                                TrimmerVM.FillSecondRowTrimmePossitionValidOptions(secondRowTrimmerTypeRp, TrimmerType.BottomFrameToSill, true, true);
                            }
                            else
                            {
                                bool excludeTrimmerToTopFrame = trimmerType1 == TrimmerType.BottomFrameToHeader;

                                TrimmerVM.FillSecondRowTrimmePossitionValidOptions(secondRowTrimmerTypeRp, trimmerType2, excludeTrimmerToTopFrame);
                            }

                            // The maximum of three rows is allowed only when the second row is
                            // enabled and the first row runs bottom frame to top frame. In every
                            // other case a row count above two is clamped. For example, three rows
                            // followed by a change of the first row to BottomFrameToHeader sets
                            // the row count to "2" and the maximum back to two.
                            bool secondMaximum3 = enableSecondRowTrimmer4 && trimmerType1 == TrimmerType.BottomFrameToTopFrame;
                            if (secondMaximum3)
                            {
                                if (trimmerRowCountRP.ToolTipDescription != "maximum3;minimum1")
                                {
                                    trimmerRowCountRP.ToolTipDescription = "maximum3;minimum1";
                                }
                            }
                            else
                            {
                                if (rowCount > 2)
                                {
                                    trimmerRowCountRP.ValueString = 2.ToString();
                                }

                                if (trimmerRowCountRP.ToolTipDescription != "maximum2;minimum1")
                                {
                                    trimmerRowCountRP.ToolTipDescription = "maximum2;minimum1";
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #endregion
    }
}
