/*
 * View model for the settings rows of an L wall connection, in an outer or an internal variant
 * chosen when it is built. One CreateRuleParameters overload reads the defaults from a
 * DefaultFrameInfo, the other from a single EndFrameSegment. Both run the base Init with the
 * chosen connection config, then add the end-type row followed by the offset, side stud, blocking
 * and link-to-wall rows. PropertyChangedMy keeps the stud and blocking rows' visibility in step
 * with the end type, and the matching UpdateFromRuleParameters overload writes the edited values
 * back.
 */
using System.Linq;
using System.Xml.Serialization;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Events;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins
{
    public class LJoinInfoVM: BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins.RotatableConnectionBaseVM
    {
        /// <summary>
        /// True only when built with WallJoinType.LI; it selects the internal join fields, the
        /// inner caption and the "LInternal" TAG.
        /// </summary>
        private readonly bool _isInternalLJoin;
         
        public LJoinInfoVM(TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator) :
            base(typesFilter, extendEndsEnabled, eventAggregator)
        {
            GroupName = "L Connections";
            this.StudsType = Mark.StudType.WallEndLEnd;
        }
        
        /// <summary>
        /// Chains to the first constructor, so GroupName and StudsType are set for both variants.
        /// </summary>
        public LJoinInfoVM(WallJoinType jt, TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator) : this(typesFilter, extendEndsEnabled, eventAggregator)
        {
            _isInternalLJoin = (jt == WallJoinType.LI);
            if (_isInternalLJoin)
            {
                TAG = "LInternal";
            }
        }

        [XmlIgnore]
        public System.ComponentModel.PropertyChangedEventHandler PropertyChangedHandler2;

        /// <summary>
        /// Reads the end type and connection config of the outer or internal side from the wall
        /// frame defaults.
        /// </summary>
        public void CreateRuleParameters(DefaultFrameInfo defaultFrameInfo, Document doc2, BeamTypesCahce beamCache2,
            ConfigurationType ct2)
        {
            var mt = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            var endType = defaultFrameInfo.DefaultWallFrame;
            FrameEndType val;
            var wallJoinType = WallJoinType.L;
            if (this._isInternalLJoin)
            {
                val = endType.LJoinTypeInternal;
                wallJoinType = WallJoinType.LI;
            }
            else
            {
                val = endType.LJoinType;
            }

            RotatableConnectionBase rotatableConnection;
            if (this._isInternalLJoin)
            {
                rotatableConnection = endType.LConnectionConfigInternal;
            }
            else
            {
                rotatableConnection = endType.LConnectionConfig;
            }

            // Init receives the connection config of the chosen side before any row is built here.
            this.Init(doc2, beamCache2, ct2, rotatableConnection, mt, wallJoinType, false);

            // The end type row is hidden while migration to custom joins is enabled. Each entry
            // uses the enum name as key, the description as caption, and a generated tag as its
            // third value.
            var r1 = new RuleParameterExtended()
            {
                Name = "ruleLeftWallEndType",
                Caption = "    " + Ac.Mui.Localization.GetString("globalCaptionLConnectionOuter"),
                IsVisible = !MigrateFrameEndsAndTToCustomJoins.EnableMigrate,
            };
            if (this._isInternalLJoin)
            {
                r1.Caption = "    " + Ac.Mui.Localization.GetString("globalCaptionLConnectionInner");
            }

            foreach (var lefEndType in FrameEndTypeUtils.GetSortedLJoinEnumValues())
            {
                // Only end types allowed for this join type, configuration and material are
                // listed; ValueString below is set from the stored value whether or not it is
                // listed.
                if (FrameEndTypeUtils.IsConfigurationAllowed(lefEndType, wallJoinType, ct, mt))
                r1.AddKeyValue(
                    System.Enum.GetName(typeof(FrameEndType), lefEndType),
                    (lefEndType.GetDescription()), FrameEndTypeUtils.GenereateFrameEndTag(lefEndType, wallJoinType));
            }

            r1.ValueString = System.Enum.GetName(typeof(FrameEndType), val);
            r1.SetDataType(typeof(string));

            _ruleParameters.Add(r1);

            this.CreateFrameEndOffsetRuleParameters(false);
            // The blocking info derived from the current end type is passed to the side stud and
            // blocking row builders.
            var blkInfo = TJoinConfigurationBase.IsBlockingAndDistance(val);
            this.CreateSideStudOffsetRuleParameters(blkInfo, val);
            this.CreateBlockRuleParameters(blkInfo, true);
            this.CreateLinkToWallRuleParameters(defaultFrameInfo, false, false);
            // Assigned again only after all dependent rows have been added.
            r1.ValueString = r1.ValueString;
        }
        /// <summary>
        /// Only an exact zero result is rejected here, with the positive-number message. Any other
        /// value keeps the message ValidateDouble produced, which may be null.
        /// </summary>
        public string Validate(RuleParameterExtended rp)
        {
            string msg = null;
            double ovrHang = Validator.ValidateDouble(dma, rp, out msg);
            if (ovrHang == 0)
            {
                msg = Ac.Mui.Localization.GetString("messageEnterPossitiveNumericValue");
            }

            return msg;
        }

        /// <summary>
        /// Builds the same rows as the overload above, but the end type, join type and connection
        /// config come from one frame end segment, and Init's last argument is true.
        /// </summary>
        public void CreateRuleParameters(EndFrameSegment endSegment, Document doc2,
            TotalFrame frame, BeamTypesCahce beamCache2,
            ConfigurationType ct2)
        {
            var mt = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            this.Init(doc2, beamCache2, ct2, endSegment.ConnectionConfig, mt, endSegment.JoinType, true);
            var r1 = new RuleParameterExtended()
            {
                Name = "ruleLeftWallEndType",
                Caption = "    " + Ac.Mui.Localization.GetString("globalCaptionLConnectionOuter"),
                IsVisible = !MigrateFrameEndsAndTToCustomJoins.EnableMigrate,
            };
            if (this._isInternalLJoin)
            {
                r1.Caption = "    " + Ac.Mui.Localization.GetString("globalCaptionLConnectionInner");
            }

            foreach (var lefEndType in FrameEndTypeUtils.GetSortedLJoinEnumValues())
            {
                if (FrameEndTypeUtils.IsConfigurationAllowed(lefEndType, WallJoinType.L, ct, mt))
                    r1.AddKeyValue(
                        System.Enum.GetName(typeof(FrameEndType), lefEndType),
                        (lefEndType.GetDescription()), FrameEndTypeUtils.GenereateFrameEndTag(lefEndType, endSegment.JoinType));
            }

            r1.ValueString = System.Enum.GetName(typeof(FrameEndType), endSegment.EndType);
            r1.SetDataType(typeof(string));

            _ruleParameters.Add(r1);

            this.CreateFrameEndOffsetRuleParameters(false);
            var blkInfo = TJoinConfigurationBase.IsBlockingAndDistance(endSegment.EndType);
            this.CreateSideStudOffsetRuleParameters(blkInfo, endSegment.EndType);
            this.CreateBlockRuleParameters(blkInfo, true);
            this.CreateLinkToWallRuleParameters(frame.DefaultFrameInfo, false, false);
            r1.ValueString = r1.ValueString;
        }

        /// <summary>
        /// Base handling runs first. For the end type row, the new value is parsed and the side
        /// stud and blocking rows are shown or hidden to match; a parse failure is swallowed.
        /// PropertyChangedHandler2 is then called for every RuleParameterExtended sender, even if
        /// that step failed.
        /// </summary>
        public override void PropertyChangedMy(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is RuleParameterExtended rp)
            {
                try
                {
                    base.PropertyChangedMy(sender, e);
                    if (rp.Name == "ruleLeftWallEndType")
                    {
                        FrameEndType val = (FrameEndType)System.Enum.Parse(typeof(FrameEndType), rp.GetValueString());
                        var blkInfo = TJoinConfigurationBase.IsBlockingAndDistance(val);
                        this.SetSideStudOffsetRuleParametersVisibility(blkInfo, val);
                        this.SetBlockingRuleParametersVisibility(blkInfo);
                    }
                }
                catch
                {
                }

                if (this.PropertyChangedHandler2 != null)
                {
                    this.PropertyChangedHandler2(this.RuleParameters, null);
                }
            }
        }

        /// <summary>
        /// Writes the edited end type into LJoinTypeInternal or LJoinType, depending on the
        /// variant. First throws if the end type row is missing, and Enum.Parse throws on an
        /// unknown name; neither is caught here.
        /// </summary>
        public void UpdateFromRuleParameters(DefaultWallFrameInfo joinInfo, Document doc)
        {
            this.UpdateLinkToWallRuleParameters();
            this.UpdateSideStudOffsetRuleParameters();
            if (this._isInternalLJoin)
            {
                joinInfo.LJoinTypeInternal =
                (FrameEndType)System.Enum.Parse(typeof(FrameEndType),
                    _ruleParameters.First((x) => x.Name == "ruleLeftWallEndType").GetValueString());
            }
            else
            {
                joinInfo.LJoinType =
                    (FrameEndType)System.Enum.Parse(typeof(FrameEndType),
                        this._ruleParameters
                            .First((x) => x.Name == "ruleLeftWallEndType")
                            .GetValueString());
            }

            this.UpdateFrameEndOffsetRuleParameters();
            this.UpdateBlockRuleParameters();
        }
        /// <summary>
        /// Writes the end type and Rotate180 back to the segment through UpdateEnum and
        /// UpdateBoolean, each given the segment's current value. The rotate row is looked up as
        /// GroupName plus "ruleRotate180".
        /// </summary>
        public void UpdateFromRuleParameters(EndFrameSegment endSegment, Document doc)
        {
            this.UpdateLinkToWallRuleParameters();
            this.UpdateSideStudOffsetRuleParameters();
            endSegment.EndType = 
                this._ruleParameters.UpdateEnum<FrameEndType>("ruleLeftWallEndType",
                    endSegment.EndType);
            endSegment.Rotate180 =
                this._ruleParameters.UpdateBoolean(GroupName + "ruleRotate180", endSegment.Rotate180);
            this.UpdateFrameEndOffsetRuleParameters();
            this.UpdateBlockRuleParameters();
        }


        
    }
}
