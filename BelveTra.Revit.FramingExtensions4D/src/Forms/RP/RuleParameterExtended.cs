using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.UnitUtilities;
using BelveTra.CommonControls.HelperClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using Autodesk.Revit.DB;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.RP
{
    /// <summary>
    /// Расширенное правило параметра. Реализует INotifyPropertyChanged и IDataErrorInfo.
    /// В INotifyPropertyChanged - добавлен событие OnPropertyChanged свойствам. В IDataErrorInfo валидация выполняется через ValidationCallback.
    /// </summary>
    public class RuleParameterExtended : RuleParameter, INotifyPropertyChanged, IDataErrorInfo
    {
        //добавляем документ для дальнейшей работы с ним в событийных методах
        //индексаторах и тд
        Document _doc = null;

        /// <summary>
        /// Функция валидации значения правила
        /// </summary>
        public WeakFunc<Document, RuleParameterExtended, string> ValidationCallback;

        /// <summary>
        /// Событие INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызов события OnPropertyChanged по запросу из любой части проекта
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(string name)
        {
            // Standard boilerplate code to raise the PropertyChanged event.
            PropertyChangedEventHandler handler = PropertyChanged;
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the check and the call cannot cause a null call.
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region SmartPropertyChanged

        /// <summary>
        /// Делает видимым
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;
                // The event is raised even when the value is unchanged.
                OnPropertyChanged("IsVisible");
            }
        }
        private bool _isVisible = true;

        object _valueObject = null;


        #endregion //SmartPropertyChanged

        #region Constructors
        /// <summary>
        /// Устрановка внутренних значений свойств.
        /// </summary>
        public RuleParameterExtended() : base() { }

        public static RuleParameterExtended CreateBooleanParameter(string name, string caption, bool value, bool isVisible = true, string group = null, bool isReadOnly = false)
        {
            RuleParameterExtended rp = new RuleParameterExtended { Name = name, Caption = caption, ValueString = Convert.ToString(value), Group = group };
            rp.SetDataType(typeof(bool));
            rp.IsVisible = isVisible;
            rp.ReadOnly = isReadOnly;
            return rp;
        }

        public static RuleParameterExtended CreateIntParameter(string name, string caption, int value, bool isVisible = true, string toolTipDescription = null)
        {
            RuleParameterExtended rp = new RuleParameterExtended { Name = name, Caption = caption, ValueString = Convert.ToString(value) };
            rp.SetDataType(typeof(int));
            rp.IsVisible = isVisible;
            rp.ToolTipDescription = toolTipDescription;
            return rp;
        }
        public static RuleParameterExtended CreateDoubleLengthParameter(string name, string caption, double value, Document doc, bool isVisible = true)
        {
            // Passes an empty format and group, turns on Revit rounding, and leaves the entry
            // editable.
            RuleParameterExtended rp = new RuleParameterExtended(doc, name, caption, SpecTypeId.Length, value, "", true, false, "");
            rp.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            rp.IsVisible = isVisible;
            return rp;
        }
        public static RuleParameterExtended CreateDoubleParameterNonConverted(string name, string caption, double value)
        {
            // The validator here runs with a null document, because this path never assigns _doc.
            // The value is stored as plain text in the current culture with no unit conversion, so
            // GetValueDouble reads it back.
            RuleParameterExtended rp = new RuleParameterExtended
            {
                Name = name,
                Caption = caption,
                ValueString = Convert.ToString(value),
                ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble)
            };
            rp.SetDataType(typeof(double));
            return rp;
        }

        public static RuleParameterExtended CreateDoubleAngleParameter(string name, string caption, double value, Document doc)
        {
            RuleParameterExtended rp = new RuleParameterExtended(doc, name, caption, SpecTypeId.Angle, value, "", true, false, "");
            rp.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            // ToolTipDescription is marked XmlIgnore, so this marker text is not serialized with
            // the entry.
            rp.ToolTipDescription = "IsAngle";
            return rp;
        }

        public static RuleParameterExtended CreateLabelTextParameter(string name, string labelText)
        {
            RuleParameterExtended rp = new RuleParameterExtended { Name = name, Caption = labelText };
            rp.SetDataType(typeof(Label));
            return rp;
        }

        public static RuleParameterExtended CreateTextAreaParameter(string name, string labelText, string text)
        {
            RuleParameterExtended rp = new RuleParameterExtended { Name = name, Caption = labelText };
            rp.SetDataType(typeof(TextBlock));
            rp.ValueString = text;
            return rp;
        }

        /// <summary>
        /// Создать скоупы
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="caption"></param>
        /// <param name="en"></param>
        /// <param name="isVisible"></param>
        /// <param name="isReadOnly"></param>
        /// <returns></returns>
        public static RuleParameterExtended CreateEnumParameter<T>(string name, string caption, T en, bool isVisible = true, bool isReadOnly = false) where T : struct
        {
            RuleParameterExtended rp = new RuleParameterExtended { Name = name, Caption = caption };
            // Each choice uses the member name as its key and the description as its shown text.
            // Alias members share a value, so GetName returns one name for them, and AddKeyValue
            // drops the repeat.
            foreach (object value in Enum.GetValues(typeof(T)))
                rp.AddKeyValue(Enum.GetName(typeof(T), value), ((Enum)value).GetDescription(), "");

            // The value is the member name as text, so the type is string rather than the enum.
            rp.SetDataType(typeof(string));
            // This is set after the keys exist, so the chosen name always matches one of them.
            rp.ValueString = Enum.GetName(typeof(T), en);
            rp.IsVisible = isVisible;
            rp.ReadOnly = isReadOnly;
            return rp;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Ключ правила
        /// </summary>
        public new string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Объект правила
        /// </summary>
        public object ValueObject
        {
            get
            {
                return _valueObject;
            }
            set
            {
                // This value is kept only on this object and is not passed to the base rule.
                _valueObject = value;
                OnPropertyChanged("ValueObject");
            }
        }


        /// <summary>
        /// Описание правила
        /// </summary>
        [XmlIgnore]
        public new string ToolTipDescription
        {
            get
            {
                return base.ToolTipDescription;
            }
            set
            {
                base.ToolTipDescription = value;
                OnPropertyChanged("ToolTipDescription");
            }
        }

        /// <summary>
        /// Строковое значение до валидации
        /// </summary>
        public new string ValueString
        {
            get
            {
                return base.ValueString;
            }
            set
            {
                base.ValueString = value;
                OnPropertyChanged("ValueString");
            }
        }

        /// <summary>
        /// Заголовок правила
        /// </summary>
        public new string Caption
        {
            get
            {
                return base.Caption;
            }
            set
            {
                base.Caption = value;
                OnPropertyChanged("Caption");
            }
        }

        /// <summary>
        /// Объект для отслеживания правил для построения комбобоксов
        /// </summary>
        [XmlIgnore]
        public ComboBoxRevitVM ComboBoxRevitVMDataContext { get; set; }

        /// <summary>
        /// Доступно для редактирования
        /// </summary>
        public new bool ReadOnly
        {
            get
            {
                return base.ReadOnly;
            }
            set
            {
                base.ReadOnly = value;
                OnPropertyChanged("ReadOnly");
            }
        }

        /// <summary>
        /// Лист со значениями для элемента управления
        /// </summary>
        public new List<KeyValue> KeyValues
        {
            get
            {
                return base.KeyValues;
            }
            set
            {
                base.KeyValues = value;
                OnPropertyChanged("KeyValues");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Создать дабл
        /// </summary>
        /// <param name="document"></param>
        /// <param name="name"></param>
        /// <param name="caption"></param>
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// <param name="useRevitRounding"></param>
        /// <param name="readOnly"></param>
        /// <param name="group"></param>
        public static RuleParameterExtended CreateLength(Document document, string name, string caption, double value, string format, bool useRevitRounding = false, bool readOnly = false, string group = "")
        {
            return new RuleParameterExtended(document, name, caption, SpecTypeId.Length, value, format, useRevitRounding, readOnly, group);
        }

        /// <summary>
        /// Конструктор с исскаренным значением по умолчанию для группы
        /// </summary>
        /// <param name="document"></param>
        /// <param name="name"></param>
        /// <param name="caption"></param>
        /// <param name="unitType"></param>
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// <param name="useRevitRounding"></param>
        /// <param name="readOnly"></param>
        /// <param name="group"></param>
        public RuleParameterExtended(Document document, string name, string caption, ForgeTypeId unitType, double value, string format,
            bool useRevitRounding = false, bool readOnly = false, string group = "") : base()
        {
            // The document is stored before anything else so the validation indexer can use it
            // later. SetValueDouble runs last and needs the same document to format the display
            // text.
            _doc = document;
            Group = group;
            Format = format;
            Name = name;
            Caption = caption;
            ReadOnly = readOnly;

            SetValueDouble(document, unitType, value, useRevitRounding);
        }

        /// <summary>
        /// Получить значение double из строкового значения точности
        /// </summary>
        /// <returns></returns>
        public double GetAngleValueDouble(Document document, double defauldValue)
        {
            bool isCorrect = false;
            double correctValue = MyUnit.ConvertAngleToApiFromVisibleStringValue(ValueString, document, ref isCorrect);

            //Доп проверка если isLength false
            if (!isCorrect) return document.Angle_DUT_ToApi(defauldValue);
            return correctValue;
        }

        /// <summary>
        /// Получить значение double из строкового значения по точности.
        /// </summary>
        /// <param name="defauldValue"></param>
        /// <returns></returns>
        public double GetValueDouble(double defauldValue)
        {
            double value = defauldValue;

            try
            {
                // Parsing follows the current culture, so the text must have been written in the
                // same culture. A null string gives 0 rather than the default. Empty or
                // non-numeric text throws, which returns the default.
                value = Convert.ToDouble(ValueString);
            }
            catch (Exception) { }

            return value;
        }

        /// <summary>
        /// Получить значение integer из строкового значения по точности.
        /// </summary>
        /// <param name="defauldValue"></param>
        /// <returns></returns>
        public int GetValueInteger(int defauldValue)
        {
            int value = defauldValue;

            try
            {
                // A null string gives 0. Text such as "3.5", or a number past the Int32 range,
                // throws and falls back to the default.
                value = Convert.ToInt32(ValueString);
            }
            catch (Exception) { }

            return value;
        }

        /// <summary>
        /// Получить значение string из строкового значения.
        /// </summary>
        /// <returns></returns>
        public string GetValueString()
        {
            try
            {
                return ValueString;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Convert.ToBoolean(ValueString); обертка
        /// </summary>
        /// <returns></returns>
        public bool GetValueBoolean()
        {
            bool valueBoolean = false;

            try
            {
                // Only "true" or "false" in any letter case parse, so "1" or "yes" give false.
                // This matches the "True" and "False" that Convert.ToString writes in
                // CreateBooleanParameter.
                valueBoolean = Convert.ToBoolean(ValueString);
            }
            catch (Exception) { }

            return valueBoolean;
        }

        /// <summary>
        /// Добавить значение KeyValue в KeyValues если ключ не существует.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        public void AddKeyValue(string Key, string Value, string tag = "")
        {
            // The list is created on first use, so an entry with no choices keeps KeyValues null.
            if (KeyValues == null)
                KeyValues = new List<KeyValue>();

            //если данный ключ уже не сохранён
            if (KeyValues.All(x => x.Key != Key))
            {
                KeyValue kv = new KeyValue(Key, Value);
                kv.Tag = tag;
                KeyValues.Add(kv);
            }
        }

        /// <summary>
        /// Устанавливает тип данных правила и его строковое представление.
        /// </summary>
        /// <param name="type"></param>
        public void SetDataType(Type type)
        {
            DataType = type;
            // This keeps the full type name, e.g. "System.Double" for typeof(double).
            DataTypeString = type.ToString();
        }

        /// <summary>
        /// Implements IDataErrorInfo.Error
        /// </summary>
        public string Error { get { return null; } }

        /// <summary>
        /// Валидация значений свойств
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                if (ValidationCallback != null)
                {
                    // Every column name gets the same answer: WPF shows whatever text the callback
                    // returns as the error, and null means valid. With no callback set, the value
                    // always counts as valid. _doc is null for entries built without a document,
                    // such as CreateDoubleParameterNonConverted, so the callback must accept a
                    // null document.
                    result = ValidationCallback.Execute(_doc, this);
                }

                return result;
            }
        }

        /// <summary>
        /// Получить double длину из строкового значения если вернуло false, то переводит float значения из EditableDoubleFractional.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="defauldValue"></param>
        /// <returns></returns>
        public double GetLenghtValueDoubleFromDoubleOfFractional(Document doc, double defauldValue = 0)
        {
            bool isCorrect = false;
            // The converter reports through isCorrect whether the text was readable in the
            // document's units.
            double correctValue = MyUnit.ConvertLengthToApiFromVisibleStringValue(ValueString, doc, ref isCorrect);

            //Доп проверка если isLength false
            if (!isCorrect) correctValue = doc.Length_DUT_ToApi(defauldValue);
            return correctValue;
        }

        public double GetAngleValueDoubleFromDoubleOfFractional(Document doc, double defauldValue)
        {
            bool isCorrect = false;
            double correctValue = MyUnit.ConvertAngleToApiFromVisibleStringValue(ValueString, doc, ref isCorrect);

            //Доп проверка если isLength false
            if (!isCorrect) correctValue = doc.Angle_DUT_ToApi(defauldValue);
            return correctValue;
        }

        /// <summary>
        /// Получить double длину из строкового значения если вернуло false, то переводит float значения из EditableDoubleFractional.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="defauldValue"></param>
        /// <returns></returns>
        public double GetValueDoubleFromDoubleForValidation(Document doc, double defauldValue)
        {
            bool isCorrect = false;
            double correctValue = MyUnit.ConvertLengthToApiFromVisibleStringValue(ValueString, doc, ref isCorrect);

            //Доп проверка если isLength false
            if (!isCorrect) correctValue = doc.Length_DUT_ToApi(defauldValue);
            return correctValue;
        }

        /// <summary>
        /// Оболочка для быстрого установки значения длинны даблом с сохранением информации единиц измерения
        /// </summary>
        /// <param name="_document"></param>
        /// <param name="valueDouble"></param>
        /// <param name="useRevitRounding"></param>
        public void SetValueDoubleLength(Document _document, double valueDouble, bool useRevitRounding = false) => SetValueDouble(_document, SpecTypeId.Length, valueDouble, useRevitRounding);

        /// <summary>
        /// Оболочка для быстрого установки значения даблом с сохранением информации единиц измерения
        /// </summary>
        /// <param name="_document"></param>
        /// <param name="unitType"></param>
        /// <param name="valueDouble"></param>
        /// <param name="useRevitRounding"></param>
        public void SetValueDouble(Document _document, ForgeTypeId unitType, double valueDouble, bool useRevitRounding = false)
        {
            // Setting the type here replaces any type set before, so every entry built through
            // this path ends up typed as double.
            SetDataType(typeof(double));
            // ValueString holds the display text in the document's units, while ValueDouble keeps
            // the internal value as passed in. UnitType records which spec to use when converting
            // the text back.
            ValueString = MyUnit.ConvertFromApiToVisibleStringValue(valueDouble, _document, unitType);
            ValueDouble = valueDouble;
            UnitType = unitType;
        }

        /// <summary>
        /// Создаёт пустой компонент заполнения. Нужен для выравнивания, и предотвращения растягивания элементов управления на всё окно.
        /// </summary>
        /// <returns></returns>
        public static RuleParameterExtended CreateEmptyRule()
        {
            // A label type with blank text and an empty caption gives a filler that shows nothing.
            RuleParameterExtended rp = new() { Name = "ruleEmpty", Caption = "" };
            rp.SetDataType(typeof(Label));
            rp.ValueString = "  ";
            return rp;
        }

        #endregion
        /// <summary>
        /// Устанавливает/снимает флаг ReadOnly.
        /// </summary>
        /// <param name="isReadOnly">Если передано значение, отличное от текущего - меняет значение.</param>
        public void SetReadOnly(bool isReadOnly)
        {
            // Assigning only on a change avoids raising PropertyChanged when the flag is already
            // set.
            if (ReadOnly != isReadOnly)
                ReadOnly = isReadOnly;
        }
    }
}
