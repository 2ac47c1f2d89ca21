using System;
using System.Windows;
using BelveTra.CommonControls.Resources;

namespace BelveTra.CommonControls.UI.MessageBoxEx
{
    /// <summary>
    /// Questions asked when saving configuration files.
    /// </summary>
    public static class MessageBoxAgaUtils
    {
        /// <summary>
        /// Asks whether the existing file of the given name may be overwritten; true means yes.
        /// </summary>
        public static bool PickIfToAllowToOverwriteFile(string fileName)
        {
            return MessageBox.Show(TranslationUtils.GetString("globalCaptionFileExistsOverwrite") + Environment.NewLine + fileName,
                TranslationUtils.GetString("buttonSave"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }

    public static class DynamicPropUtils
    {
        /// <summary>
        /// Configuration names are file names, so they compare case-insensitively.
        /// </summary>
        public static bool StringCompare(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
