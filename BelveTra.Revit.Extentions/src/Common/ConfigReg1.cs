using Microsoft.Win32;
using System;

namespace BelveTra.Revit.Extentions.Common
{
    /// <summary>
    /// Класс для работы с реестром Windows.
    /// </summary>
    public class ConfigReg1
    {
        /// <summary>
        /// Наименование структуры раздела.
        /// </summary>
        static string softwareName = @"Software\ExampleVendor\RevitExtentions";

        /// <summary>
        /// Получение значения из реестра.
        /// </summary>
        /// <param name="name">Наименование значения для извлечения.</param>
        /// <param name="defaultValue">Значение по умолчанию.</param>
        public static string GetValue(string name, string defaultValue)
        {
            try
            {
                string softwareNameOur = softwareName + @"\LastValues";

                RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey(softwareNameOur);
                // A missing key is created on first read, so later reads and writes find it.
                if (softwareKey == null)
                {
                    softwareKey = Registry.CurrentUser.CreateSubKey(softwareNameOur);
                }
                // A missing value, or one that is not a string, yields defaultValue, as does
                // a failure in registry access.
                return softwareKey.GetValue(name) as string ?? defaultValue;
            }

            catch
            { }
            return defaultValue;
        }

        /// <summary>
        /// Добавление значения в реестр.
        /// </summary>
        /// <param name="name">Наименование значения в реестре.</param>
        /// <param name="value">Записываемое значение.</param>
        public static void SetValue(string name, string value)
        {
            try
            {
                string softwareNameOur = softwareName + @"\LastValues";

                // Opened writable; a read-only handle would make SetValue throw.
                RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey(softwareNameOur, true);
                if (softwareKey == null)
                {
                    softwareKey = Registry.CurrentUser.CreateSubKey(softwareNameOur);
                }
                // Values are always stored as strings. Any failure is swallowed, so the caller is
                // never told whether the write happened.
                softwareKey.SetValue(name, value, RegistryValueKind.String);
            }

            catch (Exception)
            { }
        }
    }
}
