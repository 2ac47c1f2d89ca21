/*
 * Copes or cuts Revit structural framing beams against the beams that one main beam touches.
 * CopingAlong2 is the interactive entry point: it checks that exactly one framing instance is
 * selected, starts a transaction, asks for a coping distance in a dialog prefilled from a value
 * stored in the registry, stores the new value and hands the beam to MakeCoping2. Each MakeCoping
 * variant gets candidate beams, either from a bounding-box query of the document or from a
 * caller's list, and mostly keeps those hit by one of the main beam's edge lines. For each kept
 * pair it then adds coping and sets STRUCTURAL_COPING_DISTANCE, or adds a solid or void cut. The
 * static _uiApp is shared state: MakeCoping2 (single beam) reads it without setting it, the list
 * overloads fill it only when empty, and the EPP variants use a passed Document instead. The
 * routines edit the document without opening transactions, so callers must already have one
 * started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Revit.SortAndCope.Forms;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Utilities;
using Ac.Mui;
using System.Windows.Forms;

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    /// <summary>
    /// Holds only static members, so every routine shares the single _uiApp field rather than any
    /// per-instance state.
    /// </summary>
    public class ExternalCommandCopingAlong2
    {
        /// <summary>
        /// Source of the creation factory and active document for MakeCoping2 and MakeCoping3.
        /// CopingAlong2 overwrites it on each run. The list overloads assign it only while it is
        /// null, so a value left by an earlier run stays in use even when a different uiApp is
        /// passed.
        /// </summary>
        public static Autodesk.Revit.UI.UIApplication _uiApp;



        /// <summary>
        /// Returns Succeeded when uiApp is null, when the selection is rejected, or when the dialog
        /// is cancelled. It returns Failed only after an exception has been caught, the transaction
        /// rolled back and the message shown. copeMain is forwarded unchanged and decides which
        /// side of each pair gets coped.
        /// </summary>
        public static Autodesk.Revit.UI.Result CopingAlong2(bool copeMain, Autodesk.Revit.UI.UIApplication uiApp, bool UseCut = false,
            string transactionName = "")
        {
            Autodesk.Revit.UI.Result res = Result.Succeeded;

            if (uiApp != null)
            {
                // A blank or whitespace name falls back to the localized command name, so the
                // transaction and any error dialog always have a title.
                if (String.IsNullOrWhiteSpace(transactionName))
                    transactionName = Ac.Mui.Localization.GetString("commandCopeAlong2");

                // The transaction is only constructed here and is not started until the selection
                // passes its checks, so the early returns for a bad selection leave nothing to
                // roll back.
                Autodesk.Revit.DB.Transaction transaction =
                        new Autodesk.Revit.DB.Transaction(uiApp.ActiveUIDocument.Document, transactionName);

                try
                {
                    // The parameter is reset here, so from this entry point the dialog branch
                    // below is the one that runs.
                    UseCut = false;
                    // MakeCoping2 reads the static field rather than taking uiApp, so this
                    // assignment must come before that call.
                    _uiApp = uiApp;

                    // The same dictionary carries the distance into the dialog and back out under
                    // the key "CopingDistanceTo".
                    Dictionary<string, Object> pairsParams = new Dictionary<string, object>();
                    List<FamilyInstance> selectedBeams = new List<FamilyInstance>(); 
                    // Elements that are not FamilyInstance are dropped, so a single beam selected
                    // together with other kinds of element still counts as one beam.
                    List<Element> listSelectedElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
                    foreach (var element in listSelectedElements)
                    {
                        if (element is Autodesk.Revit.DB.FamilyInstance)
                        {
                            selectedBeams.Add(element as FamilyInstance);
                        }
                    }

                    // Zero beams and two or more beams both end in the same message008 notice with
                    // a Succeeded result.
                    if (selectedBeams.Count == 1)
                    {
                        // Only the structural framing category is accepted. A different family
                        // instance gets the same notice as a wrong count.
                        if (selectedBeams[0].Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                        {
                            // Started before the dialog opens, which is why the cancel path below
                            // has to roll back.
                            transaction.Start();

                            if (!UseCut)
                            {
                                // The stored text defaults to "0" when nothing has been saved yet.
                                // It is parsed and passed through Document_Length_DUT_FromApi, so
                                // the dialog shows the value that was saved after the ToApi
                                // conversion on the previous run.
                                pairsParams["CopingDistanceTo"] =
                                    System.Convert.ToDouble(BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")).Document_Length_DUT_FromApi(uiApp.ActiveUIDocument.Document, -1);

                                // The dialog receives the dictionary by ref, but the result is
                                // read from form.m_params afterwards, so that field is what
                                // carries the edited distance.
                                GetCopingDistanceForm form = new GetCopingDistanceForm(_uiApp.ActiveUIDocument.Document, ref pairsParams); 
                                form.ShowDialog();
                                pairsParams = form.m_params;
                                // Any result other than OK, such as Cancel or closing the window,
                                // rolls back the empty transaction and still returns Succeeded.
                                if (form.DialogResult != DialogResult.OK)
                                {
                                    if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                                    {
                                        transaction.RollBack();
                                    }
                                    return res;
                                }
                                form = null;

                                // Converted with ToApi, and this converted value is both saved to
                                // the registry and passed to MakeCoping2. Because the next run
                                // applies FromApi before showing it, the user sees the same figure
                                // again.
                                pairsParams["CopingDistanceTo"] = System.Convert.ToDouble(pairsParams["CopingDistanceTo"]).Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);

                                BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo",
                                    System.Convert.ToString(pairsParams["CopingDistanceTo"]));

                                // The cast works because the previous assignment stored a boxed
                                // double under this key.
                                MakeCoping2(selectedBeams[0], (double)pairsParams["CopingDistanceTo"], copeMain);
                            }
                            else
                            {
                                MakeCoping2(selectedBeams[0], 0, copeMain, UseCut);
                            }

                            // Committed only after MakeCoping2 returns. An exception from it goes
                            // to the catch below, which rolls back every coping added so far.
                            transaction.Commit();
                        }
                        else
                        {
                            Utilities.UtilitiesSortCope.ShowMessage("message008", Core.Core.FormProgressTitle);
                            return res;
                        }
                    }
                    else
                    {
                        Utilities.UtilitiesSortCope.ShowMessage("message008", Core.Core.FormProgressTitle);
                        return res;
                    }
                }
                catch (Exception ex)
                {
                    // The status check covers exceptions thrown before Start, when there is
                    // nothing to roll back.
                    if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                    {
                        transaction.RollBack();
                    }
                    Autodesk.Revit.UI.TaskDialog.Show(transactionName, ex.Message);
                    res = Result.Failed;
                }
            }

            return res;
        }



        /// <summary>
        /// Searches the whole active document through _uiApp, which must already be set by
        /// CopingAlong2 or by a list overload. When Core.isBeam rejects the main beam, the method
        /// returns without any change.
        /// </summary>
        public static void MakeCoping2(FamilyInstance oMainBeam, double copingDistance, bool copeMain, bool useCut = false)
        {
            if (!Core.Core.isBeam(oMainBeam))
                return;

            // The edge lines act as probes. A candidate is kept when any one of them intersects it
            // according to BeamUtils.FindIntersection.
            List<Autodesk.Revit.DB.Line> lines = BeamUtils.GetBeamEdges(_uiApp.Application.Create, oMainBeam);
            List<FamilyInstance> listBeams = new List<FamilyInstance>();

            FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);

            // A null view asks for the model bounding box, which can be null, hence the two
            // collector paths.
            BoundingBoxXYZ elemBoundingBox = oMainBeam.get_BoundingBox(null);
            Outline myOutLine = null;
            if (elemBoundingBox != null)
            {
                myOutLine = new Outline(elemBoundingBox.Min, elemBoundingBox.Max);

                // Create a filter that uses that bounding box
                Autodesk.Revit.DB.BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(myOutLine, 1.0);

                // The filter tolerance of 1.0 is in internal length units. Only structural framing
                // whose boxes meet the main beam's box within that margin are fetched, which keeps
                // the edge-intersection tests to nearby beams.
                collector = collector.WherePasses(bbFilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }
            else
            {
                // Without a bounding box, every framing instance in the document becomes a
                // candidate, which is slower but still filtered by the edge test below.
                collector = collector.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }

            ICollection<Element> allelems = collector.ToElements();

            foreach (FamilyInstance otherBeam in allelems)
            {
                // A failure on one candidate is swallowed, so that beam is skipped and the rest
                // are still processed.
                try
                {
                    if (!Core.Core.isBeam(otherBeam))
                        continue;
                    // Comparing ids keeps the main beam from coping itself, since the bounding-box
                    // query always returns it.
                    if (oMainBeam.Id.IntegerValue == otherBeam.Id.IntegerValue)
                        continue;
                    foreach (Autodesk.Revit.DB.Line line in lines)
                    {
                        if (BeamUtils.FindIntersection(_uiApp.Application.Create, line, otherBeam))
                        {
                            listBeams.Add(otherBeam);
                            // The break stops the edge loop after the first hit, so a beam crossed
                            // by several edges is added only once.
                            break;
                        }
                    }
                }
                catch (Exception) { }
            }

            // With copeMain set, the main beam is coped by every found beam. Otherwise each found
            // beam is coped by the main beam and receives the distance itself.
            foreach (FamilyInstance beam in listBeams)
            {
                if (copeMain)
                {
                    if (!useCut)
                    {
                        oMainBeam.AddCoping(beam);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        // CanElementCutElement is checked first, so AddCutBetweenSolids runs only
                        // for pairs Revit accepts, here with the found beam cutting the main beam.
                        if (SolidSolidCutUtils.CanElementCutElement(beam, oMainBeam, out cfr))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(_uiApp.ActiveUIDocument.Document, oMainBeam, beam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
                else
                {
                    if (!useCut)
                    {
                        beam.AddCoping(oMainBeam);
                        // Coping distance is set per coped beam. A beam whose parameter lookup
                        // returns null keeps its coping at the existing distance.
                        Parameter param = beam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                        if (param != null)
                            param.Set(copingDistance);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out cfr))
                        {
                            // Roles are reversed from the copeMain branch: the main beam is the
                            // cutter and the found beam is the element being cut.
                            SolidSolidCutUtils.AddCutBetweenSolids(_uiApp.ActiveUIDocument.Document, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
            }

            // The main beam receives the distance once after the loop, and this happens even when
            // no intersecting beam was found.
            if (copeMain && !useCut)
            {
                Parameter param = oMainBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                if (param != null)
                    param.Set(copingDistance);
            }
        }



        /// <summary>
        /// Takes candidates from the caller, with no category or Core.isBeam filtering, and still
        /// keeps only those hit by an edge line. Geometry comes from _uiApp, while the cuts use
        /// uiApp's active document.
        /// </summary>
        public static void MakeCoping2(FamilyInstance oMainBeam, List<FamilyInstance> otherBeams, double copingDistance, 
            bool copeMain, Autodesk.Revit.UI.UIApplication uiApp, bool useCut = false)
        {
            // Assigned only when empty, so a value from an earlier call stays in use.
            if(_uiApp == null)
            {
                _uiApp = uiApp;
            }

            List<Autodesk.Revit.DB.Line> lines = BeamUtils.GetBeamEdges(_uiApp.Application.Create, oMainBeam);
            List<FamilyInstance> listBeams = new List<FamilyInstance>();

            foreach (FamilyInstance otherBeam in otherBeams)
            {
                try
                {
                    if (oMainBeam.Id.IntegerValue == otherBeam.Id.IntegerValue)
                        continue;
                    foreach (Autodesk.Revit.DB.Line line in lines)
                    {
                        if (BeamUtils.FindIntersection(_uiApp.Application.Create, line, otherBeam))
                        {
                            listBeams.Add(otherBeam);
                            break;
                        }
                    }
                }
                catch (Exception) { }
            }

            foreach (FamilyInstance beam in listBeams)
            {
                if (copeMain)
                {
                    if (!useCut)
                    {
                        oMainBeam.AddCoping(beam);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        // In this overload the copeMain cut also requires IsAllowedForSolidCut on
                        // the cutting beam. The reverse direction below does not check it.
                        if (SolidSolidCutUtils.CanElementCutElement(beam, oMainBeam, out cfr) && SolidSolidCutUtils.IsAllowedForSolidCut(beam))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(uiApp.ActiveUIDocument.Document, oMainBeam, beam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
                else
                {
                    if (!useCut)
                    {
                        beam.AddCoping(oMainBeam);
                        Parameter param = beam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                        if (param != null)
                            param.Set(copingDistance);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out cfr))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(uiApp.ActiveUIDocument.Document, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
            }

            if (copeMain && !useCut)
            {
                Parameter param = oMainBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                if (param != null)
                    param.Set(copingDistance);
            }
        }



        /// <summary>
        /// Finds intersecting beams the same way as the list overload of MakeCoping2. The
        /// difference is in copeMain cut mode, where the cut direction for each pair is chosen from
        /// how the two location lines meet.
        /// </summary>
        public static void MakeCoping3(FamilyInstance oMainBeam, List<FamilyInstance> otherBeams, double copingDistance, 
            bool copeMain, Autodesk.Revit.UI.UIApplication uiApp, Autodesk.Revit.DB.Document doc, bool useCut = false)
        {
            if (_uiApp == null)
            {
                _uiApp = uiApp;
            }

            List<Autodesk.Revit.DB.Line> lines = BeamUtils.GetBeamEdges(_uiApp.Application.Create, oMainBeam);
            List<FamilyInstance> listBeams = new List<FamilyInstance>();

            foreach (FamilyInstance otherBeam in otherBeams)
            {
                try
                {
                    if (oMainBeam.Id.IntegerValue == otherBeam.Id.IntegerValue)
                        continue;
                    foreach (Autodesk.Revit.DB.Line line in lines)
                    {
                        if (BeamUtils.FindIntersection(_uiApp.Application.Create, line, otherBeam))
                        {
                            listBeams.Add(otherBeam);
                            break;
                        }
                    }
                }
                catch (Exception) { }
            }

            // Read before the loop and outside any try, so the main beam must have a straight
            // LocationCurve, or the call throws to the caller.
            LocationCurve lc = (oMainBeam.Location as LocationCurve);
            Autodesk.Revit.DB.Line beam1Line = (lc.Curve as Autodesk.Revit.DB.Line);

            foreach (FamilyInstance beam in listBeams)
            {
                if (copeMain)
                {
                    if (!useCut)
                    {
                        oMainBeam.AddCoping(beam);
                    }
                    else
                    {
                        LocationCurve lc2 = (beam.Location as LocationCurve);
                        Autodesk.Revit.DB.Line line2 = (lc2.Curve as Autodesk.Revit.DB.Line);

                        // Intersect on the two bounded lines reports Disjoint when the segments
                        // themselves do not meet, for example when the other beam stops short of
                        // the main beam's end.
                        SetComparisonResult result = beam1Line.Intersect(line2);

                        Autodesk.Revit.ApplicationServices.Application app = doc.Application;

                        if (result == SetComparisonResult.Disjoint)
                        {
                            // The main line is extended without bounds to test whether the other
                            // beam's line meets it somewhere beyond the main beam's ends.
                            Autodesk.Revit.DB.Line unboundLine = LineUtils.MakeLineUnbound(beam1Line);
                            XYZ p = IntersectionUtils.GetLinesIntersectionPoint(unboundLine, line2);

                            // When such a point exists, the main beam is cut by the other beam,
                            // the same as when the segments touch.
                            if (p != null)
                            {
                                CutFailureReason cfr = default(CutFailureReason);
                                if (SolidSolidCutUtils.CanElementCutElement(beam, oMainBeam, out cfr) && SolidSolidCutUtils.IsAllowedForSolidCut(beam))
                                {
                                    SolidSolidCutUtils.AddCutBetweenSolids(uiApp.ActiveUIDocument.Document, oMainBeam, beam, CutUtils.CUT_SPLIT_FACES);
                                }
                            }
                            else
                            {
                                // When no point is returned, the roles flip, and the other beam is
                                // cut by the main beam instead.
                                CutFailureReason cfr = default(CutFailureReason);
                                if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out cfr) && SolidSolidCutUtils.IsAllowedForSolidCut(beam))
                                {
                                    SolidSolidCutUtils.AddCutBetweenSolids(uiApp.ActiveUIDocument.Document, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                                }
                            }
                        }
                        else
                        {
                            // Segments that touch or overlap always lead to the main beam being
                            // cut by the other beam.
                            CutFailureReason cfr = default(CutFailureReason);
                            if (SolidSolidCutUtils.CanElementCutElement(beam, oMainBeam, out cfr) && SolidSolidCutUtils.IsAllowedForSolidCut(beam)) 
                            {
                                SolidSolidCutUtils.AddCutBetweenSolids(uiApp.ActiveUIDocument.Document, oMainBeam, beam, CutUtils.CUT_SPLIT_FACES);
                            }
                        }
                    }
                }
                else
                {
                    if (!useCut)
                    {
                        beam.AddCoping(oMainBeam);
                        Parameter param = beam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                        if (param != null)
                            param.Set(copingDistance);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out cfr))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(uiApp.ActiveUIDocument.Document, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
            }

            if (copeMain && !useCut)
            {
                Parameter param = oMainBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                if (param != null)
                    param.Set(copingDistance);
            }
        }


        // get an angle of rotation for horizontal top lines
        private static double FindAngleForTopLineEnd(List<FamilyInstance> oListBeams)
        {
            double angle = 0;

            // Every beam with a location curve is examined, and each one that qualifies overwrites
            // angle, so the last qualifying beam in the list wins. The result is in radians, and
            // it stays 0 when no beam qualifies.
            foreach (FamilyInstance beam in oListBeams)
            {
                LocationCurve lc = (beam.Location as LocationCurve);
                if (lc != null)
                {
                    Autodesk.Revit.DB.Line beam1Line = (lc.Curve as Autodesk.Revit.DB.Line);

                    XYZ beamDirection = beam1Line.Direction;
                    // AngleTo returns a value from 0 to 180 degrees. A result above 90 is folded
                    // back by measuring the reversed direction. For example, direction (-1,-1,0)
                    // gives 135°, and its reverse (1,1,0) gives 45°.
                    double beamAngle = beamDirection.AngleTo(XYZ.BasisX);
                    double degree = beamAngle * 180.0 / Math.PI;
                    if (degree > 90)
                    {
                        beamAngle = (-beamDirection).AngleTo(XYZ.BasisX);
                        degree = beamAngle * 180.0 / Math.PI;
                    }

                    if (Math.Abs(degree - 180.0) < 0.0001)
                    {
                        angle = 0;
                    }

                    // Only angles strictly between 0.1 and 90 degrees are taken. Near-X beams and
                    // beams at exactly 90°, such as (0,1,0), leave the current angle unchanged. In
                    // the (-1,-1,0) example the method returns π/4.
                    if (degree > 0.1 && degree < 90)
                    {
                        angle = beamAngle;
                    }
                }
            }

            return angle;
        }



        /// <summary>
        /// Same search and coping as the single-beam MakeCoping2, but using the passed Document
        /// instead of _uiApp, so it works whether or not CopingAlong2 has run.
        /// </summary>
        public static void MakeCoping2EPP(Autodesk.Revit.DB.Document doc, FamilyInstance oMainBeam,  double copingDistance, bool copeMain, bool useCut = false)
        {
            if (!Core.Core.isBeam(oMainBeam))
                return;

            List<Autodesk.Revit.DB.Line> lines = BeamUtils.GetBeamEdges(doc.Application.Create, oMainBeam);
            List<FamilyInstance> listBeams = new List<FamilyInstance>();

            // Scoped to the passed document rather than the active one, so it can query a document
            // that is not on screen.
            FilteredElementCollector collector = new FilteredElementCollector(doc);

            BoundingBoxXYZ elemBoundingBox = oMainBeam.get_BoundingBox(null);
            Outline myOutLine = null;
            if (elemBoundingBox != null)
            {
                myOutLine = new Outline(elemBoundingBox.Min, elemBoundingBox.Max);

                // Create a filter that uses that bounding box
                Autodesk.Revit.DB.BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(myOutLine, 1.0);

                collector = collector.WherePasses(bbFilter).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }
            else
            {
                collector = collector.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
            }

            ICollection<Element> allelems = collector.ToElements();

            foreach (FamilyInstance otherBeam in allelems)
            {
                try
                {
                    if (!Core.Core.isBeam(otherBeam))
                        continue;
                    if (oMainBeam.Id.IntegerValue == otherBeam.Id.IntegerValue)
                        continue;
                    foreach (Autodesk.Revit.DB.Line line in lines)
                    {
                        if (BeamUtils.FindIntersection(doc.Application.Create, line, otherBeam))
                        {
                            listBeams.Add(otherBeam);
                            break;
                        }
                    }
                }
                catch (Exception) { }
            }

            foreach (FamilyInstance beam in listBeams)
            {
                if (copeMain)
                {
                    if (!useCut)
                    {
                        // Coping mode never checks CanElementCutElement. A pair Revit refuses
                        // would surface as an exception to the caller.
                        oMainBeam.AddCoping(beam);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        if (SolidSolidCutUtils.CanElementCutElement(beam, oMainBeam, out cfr))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(doc, oMainBeam, beam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
                else
                {
                    if (!useCut)
                    {
                        beam.AddCoping(oMainBeam);
                        Parameter param = beam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                        if (param != null)
                            param.Set(copingDistance);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out cfr))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(doc, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
            }

            if (copeMain && !useCut)
            {
                Parameter param = oMainBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                if (param != null)
                    param.Set(copingDistance);
            }
        }



        /// <summary>
        /// Same as MakeCoping2EPP, except the candidates come from the caller's list instead of a
        /// bounding-box query. Core.isBeam and the edge-intersection test are still applied to each
        /// candidate.
        /// </summary>
        public static void MakeCoping2EPP_OnlySpecifiedIntersecting(Autodesk.Revit.DB.Document doc, FamilyInstance oMainBeam,
            List<FamilyInstance> itersectingElements, double copingDistance, bool copeMain, bool useCut = false)
        {
            if (!Core.Core.isBeam(oMainBeam))
                return;

            List<Autodesk.Revit.DB.Line> lines = BeamUtils.GetBeamEdges(doc.Application.Create, oMainBeam);
            List<FamilyInstance> listBeams = new List<FamilyInstance>();

            foreach (FamilyInstance otherBeam in itersectingElements)
            {
                try
                {
                    // Candidates from the list that are not beams are skipped silently rather than
                    // reported.
                    if (!Core.Core.isBeam(otherBeam))
                        continue;
                    if (oMainBeam.Id.IntegerValue == otherBeam.Id.IntegerValue)
                        continue;
                    foreach (Autodesk.Revit.DB.Line line in lines)
                    {
                        if (BeamUtils.FindIntersection(doc.Application.Create, line, otherBeam))
                        {
                            listBeams.Add(otherBeam);
                            break;
                        }
                    }
                }
                catch (Exception) { }
            }

            foreach (FamilyInstance beam in listBeams)
            {
                if (copeMain)
                {
                    if (!useCut)
                    {
                        oMainBeam.AddCoping(beam);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        if (SolidSolidCutUtils.CanElementCutElement(beam, oMainBeam, out cfr))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(doc, oMainBeam, beam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
                else
                {
                    if (!useCut)
                    {
                        beam.AddCoping(oMainBeam);
                        Parameter param = beam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                        if (param != null)
                            param.Set(copingDistance);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, beam, out cfr))
                        {
                            SolidSolidCutUtils.AddCutBetweenSolids(doc, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                        }
                    }
                }
            }

            if (copeMain && !useCut)
            {
                Parameter param = oMainBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                if (param != null)
                    param.Set(copingDistance);
            }
        }



        /// <summary>
        /// Acts on every beam in oListBeams without rechecking its category. The intersection test
        /// applies only when copeMain is false and checkForIntersection is true, so in copeMain
        /// mode the caller's list decides alone.
        /// </summary>
        public static void MakeCoping2EPP3(Autodesk.Revit.DB.Document doc, FamilyInstance oMainBeam, List<FamilyInstance> oListBeams, bool onlyCutWithVoid,
            double copingDistance, bool copeMain, bool useCut = false, bool checkForIntersection = true)
        {
            if (!Core.Core.isBeam(oMainBeam))
                return;

            List<Autodesk.Revit.DB.Line> lines = BeamUtils.GetBeamEdges(doc.Application.Create, oMainBeam);

            // The main beam's location line joins its edges as a probe, so a beam crossed only by
            // the centreline still counts. An arc location gives null and only the edges are used.
            Autodesk.Revit.DB.Line mainLine = (oMainBeam.GetLocationCurveCurve() as Autodesk.Revit.DB.Line);
            if (mainLine != null)
            {
                lines.Add(mainLine);
            }

            foreach (FamilyInstance beam in oListBeams)
            {
                if (copeMain)
                {
                    if (!useCut)
                    {
                        oMainBeam.AddCoping(beam);
                    }
                    else
                    {
                        CutFailureReason cfr = default(CutFailureReason);
                        // With onlyCutWithVoid set, only an instance void cut is attempted, with
                        // the main beam as the element being cut. Otherwise a void cut is tried,
                        // and then a solid cut as well when CanCutSolids allows it.
                        if (onlyCutWithVoid)
                        {
                            if (oMainBeam.CanCutVoids(beam))
                            {
                                try
                                {
                                    // A failing void cut is swallowed, so that pair just stays
                                    // uncut and the loop goes on.
                                    InstanceVoidCutUtils.AddInstanceVoidCut(doc, oMainBeam, beam);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            if (oMainBeam.CanCutVoids(beam))
                            {
                                try
                                {
                                    InstanceVoidCutUtils.AddInstanceVoidCut(doc, oMainBeam, beam);
                                }
                                catch { }
                            }
                            if (oMainBeam.CanCutSolids(beam))
                            {
                                // Unlike the void cut, this call has no try, so an exception from
                                // it reaches the caller, and any transaction-level rollback is up
                                // to that caller.
                                SolidSolidCutUtils.AddCutBetweenSolids(doc, oMainBeam, beam, CutUtils.CUT_SPLIT_FACES);
                            }
                        }
                    }
                }
                else
                {
                    // Set whenever a crossing is found.
                    bool intersects = false;

                    // Set to false, the intersection test is skipped and every listed beam is
                    // treated as crossing the main beam.
                    if (checkForIntersection)
                    {
                        foreach (Autodesk.Revit.DB.Line line in lines)
                        {
                            if (BeamUtils.FindIntersection(doc.Application.Create, line, beam))
                            {
                                intersects = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        intersects = true;
                    }

                    // Beams that fail the test get neither coping nor a cut, and the loop moves on
                    // to the next beam.
                    if (intersects)
                    {
                        if (!useCut)
                        {
                            beam.AddCoping(oMainBeam);
                            Parameter param = beam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                            if (param != null)
                                param.Set(copingDistance);
                        }
                        else
                        {
                            CutFailureReason cfr = default(CutFailureReason);
                            if (onlyCutWithVoid)
                            {
                                if (beam.CanCutVoids(oMainBeam))
                                {
                                    try
                                    {
                                        // Here the roles reverse: the listed beam is the element
                                        // being cut, and the main beam is the cutting instance.
                                        InstanceVoidCutUtils.AddInstanceVoidCut(doc, beam, oMainBeam);
                                    }
                                    catch { }
                                }
                            }
                            else
                            {
                                if (beam.CanCutVoids(oMainBeam))
                                {
                                    try
                                    {
                                        InstanceVoidCutUtils.AddInstanceVoidCut(doc, beam, oMainBeam);
                                    }
                                    catch { }
                                }
                                if (beam.CanCutSolids(oMainBeam))
                                {
                                    SolidSolidCutUtils.AddCutBetweenSolids(doc, beam, oMainBeam, CutUtils.CUT_SPLIT_FACES);
                                }
                            }
                        }
                    }
                }
            }

            // As in the other variants, the main beam receives the distance once, whether or not
            // any beam in the list was coped.
            if (copeMain && !useCut)
            {
                Parameter param = oMainBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);
                if (param != null)
                    param.Set(copingDistance);
            }
        }
    }
}
