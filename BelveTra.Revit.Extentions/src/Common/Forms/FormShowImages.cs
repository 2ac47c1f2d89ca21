/*
 * Lets the user pick one image from a resource manager's resource set for the current UI culture.
 * Every Image entry is loaded into an ImageList behind a large-icon ListView. Entries are ordered
 * by a given key list or else by name, and the current key starts out selected. Double-clicking an
 * item or pressing OK closes the form with OK, and GetImage then returns the selected image or
 * null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Shows the images of a resource set to pick one; the current one is selected at the start.
    /// </summary>
    public class FormShowImages : Form
    {
        public ListView ListViewImages = new ListView { Dock = DockStyle.Fill, MultiSelect = false };
        private readonly ImageList _images = new ImageList();

        public FormShowImages(ResourceManager resourceManager, Size imageSize, string currentKey, bool showText, List<string> sort)
        {
            // Each side is capped at 256 pixels because ImageList rejects a larger ImageSize. For
            // example, a request of 300×64 becomes 256×64.
            _images.ImageSize = new Size(System.Math.Min(imageSize.Width, 256), System.Math.Min(imageSize.Height, 256));
            ListViewImages.LargeImageList = _images;
            // Creates or loads the set for the current UI culture, falling back to parent
            // cultures. Entries that are not images are dropped.
            var pictures = resourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true).Cast<DictionaryEntry>()
                .Where(e => e.Value is Image).ToDictionary(e => (string)e.Key, e => (Image)e.Value);
            // With a non-empty sort list, only its keys that name an image are shown, in that
            // list's order, and a key listed twice shows twice. Otherwise every image is shown in
            // ordinal-by-default key order.
            IEnumerable<string> keys = sort != null && sort.Count > 0 ? sort.Where(pictures.ContainsKey) : pictures.Keys.OrderBy(k => k);
            foreach (string key in keys)
            {
                _images.Images.Add(key, pictures[key]);
                var item = ListViewImages.Items.Add(showText ? key : string.Empty, key);
                // Only the entry whose key equals currentKey is selected. If no key matches,
                // nothing is selected and GetImage returns null until the user picks one.
                item.Selected = key == currentKey;
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(ListViewImages);
            Controls.Add(ok);
            AcceptButton = ok;
            ListViewImages.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; Close(); };
        }

        /// <summary>The picked image, or null.</summary>
        public Image GetImage()
        {
            // Finds the image through the selected item's ImageKey, which is the resource key it
            // was added under.
            return ListViewImages.SelectedItems.Count == 0 ? null : _images.Images[ListViewImages.SelectedItems[0].ImageKey];
        }
    }
}
