/*
 * Builds the T connection settings as rule parameters and writes the chosen values back. The two
 * CreateRuleParameters overloads fill _ruleParameters from either a default wall frame
 * configuration or a single T join. Each adds a T join type choice, limited to the types allowed
 * for the current structural material, and then the side stud offset, blocking and link-to-wall
 * parameters. The two UpdateFromRuleParameters overloads read the same parameters back into their
 * targets. PropertyChangedMy watches for a change of join type and then resets which offset and
 * blocking parameters are visible.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB.Structure;
using Ac.Mui;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class TJoinInfoVM : RotatableConnectionBaseVM
    {
        #region Constructors

        public TJoinInfoVM(TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator)
            : base(typesFilter, extendEndsEnabled, eventAggregator)
        {
            GroupName = "T Connections";

            StudsType = StudType.TJoinStud;
        }

        #endregion

        #region Methods

        public void CreateRuleParameters(DefaultFrameInfo dfi, Autodesk.Revit.DB.Document doc2, BeamTypesCahce beamCache2, ConfigurationType ct2)
        {
            DefaultWallFrameInfo join = dfi.DefaultWallFrame;

            StructuralMaterialType material = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            // Init gets the document, the beam cache and the default wall frame's T connection
            // config before any parameter is built. This overload passes false as the last
            // argument, while the per-join overload passes true.
            Init(doc2, beamCache2, ct2, join.TConnectionConfig, material, WallJoinType.T, false);

            var ruleParam1 = new RuleParameterExtended
            {
                Name = "ruleTJoinType",
                Caption = "    " + Localization.GetString("globalCaptionTConnection"),
                IsVisible = !MigrateFrameEndsAndTToCustomJoins.EnableMigrate
            };

            // Options keep the order returned by GetSortedEnumValues. Each option is keyed by its
            // enum name and carries a description and a frame end tag.
            foreach (TJoinType type in TJoinTypeUtils.GetSortedEnumValues())
            {
                if (TJoinTypeUtilities.IsConfigurationAllowed(type, material))
                    ruleParam1.AddKeyValue(Enum.GetName(typeof(TJoinType), type), 
                        OpeningHeaderTypeUtils.GetDescription(type), 
                        FrameEndTypeUtils.GenereateFrameEndTag(type, WallJoinType.T));
            }

            // If assigning the stored join type throws, the exception is ignored and the parameter
            // is left without that selection.
            try
            {
                ruleParam1.ValueString = Enum.GetName(typeof(TJoinType), join.TJoinType);
            }
            catch { }

            ruleParam1.SetDataType(typeof(string));
            _ruleParameters.Add(ruleParam1);

            // The join type info comes from the stored join type, not from the parameter's value.
            // It decides how the side stud offset and blocking parameters are built.
            JoinTypeInfo jti = TJoinConfigurationBase.IsBlockingAndDistance(join.TJoinType);

            CreateSideStudOffsetRuleParameters(Localization.GetString("globalCaptionSideStudOffset"), jti);
            CreateBlockRuleParameters(jti);
            CreateLinkToWallRuleParameters(dfi);

            // Assigning the value to itself runs the ValueString setter again now that the offset,
            // blocking and link parameters exist, so anything the setter triggers can see them.
            ruleParam1.ValueString = ruleParam1.ValueString;
        }

        public string Validate(RuleParameterExtended rp)
        {
            string errorMessage = null;
            double prm1 = Validator.ValidateDouble(dma, rp, out errorMessage);
            // Only an exact zero is checked here. It replaces any message from ValidateDouble. Any
            // other value returns ValidateDouble's message unchanged.
            if (prm1 == 0)
            {
                errorMessage = Localization.GetString("messageEnterPossitiveNumericValue");
            }

            return errorMessage;
        }

        /// <summary>
        /// Update DefaultWallFrameInfo from rule parameters.
        /// </summary>
        public void UpdateFromRuleParameters(DefaultWallFrameInfo joinInfo, Autodesk.Revit.DB.Document doc)
        {
            // The link, side stud offset and blocking updates take no target argument; only the
            // join type is written to joinInfo.
            UpdateLinkToWallRuleParameters();
            UpdateSideStudOffsetRuleParameters();

            try
            {
                // If no parameter is named ruleTJoinType, or its value is not a TJoinType name,
                // the exception is swallowed and TJoinType keeps its previous value.
                joinInfo.TJoinType = (TJoinType)Enum.Parse(typeof(TJoinType), _ruleParameters.First(x => x.Name == "ruleTJoinType").GetValueString());
            }
            catch { }

            UpdateBlockRuleParameters();
        }

        /// <summary>
        /// Update TJoinInfo from rule parameters.
        /// </summary>
        public void UpdateFromRuleParameters(TJoinInfo tJoinInfo, Autodesk.Revit.DB.Document doc)
        {
            UpdateLinkToWallRuleParameters();
            UpdateSideStudOffsetRuleParameters();

            try
            {
                // A missing parameter or an unparsable value is ignored here as well, which leaves
                // JoinType unchanged.
                tJoinInfo.JoinType = (TJoinType)Enum.Parse(typeof(TJoinType), _ruleParameters.First(x => x.Name == "ruleTJoinType").GetValueString());
            }
            catch { }

            UpdateBlockRuleParameters();
        }

        internal void CreateRuleParameters(TJoinInfo tJoinInfo, Autodesk.Revit.DB.Document doc2, TotalFrame frame, BeamTypesCahce beamCache2, ConfigurationType ct2)
        {
            StructuralMaterialType material = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            // The config comes from the join itself rather than from a default wall frame. The
            // link-to-wall parameters further down use the frame's default frame info.
            Init(doc2, beamCache2, ct2, tJoinInfo.ConnectionConfig, material, WallJoinType.T, true);

            var ruleParam1 = new RuleParameterExtended
            {
                Name = "ruleTJoinType",
                Caption = "    " + Localization.GetString("globalCaptionTConnection"),
                IsVisible = !MigrateFrameEndsAndTToCustomJoins.EnableMigrate
            };

            foreach (TJoinType type in TJoinTypeUtils.GetSortedEnumValues())
            {
                if (TJoinTypeUtilities.IsConfigurationAllowed(type, material))
                    ruleParam1.AddKeyValue(Enum.GetName(typeof(TJoinType), type), 
                        OpeningHeaderTypeUtils.GetDescription(type),
                        FrameEndTypeUtils.GenereateFrameEndTag(type, WallJoinType.T));
            }

            try
            {
                ruleParam1.ValueString = Enum.GetName(typeof(TJoinType), tJoinInfo.JoinType);
            }
            catch { }

            ruleParam1.SetDataType(typeof(string));
            _ruleParameters.Add(ruleParam1);

            JoinTypeInfo jti = TJoinConfigurationBase.IsBlockingAndDistance(tJoinInfo.JoinType);

            CreateSideStudOffsetRuleParameters(Localization.GetString("globalCaptionSideStudOffset"), jti);
            CreateBlockRuleParameters(jti);
            CreateLinkToWallRuleParameters(frame.DefaultFrameInfo);

            ruleParam1.ValueString = ruleParam1.ValueString;
        }

        /// <summary>
        /// Listen on PropertyChanged of a rule parameter.
        /// </summary>
        public override void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            var rp = sender as RuleParameterExtended;
            if (rp != null)
            {
                try
                {
                    // The base handler runs for every rule parameter. Only a change of the join
                    // type parameter goes on to recompute visibility. Any exception, for example a
                    // value that is not a TJoinType name, is swallowed and leaves visibility as it
                    // was.
                    base.PropertyChangedMy(sender, e);

                    if (rp.Name == "ruleTJoinType")
                    {
                        TJoinType tJoinType = (TJoinType)Enum.Parse(typeof(TJoinType), rp.GetValueString());
                        JoinTypeInfo jti = TJoinConfigurationBase.IsBlockingAndDistance(tJoinType);

                        // FrameEndType._0Y0X0Z is passed as the frame end type for the side stud
                        // offset visibility.
                        SetSideStudOffsetRuleParametersVisibility(jti, FrameEndType._0Y0X0Z);
                        SetBlockingRuleParametersVisibility(jti);
                    }
                }
                catch { }
            }            
        }

        #endregion
    }
}
