/*
 * Saves and restores a form's bounds, plus its Settings when the form is an ISettingsProvider, to
 * an XML file named after the form's Name.
 */
using System.Drawing;
using System.Windows.Forms;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Common.FormSettings
{
    /// <summary>Keeps a form's position, size and own settings in a file named after the form.</summary>
    public static class FormSettingsManager
    {
        public class FormData
        {
            /// <summary>
            /// Public fields so the XML serializer writes and reads them.
            /// </summary>
            public int X, Y, Width, Height;
            public SerializableDictionary<string, object> Settings;
        }

        public static void SaveFormData(Form form)
        {
            var data = new FormData { X = form.Left, Y = form.Top, Width = form.Width, Height = form.Height };
            var provider = form as ISettingsProvider;
            if (provider != null) data.Settings = provider.Settings;
            // Forms that share a Name share one file, for example form.Name + "_FormData.xml".
            ApplicationData.SerializeXml(data, form.Name + "_FormData.xml");
        }

        public static void LoadFormData(Form form)
        {
            var data = ApplicationData.DeserializeXml(typeof(FormData), form.Name + "_FormData.xml") as FormData;
            // When nothing is read back, the form keeps its current position and size.
            if (data == null) return;
            form.Location = new Point(data.X, data.Y);
            form.Size = new Size(data.Width, data.Height);
            var provider = form as ISettingsProvider;
            // Settings are applied only when present, so a file without them leaves the form's own
            // settings as they are.
            if (provider != null && data.Settings != null) provider.Settings = data.Settings;
        }
    }
}
