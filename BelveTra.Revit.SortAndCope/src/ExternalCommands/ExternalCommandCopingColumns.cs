/*
 * Applies coping between structural beams and structural columns in the active Revit document,
 * starting from the user's current selection. MakeCoping starts from selected columns and
 * MakeCoping2Columns from selected beams. Each one checks the selection, asks for a coping
 * distance in GetCopingDistanceForm, and remembers that distance in the registry between runs.
 * Both then call overloads that find elements whose bounding boxes touch, intersect the column
 * axis with the beam's location line, extend the matching beam end, add the coping and set the
 * coping distance. A failure on one beam or column is swallowed so that the rest are still
 * processed.
 */
#region Namespaces
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using BelveTra.Revit.UnitUtilities;
using System.Collections.Generic;
using System.Windows.Forms;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Revit.SortAndCope.Forms;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.Revit.SortAndCope.Properties;
using BelveTra.Revit.SortAndCope.Core;
#endregion

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    /// <summary>
    /// Works against the document that is active when the command object is constructed, so create
    /// a new instance for each command run rather than reusing one across documents.
    /// </summary>
    public class ExternalCommandCopingColumns
    {
        private UIApplication _uiApp;

        private Document _document;

        public enum CutTypeEnum
        {
            Column = 1,
            Undefined = 0
        }

        /// <summary>
        /// Public switch initialised to Undefined; no method below reads it.
        /// </summary>
        public CutTypeEnum CutType = CutTypeEnum.Undefined;



        public ExternalCommandCopingColumns(UIApplication uiApp)
        {
            _uiApp = uiApp;
            // The document is captured once here, but the methods below re-read
            // _uiApp.ActiveUIDocument.Document themselves.
            _document = uiApp.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Column-driven entry point: Cancelled for an invalid or empty selection or a dismissed
        /// dialog, otherwise Succeeded. It starts no transaction itself, and Revit only accepts the
        /// model edits made by MakeCoping(list, distance) inside an open one, so the caller must
        /// already have one open.
        /// </summary>
        public Result MakeCoping()
        {
            Result res = Result.Succeeded;


            //* copingDistanceTo  */

            Dictionary<string, Object> eprams = new Dictionary<string, Object>();
            List<FamilyInstance> SelectedColumns = new List<FamilyInstance>();
            int columnCategoryId = ((int)BuiltInCategory.OST_StructuralColumns);

            // The whole selection is validated before anything is changed.
            List<Element> selek = BelveTra.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);

            //check selection
            foreach (Element e in selek)
            {
                // An element counts only if it is a FamilyInstance in the structural columns
                // category; anything else fails the check.
                bool SelOK = false;

                if (e is FamilyInstance)
                {
                    if (e.Category.Id.IntegerValue == columnCategoryId)
                    {
                        SelectedColumns.Add(e as FamilyInstance);
                        SelOK = true;
                    }
                }

                // A single non-column element cancels the whole command, so a mixed selection of
                // three columns and one wall changes nothing.
                if (!SelOK)
                {
                    UtilitiesSortCope.ShowMessage("message004", Core.Core.FormProgressTitle);
                    return Result.Cancelled;
                }
            }

            // Reached with an empty list only when nothing was selected, because any wrong element
            // has already returned.
            if (SelectedColumns.Count > 0)
            {
                //dialogbox
                eprams["CopingDistanceTo"] = System.Convert.ToDouble(BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")).Document_Length_DUT_FromApi(_uiApp.ActiveUIDocument.Document);

                // The stored value, default "0", is turned into document units with
                // Document_Length_DUT_FromApi so the form shows it in the user's units. The
                // dictionary is passed in and the edited version is read back from frm.m_params.
                GetCopingDistanceForm frm = new GetCopingDistanceForm(_uiApp.ActiveUIDocument.Document, ref eprams);
                frm.ShowDialog();

                eprams = frm.m_params;

                // The result of ShowDialog is checked only after m_params has been copied, so
                // closing the form without OK discards the edited value and changes nothing.
                if (frm.DialogResult != DialogResult.OK)
                {
                    return Result.Cancelled;
                }

                frm = null;


                //convert mm to fit
                eprams["CopingDistanceTo"] = System.Convert.ToDouble(eprams["CopingDistanceTo"]).Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
                // The value saved is the converted API value, which is why the next run passes it
                // through Document_Length_DUT_FromApi again before showing it.
                BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", System.Convert.ToString(eprams["CopingDistanceTo"]));

                //make coping                
                MakeCoping(SelectedColumns, (double)eprams["CopingDistanceTo"]);
            }
            else
            {
                // Shown only when the selection was empty.
                UtilitiesSortCope.ShowMessage("message003", Core.Core.FormProgressTitle);
                return Result.Cancelled;
            }

            // Always Succeeded here, since every failure path above returns Cancelled directly.
            return res;
        }

        /// <summary>
        /// Beam-driven entry point that copes each selected beam against the columns it meets. It
        /// owns its transaction: the transaction is started after the selection check and is
        /// committed only if it is still in the Started state at the end.
        /// </summary>
        public Result MakeCoping2Columns(bool useCut = false)
        {
            Result res = Result.Succeeded;
            if (_uiApp != null)
            {
                // The transaction name comes from the localized string "commandCope2Columns".
                Transaction transaction = new Transaction(_uiApp.ActiveUIDocument.Document, Ac.Mui.Localization.GetString("commandCope2Columns"));

                try
                {
                    //* copingDistanceTo  */
                    useCut = false;
                    Dictionary<string, object> eprams = new Dictionary<string, object>();
                    List<FamilyInstance> SelectedBeams = new List<FamilyInstance>();
                    int framingCategoryId = ((int)BuiltInCategory.OST_StructuralFraming);

                    // Same all-or-nothing check as MakeCoping, but here every element must be a
                    // FamilyInstance in the structural framing category.
                    List<Element> selek = BelveTra.ElementUtils.SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);

                    //check selection
                    foreach (Element e in selek)
                    {
                        bool SelOK = false;

                        if (e is FamilyInstance)
                        {
                            if (e.Category.Id.IntegerValue == framingCategoryId)
                            {
                                SelectedBeams.Add(e as FamilyInstance);
                                SelOK = true;
                            }
                        }

                        if (!SelOK)
                        {
                            //het moet een balk zijn
                            UtilitiesSortCope.ShowMessage("message009", Core.Core.FormProgressTitle);
                            return Result.Cancelled;
                        }
                    }

                    if (SelectedBeams.Count > 0)
                    {
                        try
                        {
                            // An exception from Start is ignored, so work continues even if the
                            // transaction did not start.
                            transaction.Start();
                        }
                        catch
                        {

                        }

                        //dialogbox
                        if (!useCut)
                        {
                            eprams["CopingDistanceTo"] = System.Convert.ToDouble(BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")).Document_Length_DUT_FromApi(_uiApp.ActiveUIDocument.Document);

                            GetCopingDistanceForm frm = new GetCopingDistanceForm(_uiApp.ActiveUIDocument.Document, ref eprams);
                            frm.ShowDialog();

                            eprams = frm.m_params;

                            if (frm.DialogResult != DialogResult.OK)
                            {
                                // On a cancelled dialog, the transaction that was already started
                                // is rolled back before returning, so nothing in the model
                                // changes.
                                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                                {
                                    transaction.RollBack();
                                }
                                return Result.Cancelled;
                            }

                            frm = null;

                            //convert mm to fit
                            eprams["CopingDistanceTo"] = System.Convert.ToDouble(eprams["CopingDistanceTo"]).Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
                            // Saved under the same registry key as the column command, so both
                            // commands share one remembered coping distance.
                            BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", System.Convert.ToString(eprams["CopingDistanceTo"]));
                            //make coping                
                            MakeCopingBeam(SelectedBeams, (double)eprams["CopingDistanceTo"], false);
                        }
                        else
                        {
                            MakeCopingBeam(SelectedBeams, 0.0, useCut);
                        }

                        try
                        {
                            // Commit runs only while the status is Started, so a transaction that
                            // never started or has already ended is left alone.
                            if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                            {
                                transaction.Commit();
                            }
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        //geen balk geselecteerd
                        UtilitiesSortCope.ShowMessage("message006", Core.Core.FormProgressTitle);
                        return Result.Cancelled;
                    }
                }
                catch
                {
                    // Any exception in the body rolls back a started transaction, but the method
                    // still returns the initial Succeeded value.
                    if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                }
            }

            return res;
        }
        #region Methods
        /// <summary>
        /// Copes each column in turn. Beams are found again for every column, so a beam touching
        /// two columns can have both of its ends adjusted.
        /// </summary>
        public void MakeCoping(List<FamilyInstance> selectedColumns, double copingDistance)
        {
            foreach (FamilyInstance column in selectedColumns)
            {
                MakeCoping(column, copingDistance);
            }
        }

        /// <summary>
        /// Copes every straight beam that ends on this column's axis. For each one it extends the
        /// end at the column by a delta from Core.CalculateDelta, adds the coping, and sets the
        /// coping distance in API units.
        /// </summary>
        public void MakeCoping(FamilyInstance column, double copingDistance)
        {
            FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);

            /* filter beams that intersect column */
            BoundingBoxXYZ boundingColumn = column.get_BoundingBox(null);
            Outline coloutline = null;
            if (boundingColumn != null)
            {
                coloutline = new Outline(boundingColumn.Min, boundingColumn.Max);

                // Candidates are limited to framing whose bounding box meets the column's box,
                // widened by a tolerance of 1.0 internal length units.
                BoundingBoxIntersectsFilter intersFilter = new BoundingBoxIntersectsFilter(coloutline, 1.0);
                collector = collector.WherePasses(intersFilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }
            else
            {
                // Without a bounding box, every structural framing instance in the document
                // becomes a candidate.
                collector = collector.OfClass(typeof(FamilyInstance)).
                                    OfCategory(BuiltInCategory.OST_StructuralFraming);
            }

            IList<Element> nearbyBeams = collector.ToElements();


            /************************************/
            /* get column line along */
            Line lColumn = null;

            // A point-based column gets a vertical axis from its location point up to the top of
            // its bounding box. A column without a location point uses its location curve, but
            // only if that curve is a Line.
            XYZ pt = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(column);

            if (pt != null)
            {
                // Unlike GetColumnLine, this does not fall back to Min.Z, so the axis depends on
                // the location point lying below the top of the bounding box.
                XYZ p2 = new XYZ(pt.X, pt.Y, boundingColumn.Max.Z);

                lColumn = BelveTra.Geometry.LineUtils.NewLineBound(pt, p2);
            }
            else
            {
                lColumn = BelveTra.Geometry.LocationUtils.GetLocationCurveCurve(column) as Line;
            }

            // If the column has no line axis, nothing is coped for it.
            if (lColumn == null)
            {
                return;
            }

            /************************************/
            XYZ lcolStart = null;
            XYZ lcolEnd = null;
            // Half of the column's B dimension, passed to CalculateDelta as the distance from the
            // axis to the column face.
            double widthColumn = (BelveTra.ElementUtils.BeamUtils.GetBeamB(column) / 2);

            lcolStart = lColumn.GetEndPoint(0);
            lcolEnd = lColumn.GetEndPoint(1);
            foreach (FamilyInstance myBm in nearbyBeams)
            {
                try
                {
                    // Framing elements that Core.isBeam rejects are skipped.
                    if (!Core.Core.isBeam(myBm))
                        continue;
                    /* Beam */

                    if (myBm.Location is LocationCurve)
                    {
                        LocationCurve lcBm = (myBm.Location as LocationCurve);
                        if (lcBm.Curve is Line)
                        {
                            Line lBm = lcBm.Curve as Line;

                            // Only beams whose location line overlaps the column axis go on to the
                            // end-matching step.
                            SetComparisonResult res = lColumn.Intersect(lBm);
                            if (res == SetComparisonResult.Overlap)
                            {
                                // calcul nb de centimetre en trop ou mouquant
                                double delta = Core.Core.CalculateDelta(lColumn, lBm, widthColumn, myBm);

                                // positive = end lccolStart else lcolEnd
                                if (Math.Abs(lColumn.Project(lBm.GetEndPoint(0)).Distance) < 0.001)
                                {
                                    // The end to extend is the one lying within 0.001 of the
                                    // column axis. For example, with the axis at x=0, y=0 from z=0
                                    // to z=4 and a beam from (0,0,3) to (5,0,3), end 0 is at
                                    // distance 0, so the start is extended by delta. A beam that
                                    // runs through the column with neither end on the axis reaches
                                    // the continue below and is left unchanged.
                                    SortCopeUtilities.SetStartExtension(myBm, delta);
                                }
                                else if (Math.Abs(lColumn.Project(lBm.GetEndPoint(1)).Distance) < 0.001)
                                {
                                    SortCopeUtilities.SetEndExtension(myBm, delta);
                                }
                                else
                                {
                                    continue;
                                }


                                // The coping is added only after the length has been adjusted, and
                                // only for beams whose end matched.
                                myBm.AddCoping(column);


                                // The coping distance parameter is set only if the beam has one,
                                // using the value already converted to API units.
                                Parameter ParamCopingDistance = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(myBm, BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                                if (ParamCopingDistance != null) { ParamCopingDistance.Set(copingDistance); } //allow force coping distance when coping beam
                            }
                        }
                    }


                }
                catch (Exception)
                {
                    // nada
                }
            }
        }

        /// <summary>
        /// Passes each selected beam to the single-beam overload. Both branches call the same
        /// overload, with useCut false in the first and true in the second.
        /// </summary>
        public void MakeCopingBeam(List<FamilyInstance> selectedBeams, double copingDistance, bool useCut = false)
        {
            foreach (FamilyInstance beam in selectedBeams)
            {
                if (!useCut)
                {
                    MakeCopingBeam(beam, copingDistance);
                }
                else
                {
                    MakeCopingBeam(beam, copingDistance, useCut);
                }
            }

        }
        /// <summary>
        /// Handles one beam against every structural column whose bounding box meets it. Without
        /// useCut, it adjusts the beam end at each column and adds coping, as
        /// MakeCoping(FamilyInstance, double) does from the column side. With useCut, it adds a
        /// solid-solid cut instead.
        /// </summary>
        public void MakeCopingBeam(FamilyInstance beam, double copingDistance, bool useCut=false)
        {
            FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);

            /* filter columns that intersect beam */
            Line lbeam = null;
            // Only beams with a straight location line are handled; a curved beam or one without a
            // location curve returns with no change.
            if (beam.Location is LocationCurve)
            {
                LocationCurve lcb = (beam.Location as LocationCurve);
                if (lcb.Curve is Line)
                {
                    lbeam = lcb.Curve as Line;
                }
            }


            if (lbeam == null)
            {
                return;
            }
            BoundingBoxXYZ boundingBeam = beam.get_BoundingBox(null);
            Outline beamoutline = null;
            // Candidate columns are found with the same 1.0-tolerance bounding-box test used for
            // beams, and every structural column is a candidate when the beam has no box.
            if (boundingBeam != null)
            {
                beamoutline = new Outline(boundingBeam.Min, boundingBeam.Max);

                BoundingBoxIntersectsFilter intersFilter = new BoundingBoxIntersectsFilter(beamoutline, 1.0);
                collector = collector.WherePasses(intersFilter).OfCategory(BuiltInCategory.OST_StructuralColumns);
            }
            else
            {
                collector = collector.OfClass(typeof(FamilyInstance)).
                                    OfCategory(BuiltInCategory.OST_StructuralColumns);
            }

            IList<Element> nearbyColumns = collector.ToElements();
            foreach (FamilyInstance myColumn in nearbyColumns)
            {
                try
                {
                    // Columns that Core.isStructuralColumn rejects, or that have no line axis, are
                    // skipped.
                    if (!Core.Core.isStructuralColumn(myColumn))
                        continue;
                    /* get column line along */
                    Line lColumn = GetColumnLine(myColumn);
                    if (lColumn == null)
                        continue;


                    SetComparisonResult res = lColumn.Intersect(lbeam);
                    if (res == SetComparisonResult.Overlap)
                    {
                        if (!useCut)
                        {
                            XYZ lcolStart = null;
                            XYZ lcolEnd = null;
                            lcolStart = lColumn.GetEndPoint(0);
                            lcolEnd = lColumn.GetEndPoint(1);
                            // The width is taken from the column being tested, while the extension
                            // is applied to the selected beam. A beam framing between two columns
                            // is therefore extended at its start for one column and at its end for
                            // the other.
                            double widthColumn = (BelveTra.ElementUtils.BeamUtils.GetBeamB(myColumn) / 2);
                            // calcul nb de centimetre en trop ou mouquant
                            double delta = Core.Core.CalculateDelta(lColumn, lbeam, widthColumn, beam);


                            // positive = end lccolStart else lcolEnd
                            if (Math.Abs(lColumn.Project(lbeam.GetEndPoint(0)).Distance) < 0.001)
                            {
                                // Same 0.001 end test as in MakeCoping(FamilyInstance, double). A
                                // column that touches the beam only at mid-span skips both the
                                // extension and the coping.
                                SortCopeUtilities.SetStartExtension(beam, delta);
                            }
                            else if (Math.Abs(lColumn.Project(lbeam.GetEndPoint(1)).Distance) < 0.001)
                            {
                                SortCopeUtilities.SetEndExtension(beam, delta);
                            }
                            else
                            {
                                continue;
                            }

                            beam.AddCoping(myColumn);

                            Parameter ParamCopingDistance = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(beam, BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                            if (ParamCopingDistance != null) { ParamCopingDistance.Set(copingDistance); } //allow force coping distance when coping beam

                        }
                        else
                        {
                            // The column is checked as the cutting element and the beam as the
                            // element being cut. The cut is added only when Revit reports it as
                            // possible, so a failure reason quietly skips that column.
                            CutFailureReason cFailureReason = CutFailureReason.CutAllowed;
                            bool cutposs = SolidSolidCutUtils.CanElementCutElement(myColumn, beam, out cFailureReason);
                            if (cutposs)
                            {
								// The cut is added with the beam as the solid being cut and the
								// column as the cutting solid, passing CutUtils.CUT_SPLIT_FACES as
								// the face-splitting option.
								SolidSolidCutUtils.AddCutBetweenSolids(_uiApp.ActiveUIDocument.Document, beam, myColumn, CutUtils.CUT_SPLIT_FACES);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // nada
                }
            }
        }
        #endregion


        /// <summary>
        /// Get Column Line
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private Line GetColumnLine(FamilyInstance column)
        {
            // Returns the column's vertical axis, or null when the column has neither a location
            // point nor a straight location curve.
            Line lColumn = null;

            // get colum line
            BoundingBoxXYZ bb = column.get_BoundingBox(null);
            XYZ ptColumn = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(column);
            if (ptColumn != null)
            {
                // The axis runs from the location point to the top of the bounding box, keeping
                // the point's X and Y.
                XYZ ptColumn2 = new XYZ(ptColumn.X, ptColumn.Y, bb.Max.Z);

                // If the location point is already at the top, the axis would have zero length.
                // For example, with the point at z=10 and Max.Z 10, the other end is moved to
                // Min.Z, say 0, giving an axis from z=10 down to z=0.
                if (ptColumn2.IsAlmostEqualTo(ptColumn))
                {
                    // reverse and set max to min
                    ptColumn2 = new XYZ(ptColumn.X, ptColumn.Y, bb.Min.Z);
                }

                // create line
                lColumn = BelveTra.Geometry.LineUtils.NewLineBound(ptColumn, ptColumn2);
            }
            else
            {
                // Curve-based columns, such as slanted ones, use their location curve, and a
                // non-line curve gives null.
                lColumn = BelveTra.Geometry.LocationUtils.GetLocationCurveCurve(column) as Line;
            }

            return lColumn;
        }
    }
}
