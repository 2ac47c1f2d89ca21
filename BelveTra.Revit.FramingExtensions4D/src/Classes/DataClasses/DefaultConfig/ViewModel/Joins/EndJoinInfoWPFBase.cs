/*
 * Base of the end-join settings tabs. A subclass supplies the join's connection configuration from
 * the wall defaults, and this class builds the rows, reacts to end-type edits and writes the rows
 * back. CreateRuleParameters fills _ruleParameters with the end-type row first, then the offset,
 * side-stud, block and link rows. PropertyChangedMy shows or hides the side-stud and block rows as
 * the end type changes. UpdateFromRuleParameters reads the same rows by name, so it must follow
 * CreateRuleParameters.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins
{
    /// <summary>
    /// Settings tab of one wall end join of the F or V kind: its end type and the rows of its connection
    /// configuration, read from and written back to the wall defaults (as LJoinInfoVM for L joins).
    /// </summary>
    public abstract class EndJoinInfoWPFBase : RotatableConnectionBaseVM
    {
        protected readonly WallJoinType _joinType;
        private readonly bool _isVJoin;

        protected EndJoinInfoWPFBase(WallJoinType jt, TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator,
            string groupName, Mark.StudType studsType, bool isVJoin)
            : base(typesFilter, extendEndsEnabled, eventAggregator)
        {
            _joinType = jt;
            _isVJoin = isVJoin;
            GroupName = groupName;
            TAG = jt.ToString();
            StudsType = studsType;
        }

        /// <summary>
        /// The connection configuration of this join in the wall defaults.
        /// </summary>
        protected abstract RotatableConnectionBase GetConnectionConfig(DefaultWallFrameInfo wallFrame);

        public void CreateRuleParameters(DefaultFrameInfo defaultFrameInfo, Document doc, BeamTypesCahce beamCache, ConfigurationType ct)
        {
            var mt = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            var wallFrame = defaultFrameInfo.DefaultWallFrame;
            FrameEndType val = wallFrame.GetFrameEndType(_joinType);
            // Init runs before any rows are added, with this join's connection configuration and
            // the current material type.
            Init(doc, beamCache, ct, GetConnectionConfig(wallFrame), mt, _joinType, false);

            // The end-type row keeps the name ruleLeftWallEndType for every join, and both the
            // handler and the update find it by that name. Its caption is indented by four spaces,
            // and the row is hidden while migration to custom joins is on.
            var r1 = new RuleParameterExtended()
            {
                Name = "ruleLeftWallEndType",
                Caption = "    " + Ac.Mui.Localization.GetString("globalCaption" + _joinType + "Connection", _joinType.ToString()),
                IsVisible = !MigrateFrameEndsAndTToCustomJoins.EnableMigrate,
            };
            // Lists only the end types allowed for this join, configuration type and material, in
            // the sorted L-join order; each entry gets a tag made from its end type and join.
            foreach (var endType in FrameEndTypeUtils.GetSortedLJoinEnumValues())
            {
                if (FrameEndTypeUtils.IsConfigurationAllowed(endType, _joinType, ct, mt))
                    r1.AddKeyValue(Enum.GetName(typeof(FrameEndType), endType), endType.GetDescription(),
                        FrameEndTypeUtils.GenereateFrameEndTag(endType, _joinType));
            }
            r1.ValueString = Enum.GetName(typeof(FrameEndType), val);
            r1.SetDataType(typeof(string));
            _ruleParameters.Add(r1);

            CreateFrameEndOffsetRuleParameters(false);
            // The stored end type decides which side-stud offset and block rows are built.
            var blkInfo = TJoinConfigurationBase.IsBlockingAndDistance(val);
            CreateSideStudOffsetRuleParameters(blkInfo, val);
            CreateBlockRuleParameters(blkInfo);
            CreateLinkToWallRuleParameters(defaultFrameInfo, _isVJoin, false);
            // Assigns the value again after all rows exist, so the setter runs with the full list
            // in place.
            r1.ValueString = r1.ValueString;
        }

        public override void PropertyChangedMy(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.PropertyChangedMy(sender, e);
            if (sender is RuleParameterExtended rp && rp.Name == "ruleLeftWallEndType")
            {
                // Enum.Parse throws when the row holds text that is not a FrameEndType name.
                FrameEndType val = (FrameEndType)Enum.Parse(typeof(FrameEndType), rp.GetValueString());
                var blkInfo = TJoinConfigurationBase.IsBlockingAndDistance(val);
                SetSideStudOffsetRuleParametersVisibility(blkInfo, val);
                SetBlockingRuleParametersVisibility(blkInfo);
            }
        }

        /// <summary>
        /// Writes the rows back to the wall defaults.
        /// </summary>
        public void UpdateFromRuleParameters(DefaultWallFrameInfo joinInfo, Document doc)
        {
            // The link-to-wall and side-stud rows are written before the end type, and the offset
            // and block rows after it.
            UpdateLinkToWallRuleParameters();
            UpdateSideStudOffsetRuleParameters();
            // First throws when the end-type row is missing, for example before
            // CreateRuleParameters has run.
            joinInfo.SetFrameEndType(_joinType, (FrameEndType)Enum.Parse(typeof(FrameEndType),
                _ruleParameters.First(x => x.Name == "ruleLeftWallEndType").GetValueString()));
            UpdateFrameEndOffsetRuleParameters();
            UpdateBlockRuleParameters();
        }
    }
}
