/*
 * Asks the user to pick model curves in Revit and chains several picks into one continuous,
 * ordered path. For each curve it keeps the given elements whose location point lies within the
 * tolerance of the curve. It numbers those elements by how far their projected point is from the
 * curve's start and gives each a display mark and a zero-padded ordering key. Any exception ends
 * the work silently and returns the curves finished so far.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers
{
    public class SortCurvesDataCollector1:
        IValueProvider<List<Element>, List<SortCurvesData>>
    {
        /// <summary>
        /// Supplies the UI document for the pick prompt and the document that DrawCurve draws into.
        /// </summary>
        DocumentContainer _docH = null;
        /// <summary>
        /// The largest allowed distance from an element's location point to its projection on a
        /// curve.
        /// </summary>
        double _tolerance = 0;

        public SortCurvesDataCollector1(DocumentContainer docH, double tolerance)
        {
            _docH = docH;
            _tolerance = tolerance;
        }

        #region Implementation of IValueProvider<out List<Element>,out List<SortCurveData>>

        public List<SortCurvesData> Provide(List<Element> elements)
        {
            List<SortCurvesData> scdList = new List<SortCurvesData>();

            try
            {
                // Null comes back when the picked curves do not form one chain, and the check
                // below treats null like an empty list.
                var scds = CollectCurves();

                if (BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList(scds))
                    return scdList;

                for (int i = 0; i < scds.Count; i++)
                {
                    SortCurvesData scd = scds[i];
                    // Each call replaces the curve's element list, so marks from an earlier run
                    // are not kept.
                    scd.Elements = new List<Config.ElementData>();

                    // Start point of the curve, used to order the elements along it.
                    XYZ startPoint = CurveUtils.GetEndPoint(scd.Curve, 0);

                    // For a positive tolerance, an element with no location point or projection
                    // gets 2 × tolerance and is left out. Sorting uses the straight-line distance
                    // from the start point to the projection. For example, with tolerance 0.5,
                    // elements 0.3 off the curve whose projections lie 4 and 2 from the start are
                    // kept and come out in the order 2, then 4.
                    var ess
                        = elements
                            .Select(item => new
                            {
                                item,
                                lp = item.GetLocationPointPoint()
                            })
                            .Select(a => new
                            {
                                a,
                                pp = scd.Curve.GetPointProjected(a.lp)
                            })
                            .Select(a => new
                            {
                                a,
                                dist
                                    = a.a.lp != null && a.pp != null
                                        ? a.a.lp.DistanceTo(a.pp)
                                        : _tolerance * 2f
                            })
                            .Select(a => new
                            {
                                a,
                                distFromStart
                                    = startPoint != null && a.a.pp != null
                                        ? startPoint.DistanceTo(a.a.pp)
                                        : _tolerance * 2f
                            })
                            .OrderBy(a => a.distFromStart)
                            .Where(a => a.a.dist <= _tolerance)
                            .Select(a => a.a.a.a.item);

                    // Starts at -1 and is raised before use, so the first kept element gets index
                    // 0.
                    int itemIndex = -1;

                    foreach (Element element in ess)
                    {
                        XYZ lp = element.GetLocationPointPoint();
                        XYZ lpp = scd.Curve.GetPointProjected(lp);

                        lp.DrawCurve(_docH.Doc, lpp, true, true);

                        itemIndex++;

                        Config.ElementData ed = new Config.ElementData();
                        ed.Element = element;
                        ed.ElementUID = element.UniqueId;
                        // For curve 1, third element: SMmark "1-2", OrderingMark "0000100002". The
                        // ordering key is zero-padded, so curve 1 index 12 and curve 11 index 2 differ.
                        ed.SMmark = $"{i}-{itemIndex}";
                        ed.OrderingMark = $"{i:00000}{itemIndex:00000}";
                        scd.Elements.Add(ed);
                    }

                    scdList.Add(scd);
                }
            }
            catch (Exception)
            {
            }

            // Also reached after a swallowed exception, and then holds only the curves completed
            // before it.
            return scdList;
        }

        #endregion

        private List<SortCurvesData> CollectCurves()
        {
            // The progress display is hidden so the user can pick curves in the model.
            Ac.ProgressBar.Progress.Hide();

            List<SortCurvesData> scdList = new List<SortCurvesData>();

            try
            {
                // If the selection call returns null, the null-conditional chain leaves the list
                // null, and the check below then skips all work.
                var modelCurveList
                    = _docH.UiDoc.PromptUserToSelectInModelMultiEscape(
                        Autodesk.Revit.UI.Selection.ObjectType.Element,
                        new ModelCurveFilter(),
                        Ac.Mui.Localization.GetString(
                            "messageSelectModelCurveMany"),
                        false, 0, true)
                        ?.Cast<ModelCurve>()
                        ?.ToList();

                if (!BelveTra.Utilities.CollectionUtils
                        .IsNullOrEmptyIList(modelCurveList))
                {
                    if (modelCurveList.Count > 1)
                    {
                        try
                        {
                            var curveList
                                = modelCurveList.Convert();
                            
                            // Builds the chain starting from the first picked curve. If the chain
                            // has fewer curves than were picked, some picked curve is not
                            // connected, so the user is warned and null is returned.
                            curveList
                                = CurvesAnalyzer.FindContourLoopAndReverse(
                                    curveList[0], curveList);

                            if (curveList.Count != modelCurveList.Count)
                            {
                                MessageBoxUtilities.ShowMessage1(
                                    Ac.Mui.Localization.GetString(
                                        "messagePleaseSelectedModelCurvesAreNotContinuous"),
                                    MessageBoxIcon.Warning,
                                    true, false);

                                return null;
                            }

                            foreach (Curve curve in curveList)
                            {
                                // Each ordered curve is matched back to its ModelCurve by
                                // geometric equality within 0.0001, and Find gives null when
                                // nothing matches.
                                scdList.Add(
                                    new SortCurvesData(
                                        modelCurveList.Find(
                                            mc => mc.GeometryCurve.AreEqual(curve, true, 0.0001)),
                                    curve));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // A single picked curve is not chained and is stored with null as the
                        // second argument.
                        scdList.Add(new SortCurvesData(modelCurveList[0], null));
                    }
                }
            }
            catch (Exception)
            {
            }

            // Shows the progress display again after the selection is done.
            Ac.ProgressBar.Progress.Show(false);

            return scdList;
        }
    }
}
