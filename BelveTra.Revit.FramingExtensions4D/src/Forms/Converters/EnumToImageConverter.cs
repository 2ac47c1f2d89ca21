/*
 * Turns a bound string or KeyValue into the text of a pack URI for a PNG in the assembly's
 * Forms/Resources/Images folder, with underscores removed from the name. A null value gives null,
 * and any other type gives an empty string.
 */
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Resources;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    using System.Windows.Data;
    using System.Windows.Markup;
    using System;

    public class EnumToImageConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            string imageUriStr = "";
            string baseImagePath = $"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/";
            if (value is string)
            {
                imageUriStr = baseImagePath + value.ToString().Replace("_", "") + ".png";
            }
            else if (value is BelveTra.ElementExtentions.StorageClasses.KeyValue)
            {
                var item = value as BelveTra.ElementExtentions.StorageClasses.KeyValue;
                string key_ImgName = ((BelveTra.ElementExtentions.StorageClasses.KeyValue)value).Key.Replace("_", "");
                var tags = item.Tag.Split(';').ToList();
                // Only the first tag containing the RES_IMG_SUBPATH marker counts. The text left
                // after removing the marker is appended verbatim, so it must end in a slash
                // itself.
                var subPath = tags.Find(x => x.Contains("RES_IMG_SUBPATH"));
                if (!string.IsNullOrWhiteSpace(subPath))
                {
                    subPath = subPath.Replace("RES_IMG_SUBPATH", "");
                    baseImagePath += subPath;
                }
                // A tag equal to exactly "V" puts a V before the file name. Example: key "End_Cap"
                // with tag "V;RES_IMG_SUBPATHJoins/" yields ".../Images/Joins/VEndCap.png".
                if (tags.Any(x => x == "V"))
                {
                    key_ImgName = "V" + key_ImgName;
                }
                imageUriStr = baseImagePath + key_ImgName + ".png";
            }
            return imageUriStr;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }
}
