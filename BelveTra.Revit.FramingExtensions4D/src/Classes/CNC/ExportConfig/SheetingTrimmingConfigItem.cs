/*
 * Describes one sheathing trimming row: the edge type it governs, whether it runs, its control and
 * command codes, its tilt, whether trimming is combined across layers, and up to three per-layer
 * blocked-area offsets. GetBlockedAreaOffset picks the offset for a 1-based layer number, and
 * AreConfigItemEqual compares every stored setting of two rows. SheetingTrimmingTypeUtils gives
 * each trimming type a localized caption and a position label; both are derived on read and
 * excluded from XML.
 */
using System.Text;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class SheetingTrimmingConfigItem
    {
        private SheetingTrimmingType _trimmingType;
        public SheetingTrimmingConfigItem()
        {
        }

        /// <summary>
        /// The first argument, although named nailingOffsetType, is the trimming type. After this
        /// constructor CombineTrimmingBetweenLayers stays false and the three blocked-area offsets
        /// stay 0.
        /// </summary>
        public SheetingTrimmingConfigItem(SheetingTrimmingType nailingOffsetType, bool perform, int controlCode, TrimmingOperationType commandCode, double tiltAngle)
        {
            _trimmingType = nailingOffsetType;
            Perform = perform;
            ControlCode = controlCode;
            CommandCode = commandCode;
            TiltAngle = tiltAngle;
        }

        public SheetingTrimmingType TrimmingType
        {
            get => _trimmingType;
            set => _trimmingType = value;
        }

        public bool Perform { get; set; }
        public bool CombineTrimmingBetweenLayers { get; set; }
        public int ControlCode { get; set; }

        public double TiltAngle { get; set; }

        /// <summary>
        /// The initializer gives PSG to rows built by the parameterless constructor, such as
        /// deserialized rows whose XML has no CommandCode element.
        /// </summary>
        public TrimmingOperationType CommandCode { get; set; } = TrimmingOperationType.PSG;

        /// <summary>
        /// Offsets for layers 1, 2 and 3, read through GetBlockedAreaOffset.
        /// </summary>
        public double BlockedAreaOffset { get; set; }
        public double BlockedAreaOffset2 { get; set; }
        public double BlockedAreaOffset3 { get; set; }

        [XmlIgnore]
        public string SheetingTrimmingTypeCaption => SheetingTrimmingTypeUtils.GetCaption(TrimmingType);

        [XmlIgnore]
        public string SheetingTrimmingTypePosition => SheetingTrimmingTypeUtils.GetPossition(TrimmingType);

        /// <summary>
        /// Layer numbers start at 1. 1 returns BlockedAreaOffset, 2 returns BlockedAreaOffset2 and
        /// 3 returns BlockedAreaOffset3. Any other value, including 0 and 4, returns 0.0.
        /// </summary>
        public double GetBlockedAreaOffset(int layerNumber)
        {
            if (layerNumber == 1)
            {
                return BlockedAreaOffset;
            }
            if (layerNumber == 2)
            {
                return BlockedAreaOffset2;
            }

            if (layerNumber == 3)
            {
                return BlockedAreaOffset3;
            }

            return 0.0;
        }


        /// <summary>
        /// The enum, bool and int fields are compared with ==; the four doubles go through
        /// DoubleUtilities.IsDoublesEqual. A null other throws inside the try, and the catch turns
        /// that into false, as it does for any mismatch.
        /// </summary>
        public bool AreConfigItemEqual(SheetingTrimmingConfigItem other)
        {

            try
            {
                if (this._trimmingType == other.TrimmingType &&
                    this.Perform == other.Perform &&
                    this.CombineTrimmingBetweenLayers == other.CombineTrimmingBetweenLayers &&
                    this.ControlCode == other.ControlCode &&
                    this.CommandCode == other.CommandCode &&
                    BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(this.TiltAngle, other.TiltAngle) &&
                    BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(this.BlockedAreaOffset, other.BlockedAreaOffset) &&
                    BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(this.BlockedAreaOffset2, other.BlockedAreaOffset2) &&
                    BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(this.BlockedAreaOffset3, other.BlockedAreaOffset3))
                    return true;
            }
            catch
            {

            }

            return false;
        }
    }

    public static class SheetingTrimmingTypeUtils
    {
        /// <summary>
        /// Returns a localized caption for each of the six trimming types. SheetingHoles_Nr5 is
        /// shown as "Sheathing Side Opening Edges". Other values return "--No Translation--".
        /// </summary>
        public static string GetCaption(this SheetingTrimmingType offsetType)
        {

            switch (offsetType)
            {
                case SheetingTrimmingType.OpeningEdges_Nr1:

                    return FramingLocalizationUtils.GetString("globalCaptionCncOpeningEdges_Nr1",
                        "Sheathing Interior Opening Edges");
                   

                case SheetingTrimmingType.SheetingEnds_Nr2:

                    return FramingLocalizationUtils.GetString("globalCaptionCncSheetingEnds_Nr2",
                        "Sheathing End Edges");
                        

                case SheetingTrimmingType.SheetingSides_Nr3:

                    return FramingLocalizationUtils.GetString("globalCaptionCncSheetingSides_Nr3",
                        "Sheathing Side Edges");
                        
                case SheetingTrimmingType.SheetingHoles_Nr4:

                    return FramingLocalizationUtils.GetString("globalCaptionCncSheetingHoles_Nr4",
                        "Holes");
                        

                case SheetingTrimmingType.SheetingHoles_Nr5:

                    return FramingLocalizationUtils.GetString("globalCaptionCncSheetingHoles_Nr5",
                        "Sheathing Side Opening Edges");

                case SheetingTrimmingType.InternalSheatingEdges_Nr6:

                    return FramingLocalizationUtils.GetString("globalCaptionCncInternalSheatingEdges_Nr6",
                        "Internal Sheathing Edges");


            }
            return "--No Translation--";
        }

        /// <summary>
        /// The position labels "1" to "6" follow the _Nr suffix of each type; any other value gives
        /// "-".
        /// </summary>
        public static string GetPossition(this SheetingTrimmingType offsetType)
        {
            switch (offsetType)
            {
                case SheetingTrimmingType.OpeningEdges_Nr1:
                    return "1";

                case SheetingTrimmingType.SheetingEnds_Nr2:

                    return "2";
                   

                case SheetingTrimmingType.SheetingSides_Nr3:

                    return "3";
                case SheetingTrimmingType.SheetingHoles_Nr4:

                    return "4";
                    

                case SheetingTrimmingType.SheetingHoles_Nr5:

                    return "5";

                case SheetingTrimmingType.InternalSheatingEdges_Nr6:

                    return "6";
                    

            }
            return "-";
        }
    }
}
