using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Calculate.Heating
{
    /// <summary>
    /// Sizes radiators for the windows they are placed under: the room's design heating load is
    /// shared out by window width, and the radiator family's type that gives at least that power
    /// (and is wide enough for its window) is chosen. A placed radiator gives its flow and the
    /// pressure drops of the radiator and of its valve from its type's power and Kv values.
    /// </summary>
    public class RadiatorParameters
    {
        public const string InsertedRadiatorData1_SchemaName = "InsertedRadiatorData1";
        public const string InsertedRadiatorData1_GUID = "0f6b6c1e-2b7d-4c41-9d0a-4e8f3a1c5b71";
        public const string InsertedRadiatorData1_FieldName = "InsertedRadiatorData";
        public const string InsertedRadiatorData1_Documentation = "Radiators inserted under windows.";
        public const string InsertedRadiatorData2_SchemaName = "InsertedRadiatorData2";
        public const string InsertedRadiatorData2_GUID = "9a3e5d27-6c48-4f1b-b2e9-7d1c0a6f4e38";
        public const string InsertedRadiatorData2_FieldName = "InsertedRadiatorData";
        public const string InsertedRadiatorData2_Documentation = "Radiators inserted along walls.";

        public const string RoomPower_ParameterName = "Design Heating Load";
        public const string Power_ParameterName = "Power";
        public const string KvR_ParameterName = "Kv R";
        public const string KvV_ParameterName = "Kv V";
        public const string SizeLock_ParameterName = "Size Lock";
        public const string FactorTC_ParameterName = "Factor TC";
        public const string Flow_ParameterName = "Flow";
        public const string PressureDropR_ParameterName = "Pressure Drop R";
        public const string PressureDropV_ParameterName = "Pressure Drop V";

        /// <summary>Temperature drop of the heating water (K) and its heat capacity (J/(kg K)).</summary>
        private const double TemperatureDrop = 20.0;
        private const double WaterHeatCapacity = 4186.0;

        private readonly Document _document;
        private readonly FamilyInstance _radiator;

        public List<DocumentInfo> LinkedDocumentInformationData;
        public InsertedRadiatorDataPersistence InsertedRadiatorDataPersistenceData;
        /// <summary>A radiator is at least this part of its window's width wide.</summary>
        public double MinimalRadiatorWidthPercent = 0.5;

        public RadiatorParameters(Document document)
        {
            _document = document;
        }

        public RadiatorParameters(FamilyInstance radiator, bool readTypeParameters)
        {
            _radiator = radiator;
            _document = radiator?.Document;
        }

        /// <summary>What GetData found for one window: the type to place and its power.</summary>
        public class InserRadiatorData
        {
            public Element RelatedElement;
            public FamilySymbol FamilySymbol;
            /// <summary>The radiator already placed for this window, when there is one.</summary>
            public string FoundRadiatorUid;
            /// <summary>The power the window's radiator must give (W).</summary>
            public double RecalculatedPower;
            /// <summary>The chosen type's power over the power needed.</summary>
            public double FactorTC = 1;
        }

        public static void AddWindow(ref List<Element> hosts, Element window)
        {
            if (hosts == null)
                hosts = new List<Element>();
            if (window != null && hosts.All(h => h.Id != window.Id))
                hosts.Add(window);
        }

        /// <summary>
        /// One item a window. With sizeByPower the room's heating load is shared by the widths of
        /// its windows and the type of the family with the least power that still covers the share
        /// is chosen (the most powerful when none does) among the types at least
        /// MinimalRadiatorWidthPercent of the window wide (and, with limitToWindowWidth, no wider
        /// than it); else every window gets the given type.
        /// </summary>
        public List<InserRadiatorData> GetData(FamilySymbol familySymbol, List<Element> hosts, bool sizeByPower, bool limitToWindowWidth)
        {
            var result = new List<InserRadiatorData>();
            var windowRooms = hosts.ToDictionary(h => h, h => ElementInfoCS.GetSpatialElement(h, true));
            var types = familySymbol.Family.GetFamilySymbolIds().Select(id => _document.GetElement(id)).OfType<FamilySymbol>().ToList();
            foreach (var window in hosts)
            {
                var item = new InserRadiatorData { RelatedElement = window, FamilySymbol = familySymbol };
                item.FoundRadiatorUid = FindInsertedRadiator(window);
                double width = GetWidth(window);
                item.RecalculatedPower = GetPower(familySymbol);
                var room = windowRooms[window];
                if (sizeByPower && room != null)
                {
                    double roomWidth = windowRooms.Where(x => x.Value != null && x.Value.Id == room.Id).Sum(x => GetWidth(x.Key));
                    double roomPower = ParameterUtilsAc.GetParameterValueAsDouble(room, RoomPower_ParameterName, 0);
                    item.RecalculatedPower = roomWidth > 0 ? roomPower * width / roomWidth : roomPower;
                    var fitting = types.Where(t => GetWidth(t) >= width * MinimalRadiatorWidthPercent && (!limitToWindowWidth || GetWidth(t) <= width)).ToList();
                    var chosen = fitting.Where(t => GetPower(t) >= item.RecalculatedPower).OrderBy(GetPower).FirstOrDefault()
                        ?? fitting.OrderByDescending(GetPower).FirstOrDefault();
                    if (chosen != null)
                        item.FamilySymbol = chosen;
                    if (item.RecalculatedPower > 0)
                        item.FactorTC = GetPower(item.FamilySymbol) / item.RecalculatedPower;
                }
                result.Add(item);
            }
            return result;
        }

        public void AddInsertedRadiatorData(Element radiator, Element window, string ruleParametersSet_Serialized)
        {
            InsertedRadiatorDataPersistenceData?.AddInsertedRadiatorData(radiator, window, false, ruleParametersSet_Serialized);
        }

        /// <summary>Water flow (l/s) that gives the power (W) at the design temperature drop.</summary>
        public double GetFlow(double power)
        {
            return power / (WaterHeatCapacity * TemperatureDrop);
        }

        /// <summary>Pressure drop (kPa) of the radiator at the flow (l/s), from its Kv (m³/h at 1 bar).</summary>
        public double GetPressureDropR(double flow) => GetPressureDrop(flow, KvR_ParameterName);

        /// <summary>Pressure drop (kPa) of the radiator valve at the flow (l/s).</summary>
        public double GetPressureDropV(double flow) => GetPressureDrop(flow, KvV_ParameterName);

        private double GetPressureDrop(double flow, string kvParameterName)
        {
            double kv = ParameterUtilsAc.GetParameterValueAsDouble(_radiator.Symbol, kvParameterName, 0);
            if (kv <= 0)
                return 0;
            double cubicMetresPerHour = flow * 3.6;
            return Math.Pow(cubicMetresPerHour / kv, 2) * 100.0;
        }

        private string FindInsertedRadiator(Element window)
        {
            var table = InsertedRadiatorDataPersistenceData?.GetDataTableMain();
            if (table == null || table.Columns.Count < 3)
                return null;
            foreach (DataRow row in table.Rows)
                if (row[2]?.ToString() == window.UniqueId)
                    return row[0]?.ToString();
            return null;
        }

        private static double GetPower(Element type) => ParameterUtilsAc.GetParameterValueAsDouble(type, Power_ParameterName, 0);

        private static double GetWidth(Element element)
        {
            var p = element.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM)
                ?? (element as FamilyInstance)?.Symbol?.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
            return p != null && p.StorageType == StorageType.Double ? p.AsDouble() : 0;
        }
    }
}
