using System.Collections.ObjectModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds.Vm
{
    /// <summary>
    /// The split and shorten rows of one plate kind (top plate, bottom plate, top cover, bottom
    /// pad) at a frame end connection: one row per member of the plate's block.
    /// </summary>
    public class PlateBlockSplitShortenVm : BindableBase
    {
        private readonly PlateSplitShortenSettings _settings;
        private readonly PlateSettings _plateSettings;
        private ObservableCollection<FrameJoinSplitData> _items = new ObservableCollection<FrameJoinSplitData>();
        private bool _splitLengthenColumnIsEnabled = true;

        public string Caption { get; }

        public ObservableCollection<FrameJoinSplitData> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public bool SplitLengthenColumnIsEnabled
        {
            get => _splitLengthenColumnIsEnabled;
            set => SetProperty(ref _splitLengthenColumnIsEnabled, value);
        }

        public PlateBlockSplitShortenVm(PlateSplitShortenSettings settings, PlateSettings plateSettings, string caption)
        {
            _settings = settings;
            _plateSettings = plateSettings;
            Caption = caption;
        }

        /// <summary>
        /// Brings the rows to the plate block's members and shows them.
        /// </summary>
        public void CreateSplitParameters(bool isVJoin, bool isTJoin, CustomConnectionBaseUiData uiData, WallJoinType connectionType)
        {
            if (_plateSettings?.Block != null)
            {
                _settings.Synch(_plateSettings.Block);
            }
            RefreshItems(isTJoin);
        }

        public void RefreshItems(bool isTJoin)
        {
            Items = new ObservableCollection<FrameJoinSplitData>(_settings.PlateSplitData);
        }
    }
}
