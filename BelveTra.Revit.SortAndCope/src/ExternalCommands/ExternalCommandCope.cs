/*
 * Lets the user pick two beams, copes the first against the second, then applies a coping distance
 * the user enters. CopeSelected drives the flow: it repeats two picks until both are beams, shows
 * GetCopingDistanceForm seeded from the registry, saves the new value and calls
 * MakeCoping4Selected. MakeCoping4Selected first extends the first beam's touching end by a
 * width-based amount in one transaction. It then adds the coping in a second transaction and
 * appends the beam to the static CopedBeams list, which CopeSelected walks to set the final
 * distance. _uiApp is static state set by CopeSelected and read by GetAllBeams.
 */
#region Namespaces

#region Subristem

using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.SortAndCope.Core;
using BelveTra.Revit.SortAndCope.Forms;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Revit.UnitUtilities;
#endregion

#region Namespaces standart
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
#endregion

#endregion

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    /// <summary>
    /// Has static members only, so every call shares the same _uiApp and CopedBeams instead of
    /// keeping per-instance state.
    /// </summary>
    public class ExternalCommandCope
    {
        #region Properties

        /// <summary>
        /// Set by CopeSelected; GetAllBeams reads the active document through it, so calling
        /// GetAllBeams before any CopeSelected run dereferences null.
        /// </summary>
        public static UIApplication _uiApp;

        /// <summary>
        /// Beams whose coping transaction committed in MakeCoping4Selected; CopeSelected resets
        /// this list at the start of each run and afterwards sets their coping distance.
        /// </summary>
        public static List<FamilyInstance> CopedBeams = new List<FamilyInstance>();

        #endregion

        #region Methods

        /// <summary>
        /// Loops until two beams are picked; a failed pick leaves the element null, so the loop
        /// only exits when both picks are beams or when the user cancels a pick.
        /// </summary>
        public static Result CopeSelected(UIApplication uiApp)
        {
            // Reset because the list is static and MakeCoping4Selected only appends to it; without
            // this, beams from an earlier run would also get the new distance.
            CopedBeams = new List<FamilyInstance>();

            Document doc = uiApp.ActiveUIDocument.Document;
            UIDocument uidoc = new UIDocument(doc);
            Autodesk.Revit.Creation.Application appCreator = doc.Application.Create;
            Result result = Result.Succeeded;
            _uiApp = uiApp;

            Reference r1;
            FamilyInstance oBeam1;

            Reference r2;
            FamilyInstance oBeam2;

            Dictionary<string, Object> oParams;

            // Both picks happen on every pass even when the first one fails, and any rejection
            // starts again from the first pick.
            while (true)
            {
                r1 = null;
                // PickObject throws when the user cancels, which ends the command; other failures
                // leave r1 null so the check below shows a message and asks again.
                try { r1 = uidoc.Selection.PickObject(ObjectType.Element); } catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Cancelled; } catch {; }
                oBeam1 = null;
                // A failed pick leaves r1 null, and a reference to an element that is not a
                // FamilyInstance gives null through the as-cast, so both cases reach the check
                // below as null.
                try { oBeam1 = doc.GetElement(r1) as FamilyInstance; } catch {; }

                r2 = null;
                try { r2 = uidoc.Selection.PickObject(ObjectType.Element); } catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Cancelled; } catch {; }
                oBeam2 = null;
                try { oBeam2 = doc.GetElement(r2) as FamilyInstance; } catch {; }

                oParams = new Dictionary<string, Object>();


                if (oBeam1 == null || oBeam2 == null)
                {
                    UtilitiesSortCope.ShowMessage("message012", Core.Core.FormProgressTitle);
                    continue;
                }
                else
                {
                    // A family instance that Core.Core.isBeam rejects gets the same message as an
                    // empty or non-family pick.
                    if (Core.Core.isBeam(oBeam1) && Core.Core.isBeam(oBeam2)) break;
                    UtilitiesSortCope.ShowMessage("message012", Core.Core.FormProgressTitle);
                    continue;
                }
            }

            // The registry holds the value in API length units, as saved after the dialog; it is
            // converted with Document_Length_DUT_FromApi for the form, and a missing key yields
            // "0".
            oParams["CopingDistanceTo"] = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(Convert.ToDouble(RegistryConfig.LoadLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")), uiApp.ActiveUIDocument.Document);

            // The dictionary is passed by ref, but the edited value is read back from the form's
            // m_params field.
            GetCopingDistanceForm GetCopingDistancetForm = new GetCopingDistanceForm(uiApp.ActiveUIDocument.Document, ref oParams);
            GetCopingDistancetForm.ShowDialog();

            oParams = GetCopingDistancetForm.m_params;

            // Cancelling returns Succeeded with nothing changed, and the two picks are discarded.
            if (GetCopingDistancetForm.DialogResult != DialogResult.OK) return result;

            GetCopingDistancetForm = null;


            // Converted back to API units before saving and applying, so the registry and the beam
            // parameter receive the same number.
            oParams["CopingDistanceTo"] = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Convert.ToDouble(oParams["CopingDistanceTo"]), uiApp.ActiveUIDocument.Document);
            RegistryConfig.SaveLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", Convert.ToString(oParams["CopingDistanceTo"]));


            /// Делаем копинг для выбранных
            MakeCoping4Selected(oBeam1, oBeam2, (double)oParams["CopingDistanceTo"], uiApp.ActiveUIDocument.Document);


            // Здесь изменяем параметры копинга вставленных балок если таковые имеються
            if (CopedBeams.Count > 0)
            {
                // Each beam gets its own transaction; after a single MakeCoping4Selected call the
                // list holds at most beamTo.
                for (int n = 0; n < CopedBeams.Count; n++)
                {
                    Transaction oTransaction = new Transaction(uiApp.ActiveUIDocument.Document);
                    oTransaction.Start("changing distance");

                    // The parameter is looked up by the name "Coping Distance", not by the
                    // built-in id that MakeCoping4Selected uses; if no parameter is found, the
                    // beam keeps the value set earlier.
                    Parameter oParameter = ParameterUtilsAc.GetParameter(CopedBeams[n], "Coping Distance");
                    if (oParameter != null) oParameter.Set((double)oParams["CopingDistanceTo"]);

                    oTransaction.Commit();
                }
            }



            return Result.Succeeded;
        }

        /// <summary>
        /// Extends the end of beamTo that lies on beamWith's axis, then copes beamTo by beamWith.
        /// Each phase has its own transaction, so a failed extension does not stop the coping
        /// attempt. The beam joins CopedBeams only after the coping transaction commits.
        /// </summary>
        public static void MakeCoping4Selected(FamilyInstance beamTo, FamilyInstance beamWith, double copingDistance, Document doc)
        {
            LocationCurve oLocationCurve;
            Line oCurveBeami = null;
            XYZ curveStartPointi = null, curveEndPointi = null;

            oLocationCurve = beamTo.Location as LocationCurve;
            if (oLocationCurve.Curve is Line)
            {
                oCurveBeami = oLocationCurve.Curve as Line;
                curveStartPointi = CurveUtils.GetEndPoint(oCurveBeami, 0);
                curveEndPointi = CurveUtils.GetEndPoint(oCurveBeami, 1);
            }

            Transaction oTransaction = new Transaction(doc);

            try
            {
                LocationCurve oLocationCurve2 = beamWith.Location as LocationCurve;
                if (oLocationCurve2.Curve is Line)
                {
                    Line oCurveBeamj = oLocationCurve2.Curve as Line;
                    SetComparisonResult oResult = oCurveBeamj.Intersect(oCurveBeami);
                    if (oResult == SetComparisonResult.Overlap)
                    {
                        //проверка распологаются ли балки перпендикулярно
                        object oBeamWithWidth = ParameterUtilsAc.GetValue(beamWith.Symbol, "b", "bf");
                        // When beamWith's type has no readable "b"/"bf" width, the extension is
                        // skipped, but the coping below still runs.
                        if (oBeamWithWidth != null)
                        {
                            double oBeamWithWidthDouble = (double)oBeamWithWidth / 2;
                            double distIntersect = 0;
                            double angle = BeamUtils.Angle(beamWith, beamTo);

                            // Angles within 0.001 radians of 90° use the plain half width;
                            // otherwise an obtuse angle is folded to its supplement, e.g. 2.0 rad
                            // becomes π − 2.0 ≈ 1.142 rad.
                            if (Math.Abs(angle - Math.PI / 2) > 0.001)
                            {
                                if (angle > (Math.PI / 2)) angle = Math.PI - angle;

                                // Half of beamWith's width divided by sin(angle), plus half of
                                // beamTo's width divided by Core.Core.Tangent(angle); e.g. a half
                                // width of 0.25 at angle π/6 gives 0.25 / 0.5 = 0.5 for the first
                                // term. A null width for beamTo throws on the cast and ends in the
                                // catch below.
                                distIntersect = oBeamWithWidthDouble / Math.Sin(angle) + (double)ParameterUtilsAc.GetValue(beamTo.Symbol, "b", "bf") / 2 / Core.Core.Tangent(angle);
                            }
                            else
                            {
                                // At 90° only beamWith's half width is used, e.g. a width of 0.5
                                // gives 0.25.
                                distIntersect = oBeamWithWidthDouble;
                            }

                            oTransaction.Start("Adding Coping");

                            // An end counts as lying on beamWith's axis when its projection
                            // distance is under 0.001; the start is tested first, and if neither
                            // end is that close the transaction commits with no change.
                            if (Math.Abs(oCurveBeamj.Project(CurveUtils.GetEndPoint(oCurveBeami, 0)).Distance) < 0.001)
                                SortCopeUtilities.SetStartExtension(beamTo, distIntersect);
                            else if (Math.Abs(oCurveBeamj.Project(CurveUtils.GetEndPoint(oCurveBeami, 1)).Distance) < 0.001)
                                SortCopeUtilities.SetEndExtension(beamTo, distIntersect);

                            oTransaction.Commit();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception can come before Start, e.g. from the location or width lookups, so
                // RollBack is guarded by HasStarted.
                if (oTransaction.HasStarted()) oTransaction.RollBack();
            }

            try
            {
                // A new transaction object is used because the first one may already be committed
                // or rolled back.
                oTransaction = new Transaction(doc);
                oTransaction.Start("Adding Coping");
                beamTo.AddCoping(beamWith);

                Parameter oParameter = ParameterUtilsAc.GetParameter(beamTo, BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                // A fixed 0.1 in API length units; CopeSelected later replaces it through the
                // "Coping Distance" parameter.
                if (oParameter != null) oParameter.Set(0.1);

                oTransaction.Commit();

                // Reached only after Commit, so CopedBeams lists only beams whose coping went
                // through.
                CopedBeams.Add(beamTo);
            }
            catch
            {
                // A failure in AddCoping or in the parameter set undoes the coping, and beamTo is
                // not added to CopedBeams.
                oTransaction.RollBack();
            }


            return;
        }



        /// <summary>
        /// Returns every structural framing family instance in the active document of the stored
        /// _uiApp, with no isBeam check.
        /// </summary>
        public static List<FamilyInstance> GetAllBeams()
        {
            List<FamilyInstance> retBeams = new List<FamilyInstance>();

            FilteredElementCollector oFEC = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            oFEC = oFEC.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
            IList<Element> oElements = oFEC.ToElements();

            // The OfClass filter makes every collected element a FamilyInstance, so the cast in
            // the foreach holds.
            foreach (FamilyInstance oBeam in oElements)
            {
                retBeams.Add(oBeam);
            }

            return retBeams;
        }

        #endregion
    }

}
