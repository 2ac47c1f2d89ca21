/*
 * Settings for one top plate group. The constructor names the group Top Plate and tags it TopStud.
 * Other defaults are one plate, one row, no bridging cut and build-in-place row zero. Rule
 * parameters are kept in a collection that is excluded from XML.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate
{
    public class TopPlateFrameInfoSingle : StudGroupFrameInfoBase
    {
        public TopPlateFrameInfoSingle()
        {
            GroupName = "Top Plate";
            StudsType = StudType.TopStud;
        }

        /// <summary>
        /// Returns the derived TopPlateFrameInfo, so callers also get the PadInfo slot.
        /// </summary>
        public static TopPlateFrameInfo GetConfig() => new TopPlateFrameInfo();

        private Document _doc;
        public BridgingCutType CutType { get; set; } = BridgingCutType.None;
        public int Top_Plate_N { get; set; } = 1;
        public int RowCount { get; set; } = 1;
        public int BuildInPlaceRowNumber { get; set; } = 0;
        private readonly ObservableCollectionEx<RuleParameterExtended> _frameEndOffsetParameters = new ObservableCollectionEx<RuleParameterExtended>();
        public bool DoNotRotateBySlope { get; set; }
        /// <summary>
        /// Starts as a new SideOffsetBase, so it is not null unless a caller sets it so.
        /// </summary>
        private SideOffsetBase _additionalOffset = new SideOffsetBase();

        public SideOffsetBase AdditionalOffset
        {
            get => _additionalOffset;
            set => _additionalOffset = value;
        }

        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get => _ruleParameters;
            set => _ruleParameters = value;
        }

        /// <summary>
        /// Starts null until a caller assigns a collection.
        /// </summary>
        private ObservableCollectionEx<RuleParameterExtended> _ruleParameters;

        public override void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            // Only changes raised by a RuleParameterExtended are passed on to the base handler,
            // together with the document and the rule collection; other senders are ignored.
            if (sender is RuleParameterExtended p) PropertyChangedMy(p, _doc, _ruleParameters);
        }
    }
}
