/*
 * Splits a Revit analysis polyloop into line segments and separates the segment run at the top of
 * the loop from the rest. GetLines joins each point to the next and adds a closing line from the
 * last point back to the first. GetPolyloopData groups those lines into runs, sorts every endpoint
 * by height, and returns the run holding the highest endpoint as UpperCurves and every other line
 * as OtherCurves. GetPerimeter sums the same closed-loop distances straight from the points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    public class PolyLoopUtils
    {
        public class PolyloopData
        {
            public List<CurveData> UpperCurves;
            public List<CurveData> OtherCurves;
        }

        public class PolyloopCombinedLinesArray
        {
            public List<PolyloopCombinedLine> CombinedLines;

            /// <summary>
            /// Returns the first group holding a line with this index, or null if none does;
            /// GetPolyloopData puts each index in exactly one group.
            /// </summary>
            public PolyloopCombinedLine GetCombinedLine(int index)
            {
                foreach (var combinedLine in CombinedLines)
                foreach (var line in combinedLine.PolyloopLines)
                    if (line.Index == index)
                        return combinedLine;

                return null;
            }
        }

        public class PolyloopCombinedLine
        {
            public List<PolyloopLine> PolyloopLines;
        }

        public class PolyloopLine
        {
            public int Index;
            public Autodesk.Revit.DB.Line Line;

            public PolyloopLine(int Index, Autodesk.Revit.DB.Line Line)
            {
                this.Index = Index;
                this.Line = Line;
            }
        }

        public static PolyloopData GetPolyloopData(Application app, Autodesk.Revit.DB.Analysis.Polyloop polyloop)
        {
            PolyloopData gRes = new PolyloopData() { UpperCurves = new List<CurveData>(), OtherCurves = new List<CurveData>() };

            List<Line> lstLines = GetLines(app, polyloop);
            PolyloopCombinedLinesArray combinedLinesArray = new PolyloopCombinedLinesArray();
            combinedLinesArray.CombinedLines = new List<PolyloopCombinedLine>();

            // True while the current group is a run of lines of length 1 or less. A long line
            // resets it, so the next short line opens a new group instead of joining the long
            // line's group.
            bool isShortSegFoundWithBigSeg = false;
            PolyloopCombinedLine combinedLine = null;
            for (int j = 0; j < lstLines.Count; j++)
            {
                Line line = lstLines[j];
                // Each line longer than 1 gets a group of its own, and consecutive shorter lines
                // share one group. For example, lengths [5, 0.5, 0.3, 4, 0.2] give groups {0},
                // {1,2}, {3}, {4}; the last and first lines are never merged across the wrap.
                if (line.Length > 1)
                {
                    combinedLine = new PolyloopCombinedLine() { PolyloopLines = new List<PolyloopLine>() };
                    combinedLinesArray.CombinedLines.Add(combinedLine);

                    PolyloopLine polyloopLine = new PolyloopLine(j, line);
                    combinedLine.PolyloopLines.Add(polyloopLine);
                    isShortSegFoundWithBigSeg = false;
                }
                else
                {
                    if (isShortSegFoundWithBigSeg)
                    {
                        PolyloopLine polyloopLine = new PolyloopLine(j, line);
                        combinedLine.PolyloopLines.Add(polyloopLine);
                    }
                    else
                    {
                        combinedLine = new PolyloopCombinedLine() {PolyloopLines = new List<PolyloopLine>()};
                        combinedLinesArray.CombinedLines.Add(combinedLine);
                    
                        PolyloopLine polyloopLine = new PolyloopLine(j, line);
                        combinedLine.PolyloopLines.Add(polyloopLine);
                        isShortSegFoundWithBigSeg = true;
                    }
                }
            }

            // Adds one entry per endpoint, so every vertex height takes part in the sort below.
            List<CurveData> lst = new List<CurveData>();
            for (int i = 0; i < lstLines.Count; i++)
            {
                CurveData curveData = new CurveData(i, LineUtils.GetEndPoint(lstLines[i], 0), lstLines[i]);
                lst.Add(curveData);

                CurveData curveData1 = new CurveData(i, LineUtils.GetEndPoint(lstLines[i], 1), lstLines[i]);
                lst.Add(curveData1);
            }

            // Z is rounded to 5 places and converted to decimal so nearly equal heights tie. Ties
            // then go to the line with the smaller vertical extent, which favours level lines, and
            // then to the lower index.
            var lstWithHoles = (from item in lst
                    let p = item.Point
                    let curve = item.Curve
                    let p0 = CurveUtils.GetEndPoint(curve, 0)
                    let p1 = CurveUtils.GetEndPoint(curve, 1)
                    let distance = p0.DistanceTo(p1)
                    let distanceZ = Math.Abs(p0.Z - p1.Z)
                    let z = Convert.ToDecimal(Math.Round(p.Z, 5))
                    orderby z descending, distanceZ, item.Index
                    select new { item.Index, z, distanceZ, distance, p, item })
                .ToList();

            // The line owning the highest endpoint picks the group, so a whole run of short
            // segments at the top becomes the upper curves together.
            PolyloopCombinedLine combinedLine00 = combinedLinesArray.GetCombinedLine(lstWithHoles[0].Index);            
            for (int k = 0; k < combinedLine00.PolyloopLines.Count; k++)
            {
                PolyloopLine polylinesLine = combinedLine00.PolyloopLines[k];
                gRes.UpperCurves.Add(new CurveData(polylinesLine.Index, null, lstLines[polylinesLine.Index]));
            }

            for (int i = 0; i < lstLines.Count; i++)
            {
                CurveData curveData = new CurveData(i, null, lstLines[i]);
                {
                    // Uses CurveDataIndexComparer to test membership, so OtherCurves receives only
                    // lines not already taken into UpperCurves.
                    if (!gRes.UpperCurves.Contains(curveData, new CurveDataIndexComparer()))
                        gRes.OtherCurves.Add(curveData);
                }
            }
            return gRes;
        }

        /// <summary>
        /// Yields as many lines as there are points, the last one closing the loop back to the
        /// first point.
        /// </summary>
        public static List<Line> GetLines(Application app, Autodesk.Revit.DB.Analysis.Polyloop polyloop)
        {
            List<Line> lstLines = new List<Line>();
            List<XYZ> lstPoints = polyloop.GetPoints().ToList();
            for (int i = 0; i < lstPoints.Count - 1; i++)
            {
                Autodesk.Revit.DB.Line line = LineUtils.NewLineBound(lstPoints[i], lstPoints[i + 1]);
                lstLines.Add(line);
            }

            Autodesk.Revit.DB.Line line00 = LineUtils.NewLineBound(lstPoints[lstPoints.Count - 1], lstPoints[0]);
            lstLines.Add(line00);
            return lstLines;
        }

        /// <summary>
        /// Walks the same closed loop as GetLines without building lines; for example, a square
        /// with side 2 gives 8.
        /// </summary>
        public static double GetPerimeter(Autodesk.Revit.DB.Analysis.Polyloop polyloop)
        {
            double distance = 0;
            List<XYZ> lstPoints = polyloop.GetPoints().ToList();
            for (int i = 0; i < lstPoints.Count - 1; i++)
                distance += lstPoints[i].DistanceTo(lstPoints[i + 1]);

            distance += lstPoints[lstPoints.Count - 1].DistanceTo(lstPoints[0]);
            return distance;
        }
    }
}
