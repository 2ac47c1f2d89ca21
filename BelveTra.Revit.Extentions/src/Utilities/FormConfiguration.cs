/*
 * Moves settings between a string-keyed configuration dictionary and WinForms controls, using a
 * second dictionary that maps each configuration key to the control that shows it.
 * SetControlValues and GetControlValues walk that map and hand each pair to SetControlValue or
 * GetControlValue, which branch on the control's runtime type. TextBox, CheckBox, RadioButton and
 * ComboBox are handled; any other control type throws NotSupportedException. Values read back keep
 * the control's own type, not the type first written: a TextBox yields a string, check and radio
 * buttons a bool, and a ComboBox its selected object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Утилиты конфигурации формы
    /// </summary>
    public class FormConfiguration
    {
        /// <summary>
        /// Проставление значений контролов
        /// </summary>
        /// <param name="config">Конфигурация</param>
        /// <param name="ConfigCorrelation">Корреляция конфигурации и контролов</param>
        public static void SetControlValues(Dictionary<string, object> config, Dictionary<string, Control> ConfigCorrelation)
        {
            // Every key of the map must exist in config. A missing key makes the indexer throw
            // KeyNotFoundException, which stops the loop after the earlier controls have already
            // been set.
            foreach (KeyValuePair<string, Control> item in ConfigCorrelation)
            {
                SetControlValue(item.Value, config[item.Key]);
            }
        }

        /// <summary>
        /// Получение значений со значений контролов
        /// </summary>
        /// <param name="config">Конфигурация</param>
        /// <param name="ConfigCorrelation">Корреляция конфигурации и контролов</param>
        public static void GetControlValues(ref Dictionary<string, object> config, Dictionary<string, Control> ConfigCorrelation)
        {
            foreach (KeyValuePair<string, Control> item in ConfigCorrelation)
            {
                // Keys are overwritten or added in config. Entries of config that have no control
                // in the map keep their old values.
                config[item.Key] = GetControlValue(item.Value);
            }
        }

        /// <summary>
        /// Установка значения контрола
        /// </summary>
        /// <param name="ctrl">Контрол</param>
        /// <param name="value">Значение</param>
        public static void SetControlValue(Control ctrl, object value)
        {
            if (ctrl is TextBox)
            {
                TextBox txt = ctrl as TextBox;
                try
                {
                    // Only a boxed double is rounded, to three decimals, so 1.23456 shows as
                    // "1.235". A float or decimal passes through unrounded.
                    if (value is double)
                    {
                        double valDouble = (double)value;
                        value = Math.Round(valDouble, 3);
                    }
                }
                catch 
                { }

                // Convert.ToString gives an empty string for null and formats numbers with the
                // current culture, so the decimal separator follows the user's locale.
                txt.Text = Convert.ToString(value);

            }
            else if (ctrl is CheckBox)
            {
                CheckBox chk = ctrl as CheckBox;
                // Convert.ToBoolean maps null to false and any nonzero number to true. It accepts
                // the strings "True" and "False", and throws FormatException for other strings.
                chk.Checked = Convert.ToBoolean(value);

            }
            else if (ctrl is RadioButton)
            {
                RadioButton rdo = ctrl as RadioButton;
                rdo.Checked = Convert.ToBoolean(value);

            }
            else if (ctrl is ComboBox)
            {
                ComboBox cmb = ctrl as ComboBox;
                // The value is matched against the existing Items; assigning a value that is not
                // in the list does not add it.
                cmb.SelectedItem = value;
            }
            else
            {
                throw new NotSupportedException("Type " + ctrl.GetType().ToString() + " not supported");
            }
        }

        /// <summary>
        /// Получение значения контрола
        /// </summary>
        /// <param name="ctrl">Контрол</param>
        /// <returns>Значение</returns>
        public static object GetControlValue(Control ctrl)
        {
            if (ctrl is TextBox)
            {
                TextBox txt = ctrl as TextBox;
                // A double written earlier comes back as text here, so a caller that needs a
                // number has to parse it.
                return txt.Text;

            }
            else if (ctrl is CheckBox)
            {
                CheckBox chk = ctrl as CheckBox;
                return chk.Checked;

            }
            else if (ctrl is RadioButton)
            {
                RadioButton rdo = ctrl as RadioButton;
                return rdo.Checked;

            }
            else if (ctrl is ComboBox)
            {
                ComboBox cmb = ctrl as ComboBox;
                return cmb.SelectedItem;
            }
            else
            {
                throw new NotSupportedException("Type " + ctrl.GetType().ToString() + " not supported");
            }
        }
    }
}
