/*
 * Looks up localized texts through the Localization class and applies them to WinForms menus,
 * returning an empty string instead of throwing when a lookup fails. Translate sets each
 * context-menu item's text from the string stored under the item's Name. GetMessageText and
 * GetText look up a code directly. GetMultilanguageString reads the Description of a
 * LocalizedAttribute placed on an enum member.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Csg = BelveTra.Revit.Extentions.Common.Controls;
using Ac.Mui;
using BelveTra.CommonControls.HelperClasses;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Утилиты перевода
    /// </summary>
    public class TranslationUtilities
    {
        /// <summary>
        /// Перевод
        /// </summary>
        /// <param name="contextMenuStrip">Меню</param>
        public static void Translate(ContextMenuStrip contextMenuStrip)
        {
            try
            {
                foreach (var item in contextMenuStrip.Items)
                {
                    try
                    {
                        string s = Localization.GetString(((ToolStripItem)item).Name);
                        // A result beginning with "$(" is treated as untranslated, and the item
                        // keeps its current text. A result shorter than two characters makes
                        // Substring throw, and the per-item catch skips that item.
                        if (s.Substring(0, 2) == "$(")
                            continue;
                        ((ToolStripItem)item).Text = s;
                    }
                    catch { }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Получение текста
        /// </summary>
        /// <param name="code">Код</param>
        /// <returns>Текст</returns>
        public static string GetMessageText(string code)
        {
            try
            {
                return Localization.GetString(code);
            }
            catch (Exception ex)
            {
            }
            return string.Empty;
        }

        public static string GetMultilanguageString(Object enumValue)
        {
            if (enumValue != null)
            {
                // The value's ToString name is looked up as a public field of its type. A combined
                // flags value such as "A, B" has no such field and yields an empty string.
                var member = enumValue.GetType().GetField(enumValue.ToString());

                if (member != null)
                {
                    var attributes = (LocalizedAttribute[])member.
                                                        GetCustomAttributes(
                                                        typeof(LocalizedAttribute),
                                                         false);

                    // Only the first attribute is consulted. Without one, or with an empty
                    // Description, the member name from ToString is returned.
                    return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description)
                        ? attributes[0].Description : enumValue.ToString();
                }
            }
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetText(string mlCode, string defaultValue = "")
        {
            try
            {
                // The lookup uses this assembly's resources. NoInlining keeps the call inside this
                // method, so GetExecutingAssembly reports this assembly rather than a caller's
                // assembly into which the method could have been inlined.
                return Localization.GetString(System.Reflection.Assembly.GetExecutingAssembly(), mlCode, defaultValue, null, false, false);
            }
            catch (Exception e)
            {
                // On failure the empty string is returned, not defaultValue.
                return string.Empty;
            }
        }
    }
}
