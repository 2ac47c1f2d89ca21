/*
 * Holds a set of XYZ points, two vectors and an optional list of tessellated points, along with W,
 * H and Depth values. AllPoints gathers some of these points into a fresh list. CreateOffseted
 * maps the geometry through a Revit Transform into a new instance. Draw renders a subset of the
 * points through DrawUtils. AllPoints and CreateOffseted treat every point and vector as optional
 * and skip any that is null.
 */
namespace BelveTra.GeometryAnalyzer.Models
{
    using BelveTra.Geometry;
    using BelveTra.Utilities;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    public class BoundaryPoints
    {
        public double W { get; set; }

        public double H { get; set; }

        public double Depth { get; set; }

        public XYZ BLP { get; set; }

        public XYZ BCP { get; set; }

        public XYZ BRP { get; set; }

        public XYZ TLP { get; set; }

        public XYZ TCP { get; set; }

        public XYZ TRP { get; set; }

        public XYZ C { get; set; }

        public XYZ LeftToRightV { get; set; }

        public XYZ BottomToTop { get; set; }

        public List<XYZ> TessalatedPoints { get; set; }

        /// <summary>
        /// Built anew on each read, so adding to the returned list changes nothing here. The order
        /// is the tessellated points first, then BLP, BRP, TLP and TRP. BCP, TCP and C are never
        /// included. With nothing set it returns an empty list, not null.
        /// </summary>
        public List<XYZ> AllPoints
        {
            get
            {
                List<XYZ> pL = new List<XYZ>();
                if (!TessalatedPoints.IsNullOrEmptyIList())
                {
                    pL.AddRange(TessalatedPoints);
                }

                if (BLP != null)
                {
                    pL.Add(BLP);
                }

                if (BRP != null)
                {
                    pL.Add(BRP);
                }

                if (TLP != null)
                {
                    pL.Add(TLP);
                }

                if (TRP != null)
                {
                    pL.Add(TRP);
                }

                return pL;
            }
        }

        /// <summary>
        /// Points go through OfPoint, which applies the transform's translation, while the two
        /// vectors go through OfVector, which ignores it, so they are turned but not shifted. W and
        /// H are copied unchanged and null members stay null. An empty TessalatedPoints on the
        /// source leaves the copy's list null rather than empty.
        /// </summary>
        public BoundaryPoints CreateOffseted(Transform tr)
        {
            BoundaryPoints bp = new BoundaryPoints();
            bp.W = W;
            bp.H = H;
            if (BLP != null)
            {
                bp.BLP = tr.OfPoint(BLP);
            }

            if (BCP != null)
            {
                bp.BCP = tr.OfPoint(BCP);
            }

            if (BRP != null)
            {
                bp.BRP = tr.OfPoint(BRP);
            }

            if (TLP != null)
            {
                bp.TLP = tr.OfPoint(TLP);
            }

            if (TCP != null)
            {
                bp.TCP = tr.OfPoint(TCP);
            }

            if (TRP != null)
            {
                bp.TRP = tr.OfPoint(TRP);
            }

            if (C != null)
            {
                bp.C = tr.OfPoint(C);
            }

            if (LeftToRightV != null)
            {
                bp.LeftToRightV = tr.OfVector(LeftToRightV);
            }

            if (BottomToTop != null)
            {
                bp.BottomToTop = tr.OfVector(BottomToTop);
            }

            if (!TessalatedPoints.IsNullOrEmptyIList())
            {
                bp.TessalatedPoints = new List<XYZ>();
                TessalatedPoints.ForEach(p => bp.TessalatedPoints.Add(tr.OfPoint(p)));
            }

            return bp;
        }

        /// <summary>
        /// When tessellated points exist it draws BLP, BRP, BCP and TCP as points, but not the
        /// tessellated points themselves. Otherwise it draws BLP, TLP, BRP and TRP as points, plus
        /// two lines that start at BLP and run to BRP and to TLP.
        /// </summary>
        public void Draw(Document doc)
        {
            if (!TessalatedPoints.IsNullOrEmptyIList())
            {
                DrawUtils.DrawPoint(doc, BLP);
                DrawUtils.DrawPoint(doc, BRP);
                DrawUtils.DrawPoint(doc, BCP);
                DrawUtils.DrawPoint(doc, TCP);
            }
            else
            {
                DrawUtils.DrawPoint(doc, BLP);
                DrawUtils.DrawPoint(doc, TLP);
                DrawUtils.DrawPoint(doc, BRP);
                DrawUtils.DrawPoint(doc, TRP);

                DrawUtils.DrawLine(doc, BLP, BRP);
                DrawUtils.DrawLine(doc, BLP, TLP);
            }
        }
    }
}
