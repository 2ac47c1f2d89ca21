/*
 * Supplies the V connection settings of the wall defaults to the shared end-join tab, and groups
 * its rows under V Connections with the V-join stud type.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins
{
    /// <summary>
    /// Settings tab of one V (V, VFE, VI, VFI) wall end join (see EndJoinInfoWPFBase).
    /// </summary>
    public class VJoinInfoWPF : EndJoinInfoWPFBase
    {
        /// <summary>
        /// The last base argument is true, and CreateRuleParameters passes it on to the
        /// link-to-wall rows.
        /// </summary>
        public VJoinInfoWPF(WallJoinType jt, TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator)
            : base(jt, typesFilter, extendEndsEnabled, eventAggregator, "V Connections", Mark.StudType.VJoinStud, true)
        {
        }

        protected override RotatableConnectionBase GetConnectionConfig(DefaultWallFrameInfo wallFrame) => wallFrame.GetVConnectionConfig(_joinType);
    }
}
