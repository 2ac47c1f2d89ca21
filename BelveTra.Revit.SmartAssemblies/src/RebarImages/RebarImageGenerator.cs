using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Utilities.AppDomainUtils;
using RevitRebar = Autodesk.Revit.DB.Structure.Rebar;

namespace BelveTra.Revit.SmartAssemblies.RebarImages
{
    /// <summary>
    /// Draws the shape of a rebar (its centre line, in the bar's own plane) into a PNG named after
    /// the rebar's id, in the tool's "RebarImages" folder: for the selected rebars, for the rebars of
    /// the selected hosts, or for every rebar of the project.
    /// </summary>
    public static class RebarImageGenerator
    {
        public const int ImageSize = 256;
        public const int Margin = 16;

        public static Result GenerateSelected(UIDocument uiDoc)
        {
            var ids = uiDoc.Selection.GetElementIds();
            return Generate(ids.Select(uiDoc.Document.GetElement).OfType<RevitRebar>());
        }

        public static Result GenerateForSelectedHosts(UIDocument uiDoc)
        {
            var hostIds = new HashSet<ElementId>(uiDoc.Selection.GetElementIds());
            return Generate(AllRebars(uiDoc.Document).Where(r => hostIds.Contains(r.GetHostId())));
        }

        public static Result GenerateForProject(Document doc)
        {
            return Generate(AllRebars(doc));
        }

        private static IEnumerable<RevitRebar> AllRebars(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(RevitRebar)).Cast<RevitRebar>();
        }

        /// <summary>
        /// Writes one image a rebar and tells the user how many were written and where; with no
        /// rebar the command is cancelled.
        /// </summary>
        private static Result Generate(IEnumerable<RevitRebar> rebars)
        {
            var list = rebars.ToList();
            string title = Core.Core.TransactionGroupName;
            if (list.Count == 0)
            {
                TaskDialog.Show(title, Ac.Mui.Localization.GetString("messageNoRebarsFound", "No rebars found."));
                return Result.Cancelled;
            }
            string folder = ApplicationData.GetApplicationDataAndToolFolder("RebarImages", true);
            foreach (var rebar in list)
                WriteImage(rebar, folder);
            TaskDialog.Show(title, list.Count + " " + Ac.Mui.Localization.GetString("messageRebarImagesWritten", "rebar images written to") + " " + folder);
            return Result.Succeeded;
        }

        /// <summary>
        /// The centre line is projected on the plane of its first two non-parallel segments (any
        /// plane through a straight bar) and fitted into the image, keeping its proportions.
        /// </summary>
        public static string WriteImage(RevitRebar rebar, string folder)
        {
            var curves = rebar.GetCenterlineCurves(false, false, false, Autodesk.Revit.DB.Structure.MultiplanarOption.IncludeOnlyPlanarCurves, 0);
            var points = curves.SelectMany(c => c.Tessellate()).ToList();
            XYZ u = (curves[0].GetEndPoint(1) - curves[0].GetEndPoint(0)).Normalize();
            XYZ normal = curves.Select(c => u.CrossProduct(c.GetEndPoint(1) - c.GetEndPoint(0))).FirstOrDefault(n => n.GetLength() > 1e-9);
            if (normal == null)
                normal = u.CrossProduct(Math.Abs(u.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX);
            XYZ v = normal.Normalize().CrossProduct(u);

            var flat = points.Select(p => new PointF((float)p.DotProduct(u), (float)p.DotProduct(v))).ToList();
            float minX = flat.Min(p => p.X), minY = flat.Min(p => p.Y);
            float extent = Math.Max(Math.Max(flat.Max(p => p.X) - minX, flat.Max(p => p.Y) - minY), 1e-6f);
            float scale = (ImageSize - 2 * Margin) / extent;

            string file = Path.Combine(folder, rebar.Id.IntegerValue + ".png");
            using (var bitmap = new Bitmap(ImageSize, ImageSize))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(System.Drawing.Color.Black, 3))
            {
                graphics.Clear(System.Drawing.Color.White);
                // Image rows grow downwards, so v is flipped.
                var pixels = flat.Select(p => new PointF(Margin + (p.X - minX) * scale, ImageSize - Margin - (p.Y - minY) * scale)).ToArray();
                graphics.DrawLines(pen, pixels);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }
    }
}
