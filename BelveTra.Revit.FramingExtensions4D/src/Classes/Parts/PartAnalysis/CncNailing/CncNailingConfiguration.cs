/*
 * Holds the list of CNC nailing rows and answers per-layer lookups by offset type. InitNew seeds a
 * default list. GetOffset and GetNailingLinePosition search ConfigItems for the first row whose
 * NailingOffsetType matches, then pick the value for sheathing layer 1, 2 or 3. A missing row, a
 * layer outside 1 to 3 or any exception yields 0 or NailingLinePosition.None.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.Converters;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing
{
    public class CncNailingConfiguration : UiGroupCaption
    {
        public static CncNailingConfiguration InitNew()
        {
            // The literals equal the millimetre amounts in the names divided by 304.8, which gives
            // feet, Revit's internal length unit; for example 10 / 304.8 ≈ 0.0328084, and
            // offset_specingProposal is 100 / 304.8.
            var offset_10mm = 0.032808399;
            var offset_14mm = 0.0459317585;
            var offset_15mm = 0.0492125984;
            var offset_16mm = 0.0524934383;
            var offset_18mm = 0.0590551181;
            var offset_20mm = 0.0656167979;
            var offset_22mm = 0.0721784777;
            var offset_26mm = 0.0853018373;
            var offset_specingProposal = 0.32808399;

            // Seeds eight rows. Offset types with no row here, such as FromSideEdge_Nr1_Vertical,
            // read as 0 from GetOffset until a row is added.
            var nailResult = new CncNailingConfiguration();
            nailResult.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.FromSideEdge_Nr1, offset_18mm, offset_22mm, offset_26mm));
            nailResult.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.FromParallelSplitEdge_Nr2, offset_10mm, offset_10mm, offset_10mm));
            nailResult.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.FromSelf_Nr3, 0, 0, 0));
            nailResult.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.FromSelfEnd_Nr4, offset_20mm, offset_20mm, offset_20mm));
            nailResult.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.FromSplitingEdge_Nr5, offset_15mm, offset_15mm, offset_15mm));

            nailResult.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.MinimalFromSideEdge_Nr6, offset_10mm, offset_14mm, offset_16mm));
            nailResult.ConfigItems.Add(new CncNailingConfigItem(NailingLineOffsetType.NailingSpacing, offset_specingProposal, offset_specingProposal, offset_specingProposal));

            // The device index row keeps the raw value 20 on each layer and is not converted to
            // feet like the rows above.
            nailResult.ConfigItems.Add(CncNailingConfigItem.CreateDefaultNailingDeviceConfigItem());
            return nailResult;
        }

        #region Properties

        public List<CncNailingConfigItem> ConfigItems
        {
            get { return _configItems; }
            set { _configItems = value; }
        }
        /// <summary>
        /// Starts empty, so a fresh configuration returns 0 and None for every lookup until rows
        /// are added or InitNew is used.
        /// </summary>
        private List<CncNailingConfigItem> _configItems = new List<CncNailingConfigItem>();

        #endregion Properties

        #region Construtors

        public CncNailingConfiguration()
        { }

        #endregion Construtors

        #region Methods

        /// <summary>
        /// Find returns only the first match, so later duplicate rows for the same offset type are
        /// ignored. For example, GetOffset(FromSideEdge_Nr1, 2) on InitNew data returns
        /// offset_22mm. If ConfigItems was set to null, the exception is swallowed and 0 is
        /// returned.
        /// </summary>
        public double GetOffset(NailingLineOffsetType offsetType, int sheathingLayerNumber)
        {
            try
            {
                var cncItem = ConfigItems.Find(x => x.NailingOffsetType == offsetType);

                if (cncItem != null)
                {
                    if (sheathingLayerNumber == 1)
                    { return cncItem.FirstLayer; }
                    else if (sheathingLayerNumber == 2)
                    { return cncItem.SecondLayer; }
                    else if (sheathingLayerNumber == 3)
                    { return cncItem.ThirdLayer; }
                }
            }
            catch
            { }

            return 0;
        }

        /// <summary>
        /// Uses the same first-match search as GetOffset. Rows built by the numeric constructor,
        /// which includes every InitNew row, report None on every layer.
        /// </summary>
        public NailingLinePosition GetNailingLinePosition(NailingLineOffsetType offsetType, int sheathingLayerNumber)
        {
            try
            {
                var cncItem = ConfigItems.Find(x => x.NailingOffsetType == offsetType);

                if (cncItem != null)
                {
                    if (sheathingLayerNumber == 1)
                    { return cncItem.FirstLayerLayout; }
                    else if (sheathingLayerNumber == 2)
                    { return cncItem.SecondLayerLayout; }
                    else if (sheathingLayerNumber == 3)
                    { return cncItem.ThirdLayerLayout; }
                }
            }
            catch
            { }

            return NailingLinePosition.None;
        }

        #endregion Methods
    }
}
