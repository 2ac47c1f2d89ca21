using System.Globalization;
using System.Threading;

namespace Ac.Mui.Utils
{
    /// <summary>
    /// Culture of the current thread: back to the one it started with, or with English number
    /// formatting so that decimals read and write the same in every language.
    /// </summary>
    public static class Culture
    {
        private static readonly CultureInfo _original = Thread.CurrentThread.CurrentCulture;
        private static readonly CultureInfo _originalUi = Thread.CurrentThread.CurrentUICulture;

        public static void ResetCurrentCultureToOriginal()
        {
            Thread.CurrentThread.CurrentCulture = _original;
            Thread.CurrentThread.CurrentUICulture = _originalUi;
        }

        public static void SetEnglishDecimalNumberFormat()
        {
            var culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            culture.NumberFormat = CultureInfo.GetCultureInfo("en-US").NumberFormat;
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
