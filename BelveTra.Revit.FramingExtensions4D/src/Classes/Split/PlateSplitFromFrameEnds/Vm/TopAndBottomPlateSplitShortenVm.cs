/*
 * Shows one connection's plate split and shorten settings as four child view models, one each for
 * top plate, bottom plate, top cover and bottom pad. The constructor only stores the connection,
 * the default frame info and the event aggregator. CreateSplitParameters then builds the four
 * children from the connection's PlatesSplitInfo parts and the matching default settings, has each
 * build its rows, subscribes to the four block-changed events and returns a rule parameter that
 * carries this object. When a block's items are added or removed, the matching handler brings the
 * stored split data in line with the block and refreshes only that child's rows.
 */
using System.Windows;

using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates;
using GongSolutions.Wpf.DragDrop;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds.Vm
{
    /// <summary>
    /// Split and shorten settings for one connection, covering top plate, bottom plate, top cover
    /// and bottom pad. These properties write straight into the connection's PlatesSplitInfo.
    /// </summary>
    public class TopAndBottomPlateSplitShortenVm : BindableBase
    {
        /// <summary>
        /// Read only in CreateSplitParameters, where it supplies the default settings paired with
        /// each plate kind.
        /// </summary>
        private readonly DefaultFrameInfo _defaultFrameInfo;
        private readonly RotatableConnectionBase _connectionConfig;
        /// <summary>
        /// Used only to subscribe the four block-changed handlers.
        /// </summary>
        private readonly Prism.Events.IEventAggregator _eventAggregator;

        /// <summary>
        /// These are null after construction and are set by CreateSplitParameters; each call
        /// replaces them with new instances.
        /// </summary>
        public PlateBlockSplitShortenVm TopPlate { get; set; }
        public PlateBlockSplitShortenVm BottomPlate { get; set; }
        public PlateBlockSplitShortenVm TopCover { get; set; }
        public PlateBlockSplitShortenVm BottomPad { get; set; }

        /// <summary>
        /// Saved by CreateSplitParameters so that the event handlers refresh rows with the same
        /// T-join flag used to build them; it is false until that call.
        /// </summary>
        private bool _isTJoin;

        public bool IsExpanded
        {
            // There is no backing field, so the value is read from and written to the connection,
            // and any other view model over the same connection sees it.
            get => _connectionConfig.PlatesSplitInfo.IsExpanded;
            set
            {
                _connectionConfig.PlatesSplitInfo.IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool CutEndByConnectionAngle
        {
            get => _connectionConfig.PlatesSplitInfo.CutEndByConnectionAngle;
            set
            {
                _connectionConfig.PlatesSplitInfo.CutEndByConnectionAngle = value;
                OnPropertyChanged(nameof(CutEndByConnectionAngle));
            }
        }

        public TopAndBottomPlateSplitShortenVm(RotatableConnectionBase connectionConfig, DefaultFrameInfo defaultFrameInfo, Prism.Events.IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _connectionConfig = connectionConfig;
            _defaultFrameInfo = defaultFrameInfo;
        }        

        /// <summary>
        /// This must run before any block change event fires, because the handlers use the child
        /// view models created here. The subscriptions are added on every call and are never
        /// removed.
        /// </summary>
        public RuleParameterExtended CreateSplitParameters(bool isVJoin, bool isTJoin, CustomConnectionBaseUiData uiData, WallJoinType connectionType)
        {
            _isTJoin = isTJoin;
            // Each child pairs the connection's stored data for one plate kind with the frame's
            // default settings for that kind and a localized caption.
            TopPlate = new PlateBlockSplitShortenVm(_connectionConfig.PlatesSplitInfo.TopPlate, _defaultFrameInfo.TopPlateSettings, FramingLocalizationUtils.GetString("globalCaptionTopPlate", ""));
            BottomPlate = new PlateBlockSplitShortenVm(_connectionConfig.PlatesSplitInfo.BottomPlate, _defaultFrameInfo.BottomPlateSettings, FramingLocalizationUtils.GetString("globalCaptionBottomPlate", ""));
            TopCover = new PlateBlockSplitShortenVm(_connectionConfig.PlatesSplitInfo.TopCover, _defaultFrameInfo.TopCoverSettings, FramingLocalizationUtils.GetString("globalCaptionTopCover", ""));
            BottomPad = new PlateBlockSplitShortenVm(_connectionConfig.PlatesSplitInfo.BottomPad, _defaultFrameInfo.BottomPadSettings, FramingLocalizationUtils.GetString("globalCaptionBottomPad", ""));
            // Covers and pads do not offer the split/lengthen column, and this is set before
            // CreateSplitParameters builds their rows.
            TopCover.SplitLengthenColumnIsEnabled = BottomPad.SplitLengthenColumnIsEnabled = false;
            // All four children get the same join flags, UI data and connection type.
            TopPlate.CreateSplitParameters(isVJoin, isTJoin, uiData, connectionType);
            BottomPlate.CreateSplitParameters(isVJoin, isTJoin, uiData, connectionType);
            TopCover.CreateSplitParameters(isVJoin, isTJoin, uiData, connectionType);
            BottomPad.CreateSplitParameters(isVJoin, isTJoin, uiData, connectionType);
            _eventAggregator.GetEvent<TopPlateBlockItemsAddedOrRemovedEvent>().Subscribe(TopPlateBlockChanged);
            _eventAggregator.GetEvent<BottomPlateBlockItemsAddedOrRemovedEvent>().Subscribe(BottomPlateBlockChanged);
            _eventAggregator.GetEvent<TopCoverBlockItemsAddedOrRemovedEvent>().Subscribe(TopCoverBlockChanged);
            _eventAggregator.GetEvent<BottomPadBlockItemsAddedOrRemovedEvent>().Subscribe(BottomPadBlockChanged);
            // ValueObject is this view model itself, not the settings data.
            return new RuleParameterExtended { Name = nameof(PlateSplitShortenSettings), ValueObject = this };
        }

        /// <summary>
        /// The stored settings are synched to the edited block first, so the rows are rebuilt from
        /// the updated data.
        /// </summary>
        public void TopPlateBlockChanged(CustomConnectionBase plateBlock)
        {
            _connectionConfig.PlatesSplitInfo.TopPlate.Synch(plateBlock);
            TopPlate.RefreshItems(_isTJoin);
        }

        /// <summary>
        /// Each handler touches only its own plate kind, so editing one block leaves the other
        /// three children's rows as they were.
        /// </summary>
        public void BottomPlateBlockChanged(CustomConnectionBase plateBlock)
        {
            _connectionConfig.PlatesSplitInfo.BottomPlate.Synch(plateBlock);
            BottomPlate.RefreshItems(_isTJoin);
        }

        public void TopCoverBlockChanged(CustomConnectionBase plateBlock)
        {
            _connectionConfig.PlatesSplitInfo.TopCover.Synch(plateBlock);
            TopCover.RefreshItems(_isTJoin);
        }

        public void BottomPadBlockChanged(CustomConnectionBase plateBlock)
        {
            _connectionConfig.PlatesSplitInfo.BottomPad.Synch(plateBlock);
            BottomPad.RefreshItems(_isTJoin);
        }
    }
}
