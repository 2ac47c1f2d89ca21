/*
 * View model for the additional vertical block settings, built on the custom join view model. It
 * puts three lock-to parameters (insert direction, lock-to form, offset) ahead of the base rule
 * parameters. On update it writes them back into the block's LockToElementSettings before the base
 * update. When the visible ruleLockTo parameter changes, it tells a callback whether
 * FromSelectedExternal is selected and lets VerAdditionalElementVM adjust the other parameters.
 */
using System;
using System.Text;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Prism.Events;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public class AdditionalVerticalBlockVm : Openings.CustomJoinVmBase
    {
        /// <summary>
        /// Holds the lock-to settings; the base receives only block.Block.
        /// </summary>
        readonly AdditionalVerticalBlockSettings _block;
        /// <summary>
        /// Receives true exactly when the lock-to form is MeasureDirection.FromSelectedExternal.
        /// </summary>
        Action<bool> _lockToElementSettingChanged;

        /// <summary>
        /// The base starts as a standard opening with WallJoinType.F;
        /// CreateCustomJoinRuleParameters switches the connection type to T before building the
        /// base parameters.
        /// </summary>
        public AdditionalVerticalBlockVm(AdditionalVerticalBlockSettings block, bool extendEndsEnabed, StudType studType, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, Action<bool> lockToElementSettingChanged, bool isLeft, IEventAggregator eventAggregator)
            : base(block.Block, extendEndsEnabed, studType, isInstanceConfiguration, typesFilter, doc, isLeft, eventAggregator, FrameOpeningType.StandardOpening, WallJoinType.F, false)
        {
            _lockToElementSettingChanged = lockToElementSettingChanged;

            _block = block;

            DisplayName = FramingLocalizationUtils.GetString("globalCaptionAdditionalVerticalBlock");

            GroupName = "AdditionalVerticalBlock";
        }


        /// <summary>
        /// The lock-to parameters are added first so they come ahead of the base ones. The base is
        /// always built editable, whatever isReadOnly says. Handlers are attached after the base
        /// call, so RuleParameters is already filled.
        /// </summary>
        public override void CreateCustomJoinRuleParameters(BeamTypesCahce beamCache, Config.ConfigurationType ct, Autodesk.Revit.DB.Structure.StructuralMaterialType mt, bool isReadOnly = true)
        {
            this._ruleParameters.Add(VerAdditionalElementVM.CreateDirectionFromSelectedParameter(_block.LockToElementSettings.DirectionFromSelected));
            this._ruleParameters.Add(VerAdditionalElementVM.CreateLockToParameter(_block.LockToElementSettings.LockDirectionForm, null));
            this._ruleParameters.Add(VerAdditionalElementVM.CreateOffsetParameter(_doc, _block.LockToElementSettings.Offset));
            _connectionType = WallJoinType.T;
            base.CreateCustomJoinRuleParameters(beamCache, ct, mt, false);


            // Uses a weak handler with an unsubscribe callback, so the view model is not held
            // alive by the block's item list.
            _block.Block.Definition.Items.PropertyChanged +=
                EventHandlerUtils.MakeWeakSpecial<System.ComponentModel.PropertyChangedEventHandler>(
                PropertyChangedMy,
                (h) => _block.Block.Definition.Items.PropertyChanged -= h
                );

            RuleParameters.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PropertyChangedMy);
        }


        /// <summary>
        /// Each value is read by parameter name, with the current setting as the fallback when the
        /// parameter is missing.
        /// </summary>
        public override void UpdateCustomJoinParameters()
        {
            _block.LockToElementSettings.DirectionFromSelected = this._ruleParameters.UpdateEnum("ruleInsertFromDirection", _block.LockToElementSettings.DirectionFromSelected);
            _block.LockToElementSettings.LockDirectionForm = this.GetLockDirectionFormValue();
            _block.LockToElementSettings.Offset = this.RuleParameters.UpdateDoubleLength("ruleOffset", _doc, _block.LockToElementSettings.Offset);
            base.UpdateCustomJoinParameters();
        }

        MeasureDirection GetLockDirectionFormValue()
        {
            return this.RuleParameters.UpdateEnum("ruleLockTo", this._block.LockToElementSettings.LockDirectionForm);
        }


        /// <summary>
        /// Only a visible ruleLockTo parameter reacts. Any other sender, including the collection
        /// itself, fails the cast and is ignored. Exceptions are swallowed.
        /// </summary>
        public void PropertyChangedMy(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                 var p = sender as RuleParameterExtended;
                if (p != null)
                {
                    if (p.Name == "ruleLockTo" && p.IsVisible)
                        {
                       
                            var cv = GetLockDirectionFormValue();
                            if (_lockToElementSettingChanged != null)
                            {
                                var ok = cv == MeasureDirection.FromSelectedExternal;
                            
                                _lockToElementSettingChanged(ok);
                            }

                            VerAdditionalElementVM.RuleLockToChanged(RuleParameters, cv);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Always returns the localized caption, whatever was assigned in the constructor.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return FramingLocalizationUtils.GetString("globalCaptionAdditionalVerticalBlock");
            }
        }

        public static StudType GetStudType()
        {
            return StudType.VerticalBlockStud;
        }
    }


}
