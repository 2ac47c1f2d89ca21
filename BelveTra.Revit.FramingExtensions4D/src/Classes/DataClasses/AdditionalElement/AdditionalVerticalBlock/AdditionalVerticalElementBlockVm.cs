/*
 * Edits an additional vertical block inside the custom join editor. It adds lock-to, direction,
 * offset, spacing and count rule parameters in front of those that CustomJoinVmBase builds, and
 * writes the edited values back into the block's LockToElementSettings and Number. When the
 * lock-to choice changes, it tells the owner whether the mode is FromSelectedExternal.
 * CreateCustomJoinRuleParameters has to run first, because it fills the parameter list and hooks
 * the change handlers that the other methods depend on.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using Prism.Events;
using System;
using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    public class AdditionalVerticalElementBlockVm :CustomJoinVmBase
    {
        private readonly AdditionalVerticalInfo _block;
        private Action<bool> _lockToElementSettingChanged;
        private AdditionalElementType _additionalElementType;

        /// <summary>
        /// The base works on block.Settings.Block as a standard opening with connection F, and the
        /// connection becomes T once the parameters are built.
        /// </summary>
        public AdditionalVerticalElementBlockVm(AdditionalVerticalInfo block,
            AdditionalElementType additionalElementType,
            StudType studType,
            bool extendEndsEnabed,
            bool isInstanceConfiguration,
            TypesFilter typesFilter,
            Document doc,
            Action<bool> lockToElementSettingChanged,
            bool isLeft,
            IEventAggregator eventAggregator) : base(block.Settings.Block, 
                extendEndsEnabed,
                studType,
                isInstanceConfiguration,
                typesFilter, 
                doc, 
                isLeft, 
                eventAggregator, 
                FrameOpeningType.StandardOpening, WallJoinType.F, false)
        {
            _additionalElementType = additionalElementType;
            _lockToElementSettingChanged = lockToElementSettingChanged;
            _block = block;
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionAdditionalVerticalBlock");
            GroupName = "AdditionalVerticalBlock";
        }



        public override void CreateCustomJoinRuleParameters(
            BeamTypesCahce beamCache,
            ConfigurationType ct,
            StructuralMaterialType mt, bool isReadOnly = true)
        {
            // Support stud vertical blocks get neither the insert-direction nor the lock-to
            // parameter, so no lock-to change is raised for them.
            if (_additionalElementType != AdditionalElementType.SupportStudVertical)
            {
                _ruleParameters.Add(
                    VerAdditionalElementVM.CreateDirectionFromSelectedParameter(_block.Settings.LockToElementSettings.DirectionFromSelected));

                _ruleParameters.Add(
                    VerAdditionalElementVM.CreateLockToParameter(_block.Settings.LockToElementSettings.LockDirectionForm, null));
            }

            _ruleParameters.Add(
                VerAdditionalElementVM.CreateOffsetParameter(_doc, _block.Settings.LockToElementSettings.Offset));

            _ruleParameters.Add(
                VerAdditionalElementVM.CreateSpacingParameter(_doc, _block.Settings.LockToElementSettings.Spacing));

            _ruleParameters.Add(VerAdditionalElementVM.CreateNumberRule(_block.Number));

            // The connection must be T before the base builds its parameters. The base is always
            // called with isReadOnly false, whatever the caller passed in.
            _connectionType = WallJoinType.T;
            base.CreateCustomJoinRuleParameters(beamCache, ct, mt, false);

            // The handler is wrapped by EventHandlerUtils.MakeWeakSpecial and given a callback
            // that removes that same wrapper from Items.PropertyChanged.
            _block.Settings.Block.Definition.Items.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(
                PropertyChangedMy,
                h => _block.Settings.Block.Definition.Items.PropertyChanged -= h);

            // This subscription is direct. Calling this method twice attaches the handler twice
            // and adds every parameter again.
            RuleParameters.PropertyChanged += PropertyChangedMy;
        }

        /// <summary>
        /// Each value is read back by its rule name, with the block's current value passed as the
        /// fallback. The block's own fields are written before the base updates its part.
        /// </summary>
        public override void UpdateCustomJoinParameters()
        {
          _block.Settings.LockToElementSettings.DirectionFromSelected =  _ruleParameters.UpdateEnum("ruleInsertFromDirection", _block.Settings.LockToElementSettings.DirectionFromSelected);

          _block.Settings.LockToElementSettings.LockDirectionForm = GetLockDirectionFormValue();

          _block.Settings.LockToElementSettings.Offset = RuleParameters.UpdateDoubleLength("ruleOffset", _doc, _block.Settings.LockToElementSettings.Offset);

          _block.Settings.LockToElementSettings.DistanceFromLock = RuleParameters.UpdateDoubleLength("ruleDistanceFromLocked", _doc, _block.Settings.LockToElementSettings.DistanceFromLock);

          _block.Settings.LockToElementSettings.Spacing = RuleParameters.UpdateDoubleLength("ruleSpacing", _doc, _block.Settings.LockToElementSettings.Spacing);

          _block.Number =  RuleParameters.UpdateInt("numberRule", _block.Number);

            base.UpdateCustomJoinParameters();
        }

        private MeasureDirection GetLockDirectionFormValue()
        {
            return RuleParameters.UpdateEnum("ruleLockTo", _block.Settings.LockToElementSettings.LockDirectionForm);
        }

        /// <summary>
        /// Only the visible "ruleLockTo" parameter triggers anything. Changes sent from the block's
        /// Items are ignored because the sender is not a RuleParameterExtended. The callback gets
        /// true only for FromSelectedExternal, and RuleLockToChanged then adjusts the other
        /// parameters for the new mode. All exceptions are swallowed.
        /// </summary>
        public void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var st = sender as RuleParameterExtended;


                if (st != null)
                {
                    if (st.Name == "ruleLockTo")
                    {
                        if (st.IsVisible)
                        {
                            var m = GetLockDirectionFormValue();
                            if (_lockToElementSettingChanged != null)
                            {
                                var isExternal = m == MeasureDirection.FromSelectedExternal;
                                _lockToElementSettingChanged.Invoke(isExternal);
                            }
                            VerAdditionalElementVM.RuleLockToChanged(RuleParameters, m);
                        }
                    }
                }

            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Reading DisplayName always returns the localized caption, whatever was assigned in the
        /// constructor.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return FramingLocalizationUtils.GetString("globalCaptionAdditionalVerticalBlock");
            }
        }

        /// <summary>
        /// This is the stud type used for this kind of element, and it is available without an
        /// instance.
        /// </summary>
        public static StudType GetStudType()
        {
            return StudType.VerAdditionalElementStud;
        }
    }
}
