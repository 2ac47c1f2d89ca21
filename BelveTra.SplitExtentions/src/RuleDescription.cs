/*
 * Pairs an image with a text description. Both are set once in the constructor and are read-only
 * outside the class.
 */
using System.Windows.Media.Imaging;

namespace BelveTra.SplitExtentions
{
    public class RuleDescription
    {
        public BitmapImage Image { get; private set; }
        public string Description { get; private set; }

        public RuleDescription(BitmapImage image, string description)
        {
            Image = image;
            Description = description;
        }
    }
}
