/*
 * Describes one nailer marking row: the marking layer (vertical or horizontal nailers), whether it
 * runs, its control code, its tilt angle and which side to mark. The caption, the position label
 * and the list of selectable sides are all derived from LayerType on read and kept out of XML
 * serialization. MarkingLayerTypeUtils supplies the caption and the label.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class NailersMarkingConfigItem
    {
        private MarkingLayerType _layerTypeType;
        /// <summary>
        /// Starts at Both, the one side present in every AvailableMarkingSides list, so a new item
        /// holds a selectable value. The four-argument constructor does not change it.
        /// </summary>
        private NailerMarkingSide _markingSide = NailerMarkingSide.Both;

        public NailersMarkingConfigItem()
        {
        }

        public NailersMarkingConfigItem(MarkingLayerType nailingOffsetType, bool perform, int controlCode, double tiltAngle)
        {
            _layerTypeType = nailingOffsetType;
            Perform = perform;
            ControlCode = controlCode;
            TiltAngle = tiltAngle;
        }

        public MarkingLayerType LayerType
        {
            get => _layerTypeType;
            set => _layerTypeType = value;
        }

        public NailerMarkingSide MarkingSide
        {
            get => _markingSide;
            set => _markingSide = value;
        }

        public bool Perform { get; set; }
        public int ControlCode { get; set; }

        public double TiltAngle { get; set; }

        [XmlIgnore]
        public string MarkingLayerTypeCaption => MarkingLayerTypeUtils.GetCaption(LayerType);

        [XmlIgnore]
        public string MarkingLayerTypePosition => MarkingLayerTypeUtils.GetPossition(LayerType);

        /// <summary>
        /// A new list is built on every read, so changes made to the returned list are not kept. It
        /// always has three entries with Both first. Vertical nailers add Left and Right; every
        /// other layer type, horizontal nailers included, adds Bottom and Top. For example,
        /// HorizontalNailers_Nr2 gives Both, Bottom, Top.
        /// </summary>
        [XmlIgnore]
        public List<NailerMarkingSide> AvailableMarkingSides
        {
            get
            {

                List<NailerMarkingSide> result = new List<NailerMarkingSide>() { NailerMarkingSide.Both };
                if (this.LayerType == MarkingLayerType.VerticalNailers_Nr1)
                {
                    result.Add(NailerMarkingSide.Left);
                    result.Add(NailerMarkingSide.Right);
                }
                else
                {
                    result.Add(NailerMarkingSide.Bottom);
                    result.Add(NailerMarkingSide.Top);
                }
                return result;
            }
        }
    }

    public static class MarkingLayerTypeUtils
    {
        /// <summary>
        /// Returns the localized caption for the two marking layers, and "--No Translation--" for
        /// any other value.
        /// </summary>
        public static string GetCaption(this MarkingLayerType offsetType)
        {
            switch (offsetType)
            {
                case MarkingLayerType.VerticalNailers_Nr1:

                    return FramingLocalizationUtils.GetString("globalCaptionCncVerticalNailers_Nr1",
                        "Vertical Nailers");

                case MarkingLayerType.HorizontalNailers_Nr2:

                    return FramingLocalizationUtils.GetString("globalCaptionCncHorizontalNailers_Nr2",
                        "Horizontal Nailers");


            }

            return "--No Translation--";
        }

        /// <summary>
        /// Returns the position label "1" or "2", matching the _Nr suffix of the layer type, or "-"
        /// for any other value.
        /// </summary>
        public static string GetPossition(this MarkingLayerType offsetType)
        {
            switch (offsetType)
            {
                case MarkingLayerType.VerticalNailers_Nr1:
                    return "1";

                case MarkingLayerType.HorizontalNailers_Nr2:
                    return "2";
            }

            return "-";
        }
    }
}
