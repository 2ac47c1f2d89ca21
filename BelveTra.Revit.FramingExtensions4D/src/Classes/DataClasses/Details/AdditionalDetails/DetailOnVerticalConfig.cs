/*
 * Holds the settings for placing details on vertical faces, and saves them in an XML file under
 * application data. Load reads that file, or builds defaults if reading fails or gives null.
 * Either way it runs DetailOnVerticalConfigVm.Init, which sets up the rule parameters, since those
 * are excluded from XML. Persist first copies the chosen type from RP into DefaultType and
 * refreshes the stud sides. Only then does it write the file, so the chosen type survives as a
 * string.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    using System.Xml.Serialization;
    using BelveTra.CommonControls.Filtering.Implementations.Persistance;
    using BelveTra.ElementUtils.SelectionFilter;
    using BelveTra.Repository;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
    using BelveTra.Revit.FramingExtensions4D.Classes.Library;
    using BelveTra.Revit.FramingExtensions4D.Forms.RP;
    using BelveTra.Revit.FramingExtensions4D.Properties;
    using BelveTra.Utilities.AppDomainUtils;
    using Ac.Mui;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;

    public class DetailOnVerticalConfig
    {
        private UIDocument uiDoc;
        private bool _calculateOffsetFromAnotherPickedElement;
        /// <summary>
        /// Stores the selected type as text from RP.ValueString during Persist. The RP object
        /// itself is not serialized.
        /// </summary>
        public string DefaultType = "";

        /// <summary>
        /// The initializers supply the defaults used when no saved file is found. XML loading
        /// overwrites them with the saved values.
        /// </summary>
        public StudTypesSelectItemModel StudTypes { get; set; } = StudTypesSelectItemModel.GetStudTypes();
        public StudTypesSelectItemModel PlateTypes { get; set; } = StudTypesSelectItemModel.GetPlateTypes();
        public InsertLocation DefaultPlateSide = InsertLocation.Top;
        public double BottomStartOffset { get; set; } = 0.656167979;
        public int TotalAmount { get; set; } = 5;
        public OriginPointType DefaultOriginPointType = OriginPointType.StartPoint;
        public double DistanceSpacing { get; set; } = 1.31233596;
        private OffsetFromType _defaultStudSide = OffsetFromType.FromRight;

        public CommonTypeInfoBase TypeInfo { get; set; }
        public bool AddDetailsIfStudsAreNested { get; set; }
        public bool AddDetailsIfPlatesAreNested { get; set; }

        /// <summary>
        /// In the wood tool, the getter turns the plain left and right sides into their frame
        /// variants and writes the result back to the field. Example: the default FromRight is read
        /// as FromFrameRight, and it stays FromFrameRight from then on. Other values are returned
        /// unchanged.
        /// </summary>
        public OffsetFromType DefaultStudSide
        {
            get
            {
                if (GLOBAL_STATE.IsWoodTool())
                {
                    if (_defaultStudSide == OffsetFromType.FromLeft)
                    {
                        _defaultStudSide = OffsetFromType.FromFrameLeft;
                    }
                    if (_defaultStudSide == OffsetFromType.FromRight)
                    {
                        _defaultStudSide = OffsetFromType.FromFrameRight;
                    }
                }
                return _defaultStudSide;
            }
            set { _defaultStudSide = value; }
        }

        public double RotateAngle { get; set; }
        public bool FlipWorkPlane { get; set; }

        public bool CalculateOffsetFromAnotherPickedElement
        {
            get { return _calculateOffsetFromAnotherPickedElement; }
            // Clearing this flag also clears AddMultiple. Setting it true leaves AddMultiple as it
            // is.
            set
            {
                if (!value && AddMultiple) AddMultiple = false;
                _calculateOffsetFromAnotherPickedElement = value;
            }
        }

        public bool AddMultiple { get; set; }

        /// <summary>
        /// The rule parameters are not written to XML. Init rebuilds them after every load.
        /// </summary>
        [XmlIgnore]
        public RuleParameterExtended RP { get; set; }

        [XmlIgnore]
        public RuleParameterExtended RpStudSide { get; set; }

        [XmlIgnore]
        public RuleParameterExtended RpPlateSide { get; set; }

        [XmlIgnore]
        public RuleParameterExtended RpOriginPoint { get; set; }
            
        public DetailOnVerticalConfig()
        {

        }

        /// <summary>
        /// Both Load paths call this constructor or Init with a null types filter.
        /// </summary>
        public DetailOnVerticalConfig(UIDocument doc, TypesFilter typesFilter)
        {
            new DetailOnVerticalConfigVm(this).Init(doc, typesFilter);
        }

        /// <summary>
        /// Any error while saving is swallowed, so closing the form never fails here.
        /// </summary>
        public void Persist()
        {
            try
            {
                DefaultType = RP.ValueString;
                new DetailOnVerticalConfigVm(this).UpdateDefaultStudsSides();
                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(this, "AddDetailsOnVerticalConfig.xml");
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Always returns an initialized config and never returns null.
        /// </summary>
        public static DetailOnVerticalConfig Load(UIDocument uiDoc)
        {
            DetailOnVerticalConfig config = null;
            try
            {
                config = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(DetailOnVerticalConfig), "AddDetailsOnVerticalConfig.xml") as DetailOnVerticalConfig;
            }
            catch { }

            if (config == null)
            {
                config = new DetailOnVerticalConfig(uiDoc, null);
            }
            else
            {
                new DetailOnVerticalConfigVm(config).Init(uiDoc, null);
            }

            return config;
        }

        /// <summary>
        /// Returns null when no type information is set. Otherwise the symbol is chosen for the
        /// given layer width.
        /// </summary>
        public FamilySymbol GetSymbol(Document doc, double currentLayerWidth)
        {
            return TypeInfo?.GetFramingSymbol(doc, currentLayerWidth);
        }

        /// <summary>
        /// Replaces an old single WallEndStud entry with WallEndSegmentStud and
        /// WallStartSegmentStud, and both keep its IsSelected state. Because each is inserted at
        /// index 0, WallEndSegmentStud ends up first and WallStartSegmentStud second. A list
        /// without WallEndStud is left alone. Errors are swallowed and the same instance is
        /// returned.
        /// </summary>
        public static DetailOnVerticalConfig OnDeserializedMigrateSettings(DetailOnVerticalConfig config)
        {
            SelectItemModel<Mark.StudType> mark;
            try
            {
                mark = config.StudTypes.SelectedStudTypes.Find(x => x.Item == Mark.StudType.WallEndStud);
                if (mark != null)
                {
                    config.StudTypes.SelectedStudTypes.RemoveAll(x => x.Item == Mark.StudType.WallEndStud);
                    config.StudTypes.SelectedStudTypes.Insert(0, new SelectItemModel<Mark.StudType>(Mark.StudType.WallStartSegmentStud, mark.IsSelected));
                    config.StudTypes.SelectedStudTypes.Insert(0, new SelectItemModel<Mark.StudType>(Mark.StudType.WallEndSegmentStud, mark.IsSelected));
                }
            }
            catch { }


            return config;
        }
    }
}
