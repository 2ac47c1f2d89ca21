// Stand-in for WPF's PresentationCore under Mono (see PresentationCore.csproj): bitmap images made
// from a GDI bitmap, a stream or a URI (a pack URI read from the assembly's WPF resources). They keep the picture as a System.Drawing bitmap and report its size.
using System;
using System.Drawing;
using System.IO;

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { Default, OnDemand, OnLoad, None }

    public class BitmapSizeOptions
    {
        public static BitmapSizeOptions FromEmptyOptions() => new BitmapSizeOptions();
        public static BitmapSizeOptions FromWidthAndHeight(int pixelWidth, int pixelHeight) => new BitmapSizeOptions();
    }

    public class BitmapSource : ImageSource
    {
        internal Bitmap Bitmap { get; set; }
        public int PixelWidth => Bitmap.Width;
        public int PixelHeight => Bitmap.Height;
        public bool IsFrozen { get; private set; }
        public void Freeze() => IsFrozen = true;
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapCacheOption CacheOption { get; set; }
        public Stream StreamSource { get; set; }
        public void BeginInit() { }
        public void EndInit() => Bitmap = new Bitmap(Image.FromStream(StreamSource));

        public BitmapImage() { }

        /// <summary>
        /// A pack URI (pack://application:,,,/Assembly;component/path) is read from the assembly's
        /// compiled WPF resources (Assembly.g.resources, keys in lower case); other URIs as files.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            string text = uriSource.OriginalString;
            int component = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component < 0)
            {
                StreamSource = File.OpenRead(uriSource.IsAbsoluteUri ? uriSource.LocalPath : text);
            }
            else
            {
                string assemblyName = text.Substring(0, component);
                assemblyName = assemblyName.Substring(assemblyName.LastIndexOf('/') + 1);
                var assembly = System.Reflection.Assembly.Load(assemblyName);
                using (var resources = new System.Resources.ResourceSet(assembly.GetManifestResourceStream(assemblyName + ".g.resources")))
                    StreamSource = (Stream)resources.GetObject(text.Substring(component + ";component/".Length).ToLowerInvariant());
            }
            EndInit();
        }
    }
}

namespace System.Windows.Interop
{
    public static class Imaging
    {
        public static Media.Imaging.BitmapSource CreateBitmapSourceFromHBitmap(IntPtr bitmap, IntPtr palette, Int32Rect sourceRect, Media.Imaging.BitmapSizeOptions sizeOptions)
            => new Media.Imaging.BitmapSource { Bitmap = Image.FromHbitmap(bitmap) };
    }
}
