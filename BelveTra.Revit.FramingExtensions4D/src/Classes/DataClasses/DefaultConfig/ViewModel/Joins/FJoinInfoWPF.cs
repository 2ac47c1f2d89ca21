using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins
{
    /// <summary>
    /// Settings tab of one free end (F, FTS, FLI, FLE, FTI, FS, FE) wall end join (see EndJoinInfoWPFBase).
    /// </summary>
    public class FJoinInfoWPF : EndJoinInfoWPFBase
    {
        private bool _isVisible = true;

        /// <summary>
        /// Whether the tab is shown (the split free ends are hidden on other hosts than walls).
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        public FJoinInfoWPF(WallJoinType jt, TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator)
            : base(jt, typesFilter, extendEndsEnabled, eventAggregator, "F Connections", Mark.StudType.WallEndFEnd, false)
        {
        }

        protected override RotatableConnectionBase GetConnectionConfig(DefaultWallFrameInfo wallFrame) => wallFrame.GetFConnectionConfig(_joinType);
    }
}
