/*
 * Builds the rule parameters for editing the wrapped DetailOnVerticalConfig and writes the chosen
 * values back into it. Init fills, in turn, the beam type list from the document's steel types,
 * the stud-side and plate-side lists and the origin-point list, storing each on the model with its
 * stored default as the current value. The Create methods are public static, so these lists can be
 * built without an instance. UpdateDefaultStudsSides reads the current selections back into the
 * model's defaults, so Init must have run first.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Text;
using System;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using static BelveTra.ElementUtils.CollectorUtils;
using BelveTra.WorkshopDrawings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    public class DetailOnVerticalConfigVm
    {
        /// <summary>
        /// The model is changed in place: Init replaces its rule parameters and
        /// UpdateDefaultStudsSides overwrites its defaults.
        /// </summary>
        private readonly DetailOnVerticalConfig _model;

        public DetailOnVerticalConfigVm(DetailOnVerticalConfig model)
        {
            _model = model;
        }

        public void Init(UIDocument doc, TypesFilter typesFilter)
        {
            // This cache is used only by InitBeamTypeRule to fill the beam type list.
            BeamTypesCahce faceBasedBeams = DefaultSettingsUtilities.InitMaterialClassTypes(doc.Document, true);

            InitBeamTypeRule(doc, faceBasedBeams, typesFilter);
            InitSides();
            InitOriginPoint();
        }

        private void InitSides()
        {
            // For the wood tool, plain left and right are mapped to their frame variants before the list is built.
            // The wood list offers only the frame variants, so the stored value would otherwise
            // have no matching entry there.
            if (GLOBAL_STATE.IsWoodTool() && _model.DefaultStudSide == OffsetFromType.FromLeft) { _model.DefaultStudSide = OffsetFromType.FromFrameLeft; }
            if (GLOBAL_STATE.IsWoodTool() && _model.DefaultStudSide == OffsetFromType.FromRight) { _model.DefaultStudSide = OffsetFromType.FromFrameRight; }

            // The stored defaults become the initial selection of each list.
            _model.RpStudSide = CreateStudSideRuleParameter(_model.DefaultStudSide);
            _model.RpPlateSide = CreatePlateSideRuleParameter(_model.DefaultPlateSide);
        }

        /// <summary>
        /// Keys are enum member names and captions are localized text. Under the steel tool,
        /// FromLeft and FromRight are added with the open and closed face captions, since those
        /// overwrite the left and right face captions. Under the wood tool, the two frame variants
        /// are added. Every tool then gets both flange options, so with neither tool active only
        /// the flange entries remain.
        /// </summary>
        public static RuleParameterExtended CreateStudSideRuleParameter(OffsetFromType selectedValue)
        {
            RuleParameterExtended rp = new RuleParameterExtended();
            rp.Name = "rpStudSide";
            rp.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnStud");

            if (GLOBAL_STATE.IsSteelTool())
            {
                string left = Ac.Mui.Localization.GetString("globalCaptionLeftFace");
                string right = Ac.Mui.Localization.GetString("globalCaptionRightFace");

                if (GLOBAL_STATE.IsSteelTool())
                {
                    left = Ac.Mui.Localization.GetString("globalCaptionOpenFace");
                    right = Ac.Mui.Localization.GetString("globalCaptionClosedFace");
                }

                rp.AddKeyValue(Enum.GetName(typeof(OffsetFromType), OffsetFromType.FromLeft), left);
                rp.AddKeyValue(Enum.GetName(typeof(OffsetFromType), OffsetFromType.FromRight), right);
            }

            if (GLOBAL_STATE.IsWoodTool())
            {
                rp.AddKeyValue(Enum.GetName(typeof(OffsetFromType), OffsetFromType.FromFrameLeft), OffsetFromTypeUtils.GetCaption(OffsetFromType.FromFrameLeft, StudType.INVALID));
                rp.AddKeyValue(Enum.GetName(typeof(OffsetFromType), OffsetFromType.FromFrameRight), OffsetFromTypeUtils.GetCaption(OffsetFromType.FromFrameRight, StudType.INVALID));
            }

            rp.AddKeyValue(Enum.GetName(typeof(OffsetFromType), OffsetFromType.FromExternalFlange), OffsetFromTypeUtils.GetCaption(OffsetFromType.FromExternalFlange, StudType.INVALID));
            rp.AddKeyValue(Enum.GetName(typeof(OffsetFromType), OffsetFromType.FromInternalFlange), OffsetFromTypeUtils.GetCaption(OffsetFromType.FromInternalFlange, StudType.INVALID));
            // The selected name is set even when it is not among the keys, for example FromLeft
            // under the wood tool, which InitSides avoids by remapping first.
            rp.ValueString = Enum.GetName(typeof(OffsetFromType), selectedValue);

            rp.SetDataType(typeof(string));
            return rp;
        }



        /// <summary>
        /// Offers the same four plate locations under every tool; captions come from
        /// InsertLocationUtils with StudType.INVALID, as in the stud list.
        /// </summary>
        public static RuleParameterExtended CreatePlateSideRuleParameter(InsertLocation selectedValue)
        {
            RuleParameterExtended rp = new RuleParameterExtended();
            rp.Name = "rpPlateSide";
            rp.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnPlate");
            rp.AddKeyValue(Enum.GetName(typeof(InsertLocation), InsertLocation.Top), InsertLocationUtils.GetCaption(InsertLocation.Top, StudType.INVALID));
            rp.AddKeyValue(Enum.GetName(typeof(InsertLocation), InsertLocation.Bottom), InsertLocationUtils.GetCaption(InsertLocation.Bottom, StudType.INVALID));
            rp.AddKeyValue(Enum.GetName(typeof(InsertLocation), InsertLocation.ExternalFlangeFace), InsertLocationUtils.GetCaption(InsertLocation.ExternalFlangeFace, StudType.INVALID));
            rp.AddKeyValue(Enum.GetName(typeof(InsertLocation), InsertLocation.InternalFlangeFace), InsertLocationUtils.GetCaption(InsertLocation.InternalFlangeFace, StudType.INVALID));
            rp.ValueString = Enum.GetName(typeof(InsertLocation), selectedValue);

            rp.SetDataType(typeof(string));
            return rp;
        }

        private void InitBeamTypeRule(UIDocument doc, BeamTypesCahce faceBasedBeams, TypesFilter typesFilter)
        {
            // A fresh rule parameter replaces any earlier one, so calling Init again discards the
            // previous beam type selection object.
            _model.RP = new RuleParameterExtended();
            _model.RP.Name = "ruleBeamType";
            _model.RP.ValueString = "";
            _model.RP.ComboBoxRevitVMDataContext = new BelveTra.CommonControls.UI.ItemsSelection.ComboBoxRevitVM();
            _model.RP.ToolTipDescription = "RevitStyle";
            // Both fill calls add to the same rule parameter, family symbols first and then beam
            // types, and both pass the steel material type.
            DefaultSettingsUtilities.FillBeamTypesWithFamilySymbols(doc.Document, typesFilter, faceBasedBeams, StructuralMaterialType.Steel, _model.RP, new List<string>(), ConfigurationType.NONE, false, true, false);
            DefaultSettingsUtilities.FillBeamTypes(doc.Document, typesFilter, faceBasedBeams, StructuralMaterialType.Steel, _model.RP, new List<string>(), ConfigurationType.NONE, false, true, false);


            if (_model.RP.ComboBoxRevitVMDataContext.Items.Count > 0)
            {
                // Keep the stored DefaultType if some combo item has that TypeUID, otherwise take
                // the first key in KeyValues. If KeyValues is also empty, the value stays the
                // empty string set above. With no combo items at all, nothing is selected.
                if (!string.IsNullOrWhiteSpace(_model.DefaultType) && _model.RP.ComboBoxRevitVMDataContext.Items.Any(x => x.TypeUID == _model.DefaultType))
                {
                    _model.RP.ValueString = _model.DefaultType;
                }
                else
                {
                    if (_model.RP.KeyValues.Any())
                    {
                        _model.RP.ValueString = _model.RP.KeyValues[0].Key;
                    }
                }

                // Passes the chosen value to the combo so that its displayed item matches
                // ValueString.
                _model.RP.ComboBoxRevitVMDataContext.SetSelectedItem(_model.RP.ValueString);
            }

            _model.RP.SetDataType(typeof(string));
        }

        private void InitOriginPoint()
        {
            _model.RpOriginPoint = CreateOriginRuleParameter(_model.DefaultOriginPointType);
        }

        /// <summary>
        /// Walks every OriginPointType value and always skips on-face points. includeStartEnd swaps
        /// StartEndPointCloserToPickedPoint for StartAndEndPoint, so at most one of the two
        /// appears. InitOriginPoint relies on the default of false.
        /// </summary>
        public static RuleParameterExtended CreateOriginRuleParameter(OriginPointType selectedValue, bool includeStartEnd = false)
        {
            RuleParameterExtended rp = new RuleParameterExtended();
            rp.Name = "rpOriginPoint";
            rp.Caption = FramingLocalizationUtils.GetString("globalCaptionOriginPoint");

            foreach (OriginPointType vlaue in Enum.GetValues(typeof(OriginPointType)))
            {
                if (OriginPointTypeUtils.IsOnPointOnFace(vlaue))
                {
                    continue;
                }

                if (vlaue == OriginPointType.StartAndEndPoint && !includeStartEnd)
                {
                    continue;
                }

                if (includeStartEnd && vlaue == OriginPointType.StartEndPointCloserToPickedPoint)
                {
                    continue;
                }
                rp.AddKeyValue(Enum.GetName(typeof(OriginPointType), vlaue), OriginPointTypeUtils.GetCaption(vlaue));
            }

            // Entries are sorted by caption, so the list order follows the localized text, not the
            // enum order.
            rp.KeyValues = rp.KeyValues.OrderBy(x => x.Value).ToList();
            rp.ValueString = Enum.GetName(typeof(OriginPointType), selectedValue);

            rp.SetDataType(typeof(string));
            return rp;
        }

        /// <summary>
        /// Each parse has its own try, so a bad or empty value in one list leaves only that default
        /// unchanged. Enum.Parse throws on an empty string or an unknown name, and a rule parameter
        /// still null because Init has not run also ends in the catch.
        /// </summary>
        public void UpdateDefaultStudsSides()
        {
            try
            {
                _model.DefaultStudSide = (OffsetFromType)Enum.Parse(typeof(OffsetFromType), _model.RpStudSide.GetValueString());
            }
            catch
            {
            }

            try
            {
                _model.DefaultPlateSide = (InsertLocation)Enum.Parse(typeof(InsertLocation), _model.RpPlateSide.GetValueString());
            }
            catch
            {
            }

            try
            {
                _model.DefaultOriginPointType = (OriginPointType)Enum.Parse(typeof(OriginPointType), _model.RpOriginPoint.GetValueString());
            }
            catch
            {
            }
        }
    }
}
