// Stand-in for HelixToolkit.Wpf (3D helpers over WPF 3D): materials from images and the triangulation
// of a simple polygon by cutting ears.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MaterialHelper
    {
        /// <summary>A diffuse material painted with the image; a gray one when the image cannot be read.</summary>
        public static Material CreateImageMaterial(string path, double opacity)
        {
            Brush brush;
            try
            {
                brush = new ImageBrush(new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute))) { Opacity = opacity };
            }
            catch
            {
                brush = new SolidColorBrush(Colors.Gray) { Opacity = opacity };
            }
            return new DiffuseMaterial(brush);
        }
    }

    public static class CuttingEarsTriangulator
    {
        /// <summary>
        /// Triangle indices (three per triangle) into the points of a simple polygon, or null when it
        /// has fewer than three points or cannot be cut into ears.
        /// </summary>
        public static Int32Collection Triangulate(IList<Point> contour)
        {
            int n = contour?.Count ?? 0;
            if (n < 3) return null;
            var v = new List<int>();
            double area = 0;
            for (int p = n - 1, q = 0; q < n; p = q++) area += contour[p].X * contour[q].Y - contour[q].X * contour[p].Y;
            for (int i = 0; i < n; i++) v.Add(area > 0 ? i : n - 1 - i);
            var result = new Int32Collection();
            int guard = 2 * v.Count;
            for (int i = v.Count - 1; v.Count > 2;)
            {
                if (guard-- <= 0) return null;
                int u = i >= v.Count ? 0 : i;
                i = u + 1 >= v.Count ? 0 : u + 1;
                int w = i + 1 >= v.Count ? 0 : i + 1;
                if (!IsEar(contour, v, u, i, w)) continue;
                result.Add(v[u]); result.Add(v[i]); result.Add(v[w]);
                v.RemoveAt(i);
                guard = 2 * v.Count;
            }
            return result;
        }

        private static bool IsEar(IList<Point> c, List<int> v, int u, int i, int w)
        {
            Point a = c[v[u]], b = c[v[i]], d = c[v[w]];
            if ((b.X - a.X) * (d.Y - a.Y) - (b.Y - a.Y) * (d.X - a.X) <= 1e-12) return false;
            for (int k = 0; k < v.Count; k++)
            {
                if (k == u || k == i || k == w) continue;
                if (Inside(a, b, d, c[v[k]])) return false;
            }
            return true;
        }

        private static bool Inside(Point a, Point b, Point c, Point p)
        {
            double c1 = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
            double c2 = (c.X - b.X) * (p.Y - b.Y) - (c.Y - b.Y) * (p.X - b.X);
            double c3 = (a.X - c.X) * (p.Y - c.Y) - (a.Y - c.Y) * (p.X - c.X);
            return c1 >= 0 && c2 >= 0 && c3 >= 0;
        }
    }
}
