/*
 * Holds one row of CNC nailing settings: an offset type, three per-layer values, three per-layer
 * line layouts and three per-layer nailer filter rule sets. StorageType records how the row's
 * values are meant to be read. The numeric constructor defaults it to Double, the filter
 * constructor forces Filter, and the device-index factory uses Integer. The lookup methods map
 * sheathing layer 1, 2 or 3 onto the matching property and return a neutral value for any other
 * number.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Forms.Converters;
using System;
using System.Xml.Serialization;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing
{
    public class CncNailingConfigItem
    {
        #region Properties

        public StorageEnum StorageType
        {
            get { return _storageType; }
            set { _storageType = value; }
        }
        /// <summary>
        /// Defaults to Double, so an item made with the parameterless constructor reads as numeric.
        /// </summary>
        public StorageEnum _storageType = StorageEnum.Double;

        /// <summary>
        /// Layouts start as None and no constructor sets them, so they change only through their
        /// setters.
        /// </summary>
        public NailingLinePosition FirstLayerLayout { get; set; } = NailingLinePosition.None;
        public FilteringRules FirstLayerNailersFilterRules { get; set; } = new FilteringRules();

        public NailingLinePosition SecondLayerLayout { get; set; } = NailingLinePosition.None;
        public FilteringRules SecondLayerNailersFilterRules { get; set; } = new FilteringRules();

        public NailingLinePosition ThirdLayerLayout { get; set; } = NailingLinePosition.None;
        public FilteringRules ThirdLayerNailersFilterRules { get; set; } = new FilteringRules();

        #endregion Properties

        #region Construtors

        /// <summary>
        /// Sets only the three numeric layer values; layouts stay None and the filter rules stay
        /// empty.
        /// </summary>
        public CncNailingConfigItem(NailingLineOffsetType nailingOffsetType, double firstLayer, double secondLayer, double thirdLayer, StorageEnum storageType = StorageEnum.Double)
        {
            _nailingOffsetType = nailingOffsetType;
            FirstLayer = firstLayer;
            SecondLayer = secondLayer;
            ThirdLayer = thirdLayer;
            _storageType = storageType;
        }

        /// <summary>
        /// Stores the three rule sets and marks the item as Filter; FirstLayer, SecondLayer and
        /// ThirdLayer stay 0.
        /// </summary>
        public CncNailingConfigItem(NailingLineOffsetType nailingOffsetType, FilteringRules firstLayer, FilteringRules secondLayer, FilteringRules thirdLayer)
        {
            _nailingOffsetType = nailingOffsetType;
            FirstLayerNailersFilterRules = firstLayer;
            SecondLayerNailersFilterRules = secondLayer;
            ThirdLayerNailersFilterRules = thirdLayer;
            _storageType = StorageEnum.Filter;
        }

        #endregion Construtors

        #region Properties

        public NailingLineOffsetType NailingOffsetType
        {
            get { return _nailingOffsetType; }
            set { _nailingOffsetType = value; }
        }
        protected NailingLineOffsetType _nailingOffsetType;

        #endregion Properties

        #region Construtors

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild the item;
        /// NailingOffsetType then holds the enum's zero value.
        /// </summary>
        public CncNailingConfigItem()
        { }

        #endregion Construtors

        #region Properties

        public double FirstLayer { get; set; }

        public double SecondLayer { get; set; }

        public double ThirdLayer { get; set; }

        /// <summary>
        /// Computed from NailingOffsetType through GetCaption, so it has no setter and is excluded
        /// from XML serialization.
        /// </summary>
        [XmlIgnore]
        public string NailingOffsetTypeCaption
        { get { return NailingOffsetType.GetCaption(); } }

        [XmlIgnore]
        public string NailingOffsetTypePosition
        { get { return NailingOffsetType.GetPossition(); } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Layer 1, 2 or 3 returns the stored value; any other number, such as 0 or 4, returns 0
        /// instead of throwing.
        /// </summary>
        public double GetValueForLayer(int layer)
        {
            if (layer == 1)
            { return FirstLayer; }
            else if (layer == 2)
            { return SecondLayer; }
            else if (layer == 3)
            { return ThirdLayer; }
            else
                return 0;
        }

        /// <summary>
        /// A layer outside 1 to 3 gets a new empty FilteringRules that is not stored on the item,
        /// so changes made to it are lost.
        /// </summary>
        public FilteringRules GetFilteringRulesForLayer(int layer)
        {
            if (layer == 1)
            { return FirstLayerNailersFilterRules; }
            else if (layer == 2)
            { return SecondLayerNailersFilterRules; }
            else if (layer == 3)
            { return ThirdLayerNailersFilterRules; }
            else
                return new FilteringRules();
        }


        /// <summary>
        /// Builds the device index row with the value 20 on every layer and Integer storage, unlike
        /// the Double rows built elsewhere.
        /// </summary>
        public static CncNailingConfigItem CreateDefaultNailingDeviceConfigItem()
        {
            return new CncNailingConfigItem(NailingLineOffsetType.NailingDeviceIndex, 20, 20, 20, StorageEnum.Integer
                );
        }
        #endregion Methods

    }
}
