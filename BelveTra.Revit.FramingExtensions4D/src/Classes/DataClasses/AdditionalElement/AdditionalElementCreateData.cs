using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement
{
    /// <summary>
    /// Информация о каждом дополнительном элементе на рамках
    /// </summary>
    public class AdditionalElementCreateData : NoggingInfo
    {
        private NoggingSettings _noggingSettings;

        #region GroupOperationsFieldsAndProperties
        public string GroupUid { get; set; }
        public int NumberInGroup { get; set; }
        public bool DeleteGroup { get; set; }
        #endregion

        #region PropertiesWereTransferedToNoggingInfo
        /// <summary>
        /// Сегмент с одной или несколькими балками с помощью которых был создан дополнительный горизонтальный элемент.
        /// Содержит в себе конкретные элементы созданные в рамках этих настроек, которые задавал или к которым изменил параметры.
        /// Иногда может быть не создан. Для таких элементов не возможно произвести корректное удаление. 
        /// </summary>
        public FrameSegment CreatedSegment { get; set; }
        #endregion
        /// <summary>
        /// Тип дополнительного элемента.
        /// </summary>
        public AdditionalHorizontalElementType HorizontalAdditionalElementType { get; set; } = AdditionalHorizontalElementType.Standart;
        public NoggingSettings NoggingSettings
        {
            get
            {
                // Created lazily from this element itself when no settings were assigned.
                if (_noggingSettings == null)
                {
                    _noggingSettings = new NoggingSettings(this);
                }
                return _noggingSettings;
            }
            set
            {
                _noggingSettings = value;
            }
        }

        /// <summary>
        /// Присоединенные к одиночному (или к группе) элементы.
        /// </summary>
        public List<AdditionalElementCreateData> NestedElements { get; set; }
        /// <summary>
        /// The value -1 marks "not set": the first read takes the count from Array1 settings and
        /// caches it, so a later change in settings is not picked up.
        /// </summary>
        private int _number = -1;
        public int Number
        {
            get
            {
                if (_number == -1)
                {
                    _number = NoggingSettings.Settings.Array1.Number;
                }
                return _number;
            }
            set
            {
                _number = value;
            }
        }
        public bool SplitCrossedStuds
        {
            get;
            set;
        }
        public bool SplitCrossedStudsVertically
        {
            get;
            set;
        }
        public LineBeamAndSegmentUID StartSegment
        {
            get;
            set;
        }
        public LineBeamAndSegmentUID EndSegment
        {
            get;
            set;
        }
        public LineBeamAndSegmentUID MeasureFromSegment
        {
            get;
            set;
        }
        public AdditionalElementType AddType
        {
            get;
            set;
        }
        public double OffsetFromSelectedElement
        {
            get;
            set;
        }
        public double StartOffset
        {
            get;
            set;
        }
        public double EndOffset
        {
            get;
            set;
        }
        /// <summary>
        /// The unit comes from the calling geometry code; the default is one step from the measure
        /// segment.
        /// </summary>
        public double DistanceFromMeasureSegment { get; set; } = 1;
        /// <summary>
        /// Параметр относится к типу "MeasureOnAllSegments". В таком случае отсчитывать расстояние от другого сегмента на DistanceFromMeasureSegment2 в сторону ближайшего конца не смотря на то что стойка там не расположена
        /// Обычно устанавливали его равным 2 ( типа откладывался еще один шаг, от стоечного элемента с учетом того что вырезов напротив стоек может не быть)
        /// </summary>
        public double DistanceFromMeasureSegment2 { get; set; } = 2;
        public AdditionalElementCreateData()
        {
            // The parameterless constructor also runs SeatAsAdditionalElementInfo, while the
            // NoggingSettings constructor does not.
            SeatAsAdditionalElementInfo();
        }
        /// <summary>
        /// Использовать в том случае когда по определенным параметрам в том числе отсутствует подгрузка выбранного в установщике семейства из файла рамы
        /// </summary>
        /// <param name="noggingSettings">noggingSettings.Settings и noggingSettings.Block является обязательным параметром</param>
        public AdditionalElementCreateData(NoggingSettings noggingSettings)
        {
            NoggingSettings = noggingSettings;
        }
        public AdditionalElementCreateData(AdditionalElementCreateData additionalHorElementSettings)
            : base(additionalHorElementSettings)
        {
            // Copies every field declared on this class, including the settings backing field,
            // CreatedSegment and NestedElements; the following lines then replace what must not be
            // shared.
            CopyFieldsFrom(additionalHorElementSettings);
            // New settings are built so the copy does not share its NoggingSettings object with
            // the source.
            NoggingSettings = new NoggingSettings(additionalHorElementSettings.NoggingSettings.Settings, additionalHorElementSettings.NoggingSettings.Block);
            try
            {
                SeatAsAdditionalElementInfo();
            }
            catch { }
            // A copy starts without built geometry, so deleting it can never remove the source
            // element's beams.
            CreatedSegment = null;
            NestedElements = null;
        }
        /// <summary>
        /// Позволяет узнать для 2х рядов несимметричных блокировок, на сколько изменится расстояние измерения до первого ряда блокировок,
        /// в сравнении с тем, если блокировка была симметричной
        /// </summary>
        internal double GetMeasureToDeltaInVector(Document doc, TotalFrame frame)
        {
            double val = 0;
            if (NoggingSettings.Settings.Array1 != null)
            {
                val = TwoArrayNoggingsManager.GetMeasureToDeltaInVector(NoggingSettings.Settings.Array1, NoggingSettings.Block.Block, frame, doc);
            }
            return val;
        }
        #region From ModifierChanges DD-2018

        public virtual void CopyFieldsFrom(AdditionalElementCreateData createData)
        {
            try
            {
                // Only fields declared on this exact type are copied; fields of NoggingInfo come
                // from the base constructor, and fields added in subclasses are not copied here.
                FieldInfo[] fields = typeof(AdditionalElementCreateData).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (FieldInfo item in fields)
                {
                    item.SetValue(this, item.GetValue(createData));
                }
            }
            catch
            {
            }
        }
        #endregion

        public bool IsRowSituation()
        {
            return IsRowSituation(Rotate90, NoggingSettings.Settings.Array1.ArrayInRows);
        }
        public static bool IsRowSituation(bool rotate90, bool arrayInRow)
        {
            // Both arguments are ignored, so this always returns false.
            return false;
        }
        public static bool IsAdditionalElementRotationDisabled()
        {
            return GLOBAL_STATE.FRAME_HOST_TYPE == Classes.DataClasses.FrameHostType.ToolWood && GLOBAL_STATE.IsWoodTool();
        }

        /// <summary>
        /// Для тех ситуаций когда необходимо принимать OffsetType = OnLayerBottom и OnLayerTop
        /// В общем случае данный метод не требуется и нужно пользоваться DistanceFromMeasureSegment. Однако возможно нужно
        /// будет вдруг
        /// </summary>
        public double GetDistanceFromMeasureSegment(double frameHostSlope, double layerThickness, double distanceFromMeasureSegment)
        {
            bool recalculationNeeded = IsOffsetTypeRecalculationNeeded(frameHostSlope, layerThickness);
            if (recalculationNeeded)
            {
                // Half the layer thickness times the tangent of the slope gives the vertical shift
                // across half the layer; for example, a thickness of 0.2 and a slope of 45° give
                // 0.1.
                double thicknessChange = layerThickness / 2 * System.Math.Tan(frameHostSlope);
                if (ArrayFromTopBottomUtils.IsFromTop(NoggingSettings.Settings.Array1.ArrayDirection))
                {
                    // When the array is measured from the top, the shift changes sign so that
                    // OnLayerTop and OnLayerBottom still move the measurement the right way.
                    thicknessChange = -thicknessChange;
                }
                var levOff = NoggingSettings.Settings.Array1.OffsetMeasurementLevel;
                if (levOff == ArrayNoggingOffsetType.OnLayerTop)
                {
                    return distanceFromMeasureSegment + thicknessChange;
                }
                else if (levOff == ArrayNoggingOffsetType.OnLayerBottom)
                {
                    return distanceFromMeasureSegment - thicknessChange;
                }
            }
            return distanceFromMeasureSegment;
        }
        public bool IsOffsetTypeRecalculationNeeded(double frameHostSlope, double layerThickness)
        {
            try
            {
                // A recalculation is needed only on a sloped host with a real layer thickness, and
                // only when at least one end segment beam is not already rotated by the slope at
                // the end the array starts from.
                if (!DoubleUtilities.IsDoublesEqual(frameHostSlope, 0) && layerThickness > 0)
                {
                    if (ArrayFromTopBottomUtils.IsFromTop(NoggingSettings.Settings.Array1.ArrayDirection))
                    {
                        return !Classes.Utils.BeamCreator.IsEndRotateBySlope(StartSegment.SegmentBeam) ||
                            !Classes.Utils.BeamCreator.IsEndRotateBySlope(EndSegment.SegmentBeam);
                    }
                    else
                    {
                        return !Classes.Utils.BeamCreator.IsStartRotateBySlope(StartSegment.SegmentBeam) ||
                            !Classes.Utils.BeamCreator.IsStartRotateBySlope(EndSegment.SegmentBeam);

                    }
                }
            }
            catch { }
            return false;
        }
        public void DeleteAllBeams(Document doc)
        {
            CreatedSegment?.ProfileCurve?.RemoveAllBeams(doc);
            NestedElements?.ForEach(x => { x?.CreatedSegment?.ProfileCurve?.RemoveAllBeams(doc); });
        }
        /// <summary>
        /// Обычно если дополнительный элемент изначально является нестандартным (обычно при загрузке) возможен только один элемент
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc, bool includeNested = true)
        {
            List<FamilyInstance> beams = CreatedSegment?.ProfileCurve?.GetAllBeams(doc);
            if (beams == null)
            {
                beams = new List<FamilyInstance>();
            }
            if (includeNested)
            {
                // Beams of nested elements come first in the returned list, followed by this
                // element's own beams.
                var nested = NestedElements?.SelectMany(x => x?.CreatedSegment?.GetAllBeams(doc) ?? Enumerable.Empty<FamilyInstance>())?.ToList();
                if (nested?.Any() == true)
                {
                    nested.AddRange(beams);
                    return nested;
                }
            }
            return beams;
        }

        public void RemoveNested(Document doc)
        {
            NestedElements?.ForEach(x => { x?.CreatedSegment?.ProfileCurve?.RemoveAllBeams(doc); });
            // Only nested beams are removed; this element's own CreatedSegment is left as it is.
            NestedElements = null;
        }
    }
}
