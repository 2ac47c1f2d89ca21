/*
 * Describes one siding trimming row: the edge or panel end it governs, whether it runs, its
 * control code, command code, tilt and a single blocked-area offset. SidingTrimmingTypeUtils turns
 * the trimming type into a localized caption and a position label. Both are derived on read and
 * kept out of XML serialization.
 */
using System.Text;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class SidingTrimmingConfigItem
    {
        private SidingTrimmingType _trimmingType;
        public SidingTrimmingConfigItem()
        {
        }

        /// <summary>
        /// The first parameter is the trimming type despite its name. BlockedAreaOffset stays 0
        /// after this constructor.
        /// </summary>
        public SidingTrimmingConfigItem(SidingTrimmingType nailingOffsetType, bool perform, int controlCode,TrimmingOperationType commandCode, double tiltAngle)
        {
            _trimmingType = nailingOffsetType;
            Perform = perform;
            ControlCode = controlCode;
            CommandCode = commandCode;
            TiltAngle = tiltAngle;
        }

        public SidingTrimmingType TrimmingType
        {
            get => _trimmingType;
            set => _trimmingType = value;
        }

        public bool Perform { get; set; }

        public int ControlCode { get; set; }

        public double TiltAngle { get; set; }

        /// <summary>
        /// Rows made by the parameterless constructor, including deserialized rows that lack this
        /// element, start with PSG.
        /// </summary>
        public TrimmingOperationType CommandCode { get; set; } = TrimmingOperationType.PSG;

        public double BlockedAreaOffset { get; set; }

        [XmlIgnore]
        public string SidingTrimmingTypeCaption => SidingTrimmingTypeUtils.GetCaption(TrimmingType);

        [XmlIgnore]
        public string SidingTrimmingTypePosition => SidingTrimmingTypeUtils.GetPossition(TrimmingType);


    }



    public static class SidingTrimmingTypeUtils
    {
        /// <summary>
        /// Each of the six types that InitNew uses gets a key and an English caption for
        /// FramingLocalizationUtils.GetString. Any other value returns "--No Translation--".
        /// </summary>
        public static string GetCaption(this SidingTrimmingType offsetType)
        {
            switch (offsetType)
            {
                case SidingTrimmingType.OpeningTopEdge_Nr1:

                    return FramingLocalizationUtils.GetString("globalCaptionCncOpeningTopEdge_Nr1",
                        "Opening Top Edge");

                case SidingTrimmingType.OpeningSideEdges_Nr2:
                    return FramingLocalizationUtils.GetString("globalCaptionCncOpeningSideEdges_Nr2",
                        "Opening Side Edges");
                   


                case SidingTrimmingType.OpeningBottomEdge_Nr3:
                    return FramingLocalizationUtils.GetString("globalCaptionCncOpeningBottomEdge_Nr3",
                        "Opening Bottom Edge");
                    

                case SidingTrimmingType.VerticalPanelTopEnd_Nr4:
                    return FramingLocalizationUtils.GetString("globalCaptionCncVerticalPanelTopEnd_Nr4",
                        "Vertical Panel Top End");
                    

                case SidingTrimmingType.VerticalPanelBottomEnd_Nr5:
                    return FramingLocalizationUtils.GetString("globalCaptionCncVerticalPanelBottomEnd_Nr5",
                        "Vertical Panel Bottom End");
                case SidingTrimmingType.HorizontalPanelEnds:
                    return FramingLocalizationUtils.GetString("globalCaptionCncHorizontalPanelEnds",
                        "Horizontal Panel Ends");

            }
            return "--No Translation--";
        }

        /// <summary>
        /// Gives "1" to "5" for the opening edges and the vertical panel ends, matching their _Nr
        /// suffix. Any value without a case gives "-".
        /// </summary>
        public static string GetPossition(this SidingTrimmingType offsetType)
        {
            switch (offsetType)
            {
                case SidingTrimmingType.OpeningTopEdge_Nr1:
                    return "1";

                case SidingTrimmingType.OpeningSideEdges_Nr2:

                    return "2";





                case SidingTrimmingType.OpeningBottomEdge_Nr3:

                    return "3";

                case SidingTrimmingType.VerticalPanelTopEnd_Nr4:
                    return "4";

                case SidingTrimmingType.VerticalPanelBottomEnd_Nr5:

                    return "5";
                    

            }
            return "-";
        }
    }
}
