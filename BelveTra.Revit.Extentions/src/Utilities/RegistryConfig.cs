/*
 * Stores settings per program name in the current user's registry, in a Config subkey and a
 * LastValues subkey under the same Software path. LoadConfig takes a dictionary of defaults: its
 * keys decide which values are read, and its values are returned wherever the registry has no
 * entry. SaveConfig writes every entry back, as DWORD for bool and int and as a string otherwise.
 * LoadLastValue and SaveLastValue keep single string values in the LastValues subkey.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Утилиты реестра
    /// </summary>
    public class RegistryConfig
    {
        /// <summary>
        /// Загрузка настроек
        /// </summary>
        /// <param name="softwareName">Наименование программы</param>
        /// <param name="defaultConfig">Настройки по умолчанию</param>
        /// <returns></returns>
        public static Dictionary<string, object> LoadConfig(string softwareName, Dictionary<string, object> defaultConfig)
        {
            // The subkey is created first because Registry.GetValue returns null, not the default,
            // when the key itself is missing. Once the key exists, a missing value name yields the
            // supplied default.
            if (Registry.CurrentUser.OpenSubKey("Software\\PELRELIA\\" + softwareName + "\\Config") == null)
            {
                Registry.CurrentUser.CreateSubKey("Software\\PELRELIA\\" + softwareName + "\\Config");
            }

            Dictionary<string, object> config = new Dictionary<string, object>();

            // Only names present in defaultConfig are read; other values stored under the key are
            // ignored.
            foreach (KeyValuePair<string, object> item in defaultConfig)
            {
                config[item.Key] = Registry.GetValue("HKEY_CURRENT_USER\\Software\\PELRELIA\\" + softwareName + "\\Config",
                                              item.Key,
                                              item.Value);
                // A bool is saved as a DWORD and comes back as an int, for example 1, which
                // Convert.ToBoolean turns into true. Non-bool values keep the type the registry
                // returns, so a double saved as text is read back as a string.
                if (item.Value is bool)
                {
                    config[item.Key] = Convert.ToBoolean(config[item.Key]);
                }
            }
            return config;
        }

        /// <summary>
        /// Сохранение настроек
        /// </summary>
        /// <param name="softwareName">Наименование программы</param>
        /// <param name="config">Настройки</param>
        public static void SaveConfig(string softwareName, Dictionary<string, object> config)
        {
            foreach (KeyValuePair<string, object> item in config)
            {
                // Bools and ints are written as DWORD, with true stored as 1. Every other value,
                // including a double, is written as REG_SZ using its string form.
                if (item.Value is bool || item.Value is int)
                {
                    Registry.SetValue("HKEY_CURRENT_USER\\Software\\PELRELIA\\" + softwareName + "\\Config",
                                          item.Key,
                                          item.Value,
                                          RegistryValueKind.DWord);
                }
                else
                {
                    Registry.SetValue("HKEY_CURRENT_USER\\Software\\PELRELIA\\" + softwareName + "\\Config",
                                          item.Key,
                                          item.Value,
                                          RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// Загрузка последних сохраненных значений
        /// </summary>
        /// <param name="name">Имя значения</param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <returns></returns>
        public static string LoadLastValue(string softwareName, string name, string defaultValue)
        {
            if (Registry.CurrentUser.OpenSubKey("Software\\PELRELIA\\" + softwareName + "\\LastValues") == null)
            {
                Registry.CurrentUser.CreateSubKey("Software\\PELRELIA\\" + softwareName + "\\LastValues");
            }
            // ToString is applied to the result, which is why the subkey is ensured above: with
            // the key present, a missing name returns defaultValue rather than null.
            return Registry.GetValue("HKEY_CURRENT_USER\\Software\\PELRELIA\\" + softwareName + "\\LastValues",
                                                    name,
                                                    defaultValue).ToString();
        }

        /// <summary>
        /// Сохранение последних сохраненных значений
        /// </summary>
        /// <param name="name">Имя значения</param>
        /// <param name="value">Значение</param>
        public static void SaveLastValue(string softwareName, string name, string value)
        {
            // Registry.SetValue creates the LastValues subkey if it does not exist, so no
            // existence check precedes this write. A string value is stored as REG_SZ.
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\PELRELIA\\" + softwareName + "\\LastValues",
                                   name,
                                   value);
        }
    }
}
