/*
 * Copes every beam that ends on the axis of one chosen main beam, or removes such copings.
 * CopingAlong checks that the selection holds exactly one structural framing instance, opens a
 * transaction, asks for the coping distance through GetCopingDistanceForm and hands off to
 * MakeCoping, so all changes commit together. MakeCoping, MakeCopingEPP and UnCope share one scan.
 * Each gathers framing near the main beam's bounding box and keeps straight beams whose axis meets
 * the main axis with an end on it. MakeCoping and MakeCopingEPP then extend and cope those beams
 * or cut them, and UnCope strips their copings. None of the three opens a transaction, so callers
 * must already have one started; MakeCoping reads the document from the static _uiApp, which
 * CopingAlong sets.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

#region Namespaces subsistem

using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.SortAndCope.Core;
using BelveTra.Revit.SortAndCope.Forms;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Revit.UnitUtilities;
using System.Windows.Forms;
using Ac.Mui;
using BelveTra.ElementUtils.CutUtils;
#endregion

#endregion

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    /// <summary>
    /// Has static members only, so _uiApp is shared by every call.
    /// </summary>
    public class ExternalCommandCopingAlong
    {
        #region Properties

        /// <summary>
        /// Set by CopingAlong; MakeCoping builds its collector from this application's active
        /// document, so it needs this set first, while MakeCopingEPP and UnCope take the document
        /// as an argument.
        /// </summary>
        public static UIApplication _uiApp;

        #endregion

        #region Methods

        /// <summary>
        /// Returns Succeeded on every path, including cancel, a wrong selection and caught
        /// exceptions; a null uiApp does nothing.
        /// </summary>
        public static Result CopingAlong(UIApplication uiApp, bool UseCut = false)
        {
            Result result = Result.Succeeded;

            if (uiApp != null)
            {
                // One transaction covers the whole operation, so every extension and coping
                // becomes a single undo step named by the localized "commandCopeAlong" string.
                Transaction transaction = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("commandCopeAlong"));

                try
                {


					// The argument is overwritten, so the dialog branch always runs and this
					// method never calls MakeCoping with useCut set to true.
					UseCut = false;



					_uiApp = uiApp;

                    Dictionary<string, Object> oParams = new Dictionary<string, Object>();

                    List<FamilyInstance> selectedBeams = new List<FamilyInstance>();
                    List<Element> selectedElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);

                    // Elements that are not FamilyInstance are dropped before counting, so one
                    // beam selected together with, for example, a grid still counts as one.
                    foreach (Element element in selectedElements)
                    {
                        if (element is FamilyInstance) selectedBeams.Add(element as FamilyInstance);
                    }

                    // Exactly one family instance is required; zero or several shows message008
                    // before any transaction starts.
                    if (selectedBeams.Count == 1)
                    {
                        // Only structural framing qualifies; other family instances get message011
                        // and the transaction is never started.
                        if (selectedBeams[0].Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                        {
                            // Started before the dialog, so the cancel and error paths must roll
                            // it back.
                            transaction.Start();

                            if (!UseCut)
                            {
                                // The last saved value, kept in API units, is converted for the
                                // form; an unset key gives 0.
                                oParams["CopingDistanceTo"] = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(Convert.ToDouble(RegistryConfig.LoadLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")), uiApp.ActiveUIDocument.Document);

                                GetCopingDistanceForm GetCopingDistancetForm = new GetCopingDistanceForm(uiApp.ActiveUIDocument.Document, ref oParams);
                                GetCopingDistancetForm.ShowDialog();

                                // The edited value is read back from the form's m_params field
                                // rather than from the dictionary passed in.
                                oParams = GetCopingDistancetForm.m_params;

                                if (GetCopingDistancetForm.DialogResult != DialogResult.OK)
                                {
                                    // Cancelling discards the started transaction before anything
                                    // has been changed.
                                    if (transaction != null && transaction.GetStatus() == TransactionStatus.Started) transaction.RollBack();
                                    return result;
                                }

                                GetCopingDistancetForm = null;

                                // Converted back to API units, saved as the next default and
                                // passed to MakeCoping as the coping distance.
                                oParams["CopingDistanceTo"] = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Convert.ToDouble(oParams["CopingDistanceTo"]), uiApp.ActiveUIDocument.Document);
                                RegistryConfig.SaveLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", Convert.ToString(oParams["CopingDistanceTo"]));

                                MakeCoping(selectedBeams[0], (double)oParams["CopingDistanceTo"], false);
                            }
                            else { MakeCoping(selectedBeams[0], 0, true); }

                            // Commits even when MakeCoping changed nothing, e.g. when no beam ends
                            // on the main axis.
                            transaction.Commit();
                        }
                        else
                        {
                            UtilitiesSortCope.ShowMessage("message011", Core.Core.FormProgressTitle);
                            return result;
                        }
                    }
                    else
                    {
                        UtilitiesSortCope.ShowMessage("message008", Core.Core.FormProgressTitle);
                        return result;
                    }
                }
                catch
                {
                    // Errors that MakeCoping's per-beam handling does not absorb, such as those
                    // from the form or unit conversion, roll back everything, and the result still
                    // reads Succeeded.
                    if (transaction != null && transaction.GetStatus() == TransactionStatus.Started) transaction.RollBack();
                }

            }

            return result;
        }

        /// <summary>
        /// Acts on every straight beam whose axis meets oMainBeam's axis with one end on it. It
        /// either extends that end, copes it by oMainBeam and sets copingDistance, or, with useCut,
        /// lets oMainBeam cut it as a solid. It must run inside an open transaction.
        /// </summary>
        public static void MakeCoping(FamilyInstance oMainBeam, double copingDistance, bool useCut = false)
        {
            // A main beam that fails isBeam is ignored silently.
            if (!Core.Core.isBeam(oMainBeam)) return;

            LocationCurve oLocationCurve;
            Line oCurveBeami = null;
            XYZ curveStartPointi = null, curveEndPointi = null;

            // Half of the main beam's width from BeamUtils.GetBeamBTransformed; it is passed to
            // Core.Core.CalculateDelta for each extension.
            double oMainBeamBDividedBy2 = BeamUtils.GetBeamBTransformed(oMainBeam) / 2;


            oLocationCurve = oMainBeam.Location as LocationCurve;
            if (oLocationCurve.Curve is Line)
            {
                oCurveBeami = oLocationCurve.Curve as Line;
                curveStartPointi = CurveUtils.GetEndPoint(oCurveBeami, 0);
                curveEndPointi = CurveUtils.GetEndPoint(oCurveBeami, 1);
            }

            // The document comes from the static _uiApp, so CopingAlong must have set it.
            FilteredElementCollector oFEC = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            BoundingBoxXYZ bb = oMainBeam.get_BoundingBox(null);
            Outline outline = null;

            if (bb != null)
            {
                outline = new Outline(bb.Min, bb.Max);
                // The search box is the main beam's box with a tolerance of 1.0 internal length
                // unit, so beams ending slightly outside its faces are still found.
                BoundingBoxIntersectsFilter bbfilter = new BoundingBoxIntersectsFilter(outline, 1.0);

                oFEC = oFEC.WherePasses(bbfilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }
            else
            {
                // Without a bounding box, every structural framing instance in the document is
                // scanned.
                oFEC = oFEC.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }

            IList<Element> oElements = oFEC.ToElements();

            // Failures inside the per-beam try are swallowed, so the remaining beams are still
            // processed.
            foreach (FamilyInstance beam in oElements)
            {
                try
                {
                    // Each candidate must also pass isBeam, have a LocationCurve and lie on a
                    // straight Line.
                    if (!Core.Core.isBeam(beam)) continue;

                    if (beam.Location is LocationCurve)
                    {
                        LocationCurve oLocationCurve2 = beam.Location as LocationCurve;
                        if (oLocationCurve2.Curve is Line)
                        {
                            Line oCurveBeamj = oLocationCurve2.Curve as Line;
                            // Only an Overlap result counts as the two axes meeting; any other
                            // result skips the beam.
                            SetComparisonResult oResult = oCurveBeami.Intersect(oCurveBeamj);
                            if (oResult == SetComparisonResult.Overlap)
                            {

                                if (!useCut)
                                {
                                    // The extension length comes from Core.Core.CalculateDelta,
                                    // using both axes, the main beam's half width and the
                                    // candidate beam.
                                    double distIntersect = Core.Core.CalculateDelta(oCurveBeami, oCurveBeamj, oMainBeamBDividedBy2, beam);


                                    // The end whose projection onto the main axis lies within
                                    // 0.001 is extended, and the start is tested first; a beam
                                    // that crosses the main beam with neither end on its axis is
                                    // skipped by continue.
                                    if (Math.Abs(oCurveBeami.Project(CurveUtils.GetEndPoint(oCurveBeamj, 0)).Distance) < 0.001)
                                    {
                                        SortCopeUtilities.SetStartExtension(beam, distIntersect);
                                    }
                                    else if (Math.Abs(oCurveBeami.Project(CurveUtils.GetEndPoint(oCurveBeamj, 1)).Distance) < 0.001)
                                    {
                                        SortCopeUtilities.SetEndExtension(beam, distIntersect);
                                    }
                                    else continue;

                                    // The candidate is coped by the main beam, so the main beam
                                    // stays whole; if this throws, the extension set above stays
                                    // in place, because only this beam's try catches the error.
                                    beam.AddCoping(oMainBeam);

                                    Parameter oParameter = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                                    // copingDistance is in API length units, as CopingAlong
                                    // converts it.
                                    if (oParameter != null) oParameter.Set(copingDistance);
                                }
                                else
                                {
                                    CutFailureReason reason;
                                    // With useCut nothing is extended; the main beam cuts the
                                    // candidate's solid only where CanElementCutElement allows it,
                                    // and reason is not read.
                                    if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out reason))
                                    {
                                        SolidSolidCutUtils.AddCutBetweenSolids(_uiApp.ActiveUIDocument.Document, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs the same scan and edits as MakeCoping, but against the given doc instead of _uiApp,
        /// so it does not depend on CopingAlong having run.
        /// </summary>
        public static void MakeCopingEPP(Document doc, FamilyInstance oMainBeam, double copingDistance, bool useCut = false)
        {
            if (!Core.Core.isBeam(oMainBeam)) return;

            LocationCurve oLocationCurve;
            Line oCurveBeami = null;
            XYZ curveStartPointi = null, curveEndPointi = null;

            double oMainBeamBDividedBy2 = BeamUtils.GetBeamBTransformed(oMainBeam) / 2;


            oLocationCurve = oMainBeam.Location as LocationCurve;
            if (oLocationCurve.Curve is Line)
            {
                oCurveBeami = oLocationCurve.Curve as Line;
                curveStartPointi = CurveUtils.GetEndPoint(oCurveBeami, 0);
                curveEndPointi = CurveUtils.GetEndPoint(oCurveBeami, 1);
            }

            FilteredElementCollector oFEC = new FilteredElementCollector(doc);
            BoundingBoxXYZ bb = oMainBeam.get_BoundingBox(null);
            Outline outline = null;

            // Same search as MakeCoping: the main beam's box with a 1.0 tolerance, or all framing
            // when the beam has no box.
            if (bb != null)
            {
                outline = new Outline(bb.Min, bb.Max);
                BoundingBoxIntersectsFilter bbfilter = new BoundingBoxIntersectsFilter(outline, 1.0);

                oFEC = oFEC.WherePasses(bbfilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }
            else
            {
                oFEC = oFEC.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }

            IList<Element> oElements = oFEC.ToElements();

            foreach (FamilyInstance beam in oElements)
            {
                try
                {
                    if (!Core.Core.isBeam(beam)) continue;

                    if (beam.Location is LocationCurve)
                    {
                        LocationCurve oLocationCurve2 = beam.Location as LocationCurve;
                        if (oLocationCurve2.Curve is Line)
                        {
                            Line oCurveBeamj = oLocationCurve2.Curve as Line;
                            SetComparisonResult oResult = oCurveBeami.Intersect(oCurveBeamj);
                            if (oResult == SetComparisonResult.Overlap)
                            {

                                if (!useCut)
                                {
                                    // The extension comes from CalculateDelta as in MakeCoping; a
                                    // failure on one beam is swallowed and the loop moves on.
                                    double distIntersect = Core.Core.CalculateDelta(oCurveBeami, oCurveBeamj, oMainBeamBDividedBy2, beam);


                                    if (Math.Abs(oCurveBeami.Project(CurveUtils.GetEndPoint(oCurveBeamj, 0)).Distance) < 0.001)
                                    {
                                        SortCopeUtilities.SetStartExtension(beam, distIntersect);
                                    }
                                    else if (Math.Abs(oCurveBeami.Project(CurveUtils.GetEndPoint(oCurveBeamj, 1)).Distance) < 0.001)
                                    {
                                        SortCopeUtilities.SetEndExtension(beam, distIntersect);
                                    }
                                    else continue;

                                    // The main beam copes the candidate, and then copingDistance,
                                    // in API units, is written to the built-in coping distance.
                                    beam.AddCoping(oMainBeam);

                                    Parameter oParameter = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                                    if (oParameter != null) oParameter.Set(copingDistance);
                                }
                                else
                                {
                                    CutFailureReason reason;
                                    if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out reason))
                                    {
                                        // The cut is added in doc, with the candidate as the
                                        // element being cut and oMainBeam as the cutting element.
                                        SolidSolidCutUtils.AddCutBetweenSolids(doc, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Finds the same beams as MakeCoping, those whose axis meets the main axis with an end on
        /// it, and removes every coping each of them has, not only the one by oMainBeam. It must
        /// run inside an open transaction.
        /// </summary>
        public static void UnCope(Document doc, FamilyInstance oMainBeam, double copingDistance, bool useCut = false)
        {
            if (!Core.Core.isBeam(oMainBeam)) return;

            LocationCurve oLocationCurve;
            Line oCurveBeami = null;
            XYZ curveStartPointi = null, curveEndPointi = null;

            double oMainBeamBDividedBy2 = BeamUtils.GetBeamBTransformed(oMainBeam) / 2;


            oLocationCurve = oMainBeam.Location as LocationCurve;
            if (oLocationCurve.Curve is Line)
            {
                oCurveBeami = oLocationCurve.Curve as Line;
                curveStartPointi = CurveUtils.GetEndPoint(oCurveBeami, 0);
                curveEndPointi = CurveUtils.GetEndPoint(oCurveBeami, 1);
            }

            FilteredElementCollector oFEC = new FilteredElementCollector(doc);
            BoundingBoxXYZ bb = oMainBeam.get_BoundingBox(null);
            Outline outline = null;

            if (bb != null)
            {
                outline = new Outline(bb.Min, bb.Max);
                BoundingBoxIntersectsFilter bbfilter = new BoundingBoxIntersectsFilter(outline, 1.0);

                oFEC = oFEC.WherePasses(bbfilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }
            else
            {
                oFEC = oFEC.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }

            IList<Element> oElements = oFEC.ToElements();

            foreach (FamilyInstance beam in oElements)
            {
                try
                {
                    if (!Core.Core.isBeam(beam)) continue;

                    if (beam.Location is LocationCurve)
                    {
                        LocationCurve oLocationCurve2 = beam.Location as LocationCurve;
                        if (oLocationCurve2.Curve is Line)
                        {
                            Line oCurveBeamj = oLocationCurve2.Curve as Line;
                            SetComparisonResult oResult = oCurveBeami.Intersect(oCurveBeamj);
                            if (oResult == SetComparisonResult.Overlap)
                            {
                                double distIntersect = Core.Core.CalculateDelta(oCurveBeami, oCurveBeamj, oMainBeamBDividedBy2, beam);




                                // These end checks only filter: a beam with neither end on the
                                // main axis is skipped, and no extension is made.
                                if (Math.Abs(oCurveBeami.Project(CurveUtils.GetEndPoint(oCurveBeamj, 0)).Distance) < 0.001)
                                {
                                }
                                else if (Math.Abs(oCurveBeami.Project(CurveUtils.GetEndPoint(oCurveBeamj, 1)).Distance) < 0.001)
                                {
                                }
                                else continue;

                                // A null result from ElementInfoUtils.GetCopings is skipped;
                                // otherwise each coping returned is removed from the beam.
                                ElementSet copings = ElementInfoUtils.GetCopings(beam);
                                if (copings != null)
                                {
                                    // An exception from one removal stops the rest for that beam,
                                    // but the scan continues with the next beam.
                                    foreach (FamilyInstance cope in copings) beam.RemoveCoping(cope);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
