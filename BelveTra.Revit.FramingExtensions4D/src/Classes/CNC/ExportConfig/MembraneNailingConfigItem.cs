/*
 * Describes one membrane nailing row: which edge it applies to, whether it runs, and its edge
 * offset, spacing and nailing device index. MembraneNailingOffsetTypeUtils turns the edge type
 * into the position label shown for the row. That label is computed on read and left out of XML
 * serialization.
 */
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class MembraneNailingConfigItem
    {
        private MembraneNailingOffsetType _nailingOffsetType;
        public MembraneNailingConfigItem()
        {
        }

        /// <summary>
        /// The nailingTypeDevice argument is stored in NailingDeviceIndex.
        /// </summary>
        public MembraneNailingConfigItem(MembraneNailingOffsetType nailingOffsetType, bool perform, double offsetFromEdge, double nailingSpacing,  int nailingTypeDevice)
        {
            _nailingOffsetType = nailingOffsetType;
            Perform = perform;
            OffsetFromEdge = offsetFromEdge;
            NailingSpacing = nailingSpacing;
            NailingDeviceIndex = nailingTypeDevice;
        }

         public MembraneNailingOffsetType NailingOffsetType
        {
            get => _nailingOffsetType;
            set => _nailingOffsetType = value;
        }

        public bool Perform { get; set; }


        public double OffsetFromEdge { get; set; }

        public double NailingSpacing { get; set; }

        public int NailingDeviceIndex { get; set; }

        [XmlIgnore]
        public string MembraneNailingOffsetTypeCaption=>"";

        /// <summary>
        /// Derived from NailingOffsetType on each read, so it is not written to XML.
        /// </summary>
        [XmlIgnore]
        public string MembraneNailingOffsetTypePosition => MembraneNailingOffsetTypeUtils.GetPossition(NailingOffsetType);
    }
    public static class MembraneNailingOffsetTypeUtils
    {
        /// <summary>
        /// Returns "1" for the top edge, "2" for the vertical edge and "-" for any other value.
        /// </summary>
        public static string GetPossition(this MembraneNailingOffsetType offsetType)
        {
            switch (offsetType)
            {
                case MembraneNailingOffsetType.FromTopEdge_Nr1:
                    return "1";

                case MembraneNailingOffsetType.VerticalEdge_Nr2:
                    return "2";
            }

            return "-";
        }
    }
}
