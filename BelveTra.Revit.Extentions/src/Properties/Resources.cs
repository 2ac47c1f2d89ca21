/*
 * Gives typed static access to the assembly's embedded resources: seven bitmaps and two strings,
 * each looked up by name through one shared ResourceManager on every access. The manager is
 * created on first use, for the base name BelveTra.Revit.Extentions.Properties.Resources in this
 * assembly. Culture picks the localized variant; when it is null, ResourceManager uses the current
 * UI culture.
 */
namespace BelveTra.Revit.Extentions.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The images and product names of Resources.resx, the way the designers and forms read them.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static CultureInfo Culture { get; set; }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BelveTra.Revit.Extentions.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// A missing name gives null. A named entry that isn't a Bitmap makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private static Bitmap GetBitmap(string name) => (Bitmap)ResourceManager.GetObject(name, Culture);

        internal static Bitmap _Blank128 => GetBitmap("_Blank128");
        internal static Bitmap LockIcon24x24 => GetBitmap("LockIcon24x24");
        internal static Bitmap UnLockIcon24x30 => GetBitmap("UnLockIcon24x30");
        internal static Bitmap ExporttoExcel16 => GetBitmap("ExporttoExcel16");
        internal static Bitmap ImportfromExcel16 => GetBitmap("ImportfromExcel16");
        internal static Bitmap AddRemoveColumns16 => GetBitmap("AddRemoveColumns16");
        internal static Bitmap Tools => GetBitmap("Tools");
        internal static string ApplicationData_ProductD47 => ResourceManager.GetString("ApplicationData_ProductD47", Culture);
        internal static string ApplicationData_SubProductD47 => ResourceManager.GetString("ApplicationData_SubProductD47", Culture);
    }
}
