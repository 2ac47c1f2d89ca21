/*
 * Copes, cuts and parameter-trims the members of selected Revit trusses. CopingAlong takes the
 * selection, asks for one coping distance and calls MakeCoping. For each truss, MakeCoping clears
 * existing cuts between members and then runs the web pass (MakeCopingMembers) and the chord pass
 * (MakeCopingCords) in the chosen order. MakeCopingByParameters instead resets the members' cut
 * parameters, walks the truss junctions, picks a main web at each and writes depths and angles
 * into family parameters, then cuts chords of non-metal trusses. Both routes share a per-truss
 * dictionary of member pairs already handled so later passes skip them, and since SubTransactions
 * and parameter writes need an open Transaction, the caller must start one first.
 */
using BelveTra.Revit.SortAndCope.Forms;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Geometry;
using BelveTra.Revit.SortAndCope.Core;
using BelveTra.Revit.SortAndCope.Properties;
using BelveTra.Revit.SortAndCope.Classes;
using BelveTra.Revit.SortAndCope.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Utilities;

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{    
    public class ExternalCommandCopingTrussRT
    {
        /// <summary>
        /// Names of the yes/no parameters CheckForLeftRightChords reads on both chords; they are
        /// public fields, so they can be changed before a run.
        /// </summary>
        public string ParameterName_Left = "Left";
        public string ParameterName_Right = "Right";

        /// <summary>
        /// Cast to BuiltInParameter in NumberAndCountElements, where each node's number is written
        /// to it.
        /// </summary>
        private const int NodeNumberParameter = -1013446;

        private UIApplication _uiApp;
        private Autodesk.Revit.ApplicationServices.Application _applicationServices;
        /// <summary>
        /// Taken from the active UI document when the object is built; every SubTransaction,
        /// Regenerate and cut call in this class works on this document.
        /// </summary>
        private Document _document;

        public enum CutCopeOperation
        {
            None = 0,
            Cut = 1,
            Cope = 2,
        }

        public ExternalCommandCopingTrussRT(UIApplication uiApp)
        {
            _uiApp = uiApp;

            _applicationServices = uiApp.ActiveUIDocument.Document.Application;
            _document = uiApp.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Cope all beams by one value
        /// </summary>
        /// <returns></returns>
        public Result CopingAlong()
        {
            // Stays Succeeded unless the selection or the distance dialog leads to an early
            // Cancelled return.
            Result returnResult = Result.Succeeded;

            var optionalParameters = new Dictionary<string, object>();
            var trusses = new List<Truss>();

            var selectedElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            // A single selected element that is not a Truss cancels the whole command with a
            // message, even when trusses were selected as well.
            foreach (Element element in selectedElements)
            {
                if (element is Truss)
                {
                    trusses.Add(element as Truss);
                }
                else
                {
                    UtilitiesSortCope.ShowMessage("message001", Core.Core.FormProgressTitle);

                    return Result.Cancelled;
                }
            }

            if (trusses.Count > 0)
            {
                // The registry keeps the last distance after Document_Length_DUT_ToApi, so it is
                // read (default "0") and passed through Document_Length_DUT_FromApi before the
                // form shows it; both conversions use the active document.
                optionalParameters["CopingDistanceTo"] = Convert.ToDouble(RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")).Document_Length_DUT_FromApi(_uiApp.ActiveUIDocument.Document);

                GetCopingDistanceForm form = new GetCopingDistanceForm(_uiApp.ActiveUIDocument.Document, ref optionalParameters);
                form.ShowDialog();

                // The form's dictionary is read back before the result check; on any result other
                // than OK nothing is saved and nothing is coped.
                optionalParameters = form.m_params;
                if (form.DialogResult != DialogResult.OK)
                {
                    return Result.Cancelled;
                }

                form = null;

                // Converted back with Document_Length_DUT_ToApi; this converted value is both
                // stored for the next run and passed to MakeCoping.
                optionalParameters["CopingDistanceTo"] = Convert.ToDouble(optionalParameters["CopingDistanceTo"]).Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

                RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", Convert.ToString(optionalParameters["CopingDistanceTo"]));

                // Coping is enabled and cutting is not, so every member is coped by the
                // given distance.
                MakeCoping(trusses, (double)optionalParameters["CopingDistanceTo"], false, true);
            }
            else
            {
                // Reached only when nothing was selected, because any non-truss element has
                // already returned above.
                UtilitiesSortCope.ShowMessage("message002", CurrentComponent.Component.DisplayName);
                return Result.Cancelled;
            }

            return returnResult;
        }

        /// <summary>
        /// True only for a member that has the computed volume parameter, is short (length at most
        /// Length_Const times its height) and has either no volume value or a volume of exactly 0.
        /// Example: with height 1, a length of 1.1 is short, so a zero volume gives true; a length
        /// of 1.3 gives false whatever the volume. Any exception gives false.
        /// </summary>
        public static bool IsElementVolumeZero(Element element)
        {
            bool isZero = false;

            try
            {
                var volumeParameter = element.GetParameter(BuiltInParameter.HOST_VOLUME_COMPUTED);

                if (volumeParameter != null)
                {
                    var height = element.GetBeamH();
                    var length = element.GetLocationCurveCurve().ApproximateLength;

                    var isShortMember = length <= Length_Const * height;

                    if (!volumeParameter.HasValue && isShortMember)
                    {
                        isZero = true;
                    }
                    else if (volumeParameter.AsDouble() == 0 && isShortMember)
                    {
                        isZero = true;
                    }
                }
            }
            catch { }

            return isZero;
        }

        /// <summary>
        /// Length-to-height ratio at or below which IsElementVolumeZero treats a member as short;
        /// as a public static, a change applies to every later call.
        /// </summary>
        public static double Length_Const = 1.2;

        /// <summary>
        /// Does nothing unless cutting or coping is requested. Each truss gets a fresh pair
        /// dictionary, so pairs are tracked only within one truss, and existing cuts between its
        /// members are cleared first unless removeCuts is false.
        /// </summary>
        public void MakeCoping(List<Truss> selectedTrusses, double copingDistance, bool cutTrussMembers = false, bool copeTrussMembers = false, bool cutWebsFirst = false, bool removeCuts = true)
        {
            if (cutTrussMembers || copeTrussMembers)
            {    
                for (int i = 0; i < selectedTrusses.Count; i++)
                {
                    var allMembers = new List<FamilyInstance>();
                    var members = new List<FamilyInstance>();
                    var cords = new List<FamilyInstance>();
                    var cordsIds = new List<int>();
                    var webs = new List<FamilyInstance>();
                    
                    // GetTrussMembers fills the five lists. Here members is what the chord pass
                    // tests each chord against, webs is what the web pass walks, and cordsIds lets
                    // the web pass skip chords.
                    selectedTrusses[i].GetTrussMembers(ref allMembers, ref members, ref cords, ref cordsIds, ref webs);

                    if (removeCuts)
                    {
                        RemoveCutsFromAllBeams(allMembers);
                    }

                    var beamsThatWereCuttedOrCoped = new Dictionary<int, List<int>>();

                    var trussLocationLinePlane = selectedTrusses[i].GetTrussLocationLinePlane();

                    // Whichever pass runs first records its pairs first, so the second pass skips
                    // any pair the first has already handled in either direction.
                    if (cutWebsFirst)
                    {
                        MakeCopingMembers(ref beamsThatWereCuttedOrCoped, webs, cordsIds, copingDistance, trussLocationLinePlane, cutTrussMembers, copeTrussMembers);
                        // unboundWithWeb is true here, so a web that only reaches a chord's
                        // extended line is still treated as meeting it.
                        MakeCopingCords(ref beamsThatWereCuttedOrCoped, selectedTrusses[i], cords, cordsIds, members, copingDistance, cutTrussMembers, copeTrussMembers, true);
                    }
                    else
                    {
                        MakeCopingCords(ref beamsThatWereCuttedOrCoped, selectedTrusses[i], cords, cordsIds, members, copingDistance, cutTrussMembers, copeTrussMembers, true);
                        MakeCopingMembers(ref beamsThatWereCuttedOrCoped, webs, cordsIds, copingDistance, trussLocationLinePlane, cutTrussMembers, copeTrussMembers);
                    }
                }
            }
        }

        /// <summary>
        /// Parameter-driven route. Every existing cut is removed, the cut parameters are reset and
        /// the document is regenerated, so the junction geometry read next reflects the cleared
        /// state. Webs are then handled hub by hub. Only non-metal trusses get the chord cut pass;
        /// chords of metal trusses are not cut here.
        /// </summary>
        public void MakeCopingByParameters(List<Truss> selectedTrusses, double copingDistance, bool verticalWebConnection)
        {
            for (int i = 0; i < selectedTrusses.Count; i++)
            {
                var isMetalTruss = selectedTrusses[i].TrussType.IsMetalTrussByMetalTrussParam();

                var allMembers = new List<FamilyInstance>();
                var members = new List<FamilyInstance>();
                var cords = new List<FamilyInstance>();
                var cordsIds = new List<int>();
                var webs = new List<FamilyInstance>();

                selectedTrusses[i].GetTrussMembers(ref allMembers, ref members, ref cords, ref cordsIds, ref webs);

                RemoveCutsFromAllBeams(allMembers);

                try
                {
                    // A failed reset or regeneration is ignored and the run goes on.
                    ResetParameters(allMembers);
                    _document.Regenerate();
                }
                catch { }

                var beamsThatWereCuttedOrCoped = new Dictionary<int, List<int>>();

                var trussLocationLinePlane = selectedTrusses[i].GetTrussLocationLinePlane();

                // Pairs written by the parameter step are recorded in beamsThatWereCuttedOrCoped,
                // and the chord pass below skips them.
                CopeWebEndsByParametersWithGrouping(isMetalTruss, selectedTrusses[i], members, cordsIds, ref beamsThatWereCuttedOrCoped, verticalWebConnection, trussLocationLinePlane);

                if (!isMetalTruss)
                {
                    // Cut-only pass with unboundWithWeb false and onlyWithChordOrInverseWithBeams
                    // true. A chord cuts another beam in the normal direction only when that beam
                    // is also a chord, while reversed cuts still happen.
                    MakeCopingCords(ref beamsThatWereCuttedOrCoped, selectedTrusses[i], cords, cordsIds, members, copingDistance, true, false, false, true);
                }
            }
        }

        /// <summary>
        /// Writes the same false and zero values into every member, covering every key
        /// ComputeAndSetParameterValues can write, so a key not written in this run stays cleared.
        /// A member that fails is skipped and the rest are still reset.
        /// </summary>
        private void ResetParameters(List<FamilyInstance> members)
        {
            try
            {
                var parDic = new Dictionary<string, object>();

                parDic["Cut_Start_HO"] = false;
                parDic["Cut_End_HO"] = false;
                parDic["B_Start"] = 0.0;
                parDic["B_End"] = 0.0;
                parDic["Ch_LSA"] = 0.0;
                parDic["Ch_LEA"] = 0.0;
                parDic["Ch_RSA"] = 0.0;
                parDic["Ch_REA"] = 0.0;
                parDic["B_Left_Start"] = 0.0;
                parDic["B_Left_End"] = 0.0;
                parDic["B_Right_Start"] = 0.0;
                parDic["B_Right_End"] = 0.0;

                foreach (var member in members)
                {
                    try
                    {
                        if (member != null)
                        {
                            member.SetParameterValues(parDic);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds the truss junctions in the truss plane, stores each collected member's slope from
        /// the horizontal plane, then hands the id-to-curve map to ProceedNodeJunctionsForWebs.
        /// ToDictionary needs each member to appear once in membersWithCurvesList; a repeated id
        /// throws ArgumentException.
        /// </summary>
        private void CopeWebEndsByParametersWithGrouping(bool isMetalTruss, Truss truss, List<FamilyInstance> members, List<int> chordsIds, ref Dictionary<int, List<int>> memberCopingMembers, bool verticalWebConnection, Plane trussLocationLinePlane)
        {
            var membersWithCurvesList = new List<FamilyInstanceCurve>();
            var trussNodes = TrussUtils.CollectAllTrussJunctions(members, ref membersWithCurvesList, trussLocationLinePlane);

            if (membersWithCurvesList != null && membersWithCurvesList.Count > 0)
            {
                foreach (FamilyInstanceCurve familyInstanceCurve in membersWithCurvesList)
                {
                    familyInstanceCurve.SetSlopeAngleForInstanceByHorizontalPlane();
                }
            }

            if (trussNodes != null && trussNodes.Count > 0)
            {
                var memeberIdCurveDic = membersWithCurvesList.ToDictionary(x => x.InstanceElement.Id.IntegerValue, y => y.CurveOfInstance);

                ProceedNodeJunctionsForWebs(isMetalTruss, truss, trussNodes, memeberIdCurveDic, chordsIds, ref memberCopingMembers, verticalWebConnection);
            }
        }

        /// <summary>
        /// Visits every ordered pair of members, so each pair is seen twice; once the first visit
        /// removes a cut, the second finds none. A solid-solid cut is removed in the direction the
        /// isCutting flag reports; only when there is none is an instance void cut of beam by
        /// anotherBeam looked for. Each removal has its own SubTransaction, so an exception rolls
        /// back only the removal in progress and stops the remaining pairs, while earlier removals
        /// stay committed.
        /// </summary>
        private void RemoveCutsFromAllBeams(List<FamilyInstance> members)
        {
            SubTransaction transaction = null;
            try
            {
                foreach (var beam in members)
                {
                    foreach (var anotherBeam in members)
                    {
                        bool isCutting;

                        if (beam != null && anotherBeam != null && beam.Id.IntegerValue != anotherBeam.Id.IntegerValue)
                        {
                            if (SolidSolidCutUtils.CutExistsBetweenElements(beam, anotherBeam, out isCutting))
                            {
                                transaction = new SubTransaction(_document);
                                transaction.Start();

                                RemoveCutBetweenBeams(beam, anotherBeam, isCutting);

                                transaction.Commit();
                            }
                            else if (InstanceVoidCutUtils.InstanceVoidCutExists(beam, anotherBeam))
                            {
                                transaction = new SubTransaction(_document);
                                transaction.Start();

                                RemoveVoidCutBetweenBeams(beam, anotherBeam);

                                transaction.Commit();
                            }
                        }
                    }
                }
            }
            catch
            {
                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                {
                    transaction.RollBack();
                }
            }
        }

        /// <summary>
        /// Variant limited to solid-solid cuts between members of zeroVolumeMembers and any member
        /// of allMembers; void cuts are not touched. Failure handling is the same as in the
        /// overload above.
        /// </summary>
        private void RemoveCutsFromAllBeams(List<FamilyInstance> zeroVolumeMembers, List<FamilyInstance> allMembers)
        {
            SubTransaction transaction = null;
            try
            {
                foreach (var beam in zeroVolumeMembers)
                {
                    foreach (var anotherBeam in allMembers)
                    {
                        bool isCutting;

                        if (beam != null && anotherBeam != null && beam.Id.IntegerValue != anotherBeam.Id.IntegerValue)
                        {
                            if (SolidSolidCutUtils.CutExistsBetweenElements(beam, anotherBeam, out isCutting))
                            {
                                transaction = new SubTransaction(_document);
                                transaction.Start();

                                RemoveCutBetweenBeams(beam, anotherBeam, isCutting);

                                transaction.Commit();
                            }
                        }
                    }
                }
            }
            catch
            {
                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                {
                    transaction.RollBack();
                }
            }
        }
        
        
        /// <summary>
        /// Returns the ids of the non-null chords in list order; a null list gives an empty list.
        /// </summary>
        private static List<int> CollectCordsIds(List<FamilyInstance> cords)
        {
            var cordsIds = new List<int>();

            if (cords != null)
            {
                foreach (FamilyInstance cord in cords)
                {
                    if (cord != null && cord.Id != null)
                    {
                        cordsIds.Add(cord.Id.IntegerValue);
                    }
                }
            }
            

            return cordsIds;
        }

        /// <summary>
        /// Runs MakeCoping4Selected once for each beam not listed in cordsIds, each inside its own
        /// SubTransaction that is committed even when nothing changed. A null or empty cordsIds
        /// skips nothing.
        /// </summary>
        public void MakeCopingMembers(ref Dictionary<int, List<int>> memberCopingMembers, List<FamilyInstance> allBeams, List<int> cordsIds, double copingDistance, Plane trussLocationLinePlane, bool cutTrussMembers = false, bool copeTrussMembers = false)
        {            
            foreach (var beam in allBeams)
            {
                if (cordsIds != null && cordsIds.Count > 0 && beam != null && beam.Id != null && cordsIds.Contains(beam.Id.IntegerValue))
                {
                    continue;
                }

                var transaction = new SubTransaction(_document);
                transaction.Start();

                MakeCoping4Selected(ref memberCopingMembers, beam, copingDistance, allBeams, trussLocationLinePlane, cutTrussMembers, copeTrussMembers);

                transaction.Commit();                
            }
        }

        /// <summary>
        /// Copes or cuts one web against every other web in lstBeams. The web must be a beam with
        /// TrussWeb usage and must not stand at a right angle to the truss plane (within 0.001 rad
        /// of π/2); otherwise the method returns at once.
        /// </summary>
        private void MakeCoping4Selected(ref Dictionary<int, List<int>> memberCopingMembers, FamilyInstance oBeam, double copingDistance, List<FamilyInstance> lstBeams, Plane trussLocationLinePlane, bool cutTrussMembers = false, bool copeTrussMembers = false)
        {
            if (!oBeam.isBeam())
            {
                return;
            }

            if (oBeam.StructuralUsage != StructuralInstanceUsage.TrussWeb)
            {
                return;
            }

            if (cutTrussMembers)
            {
                if (oBeam.StructuralUsage == StructuralInstanceUsage.TrussChord)
                {
                    return;
                }
            }
            var angleWithMainBeam = oBeam.GetAngleWithPlain(trussLocationLinePlane);

            if (System.Math.Abs(Math.PI / 2 - angleWithMainBeam) < 0.001)
            {
                return;
            }

            var location = oBeam.Location as LocationCurve;
            Line oMainLine = null;

            XYZ startPoint = null;
            XYZ endPoint = null;

            if (location.Curve is Line)
            {
                oMainLine = location.Curve as Line;
                startPoint = oMainLine.GetEndPoint(0);
                endPoint = oMainLine.GetEndPoint(1);
            }

            foreach (var beam in lstBeams)
            {
                try
                {
                    if (!beam.isBeam())
                    {
                        continue;
                    }

                    if (beam.StructuralUsage != StructuralInstanceUsage.TrussWeb)
                    {
                        continue;
                    }

                    // A pair recorded in either direction, by this pass or an earlier one, is
                    // skipped.
                    if (CheckIfAlreadyCopedCuted(memberCopingMembers, oBeam, beam))
                    {
                        continue;
                    }

                    var location2 = beam.Location as LocationCurve;

                    if (location2.Curve is Line)
                    {
                        var oLine = location2.Curve as Line;
                        // The lines' own intersection is tried first; when they do not meet, a
                        // point found from their closest end points is used.
                        var intersectionPoint = BelveTra.Geometry.IntersectionUtils.GetLinesIntersectionPoint(oLine, oMainLine, 9);

                        if (intersectionPoint == null)
                        {
                            intersectionPoint = BelveTra.Geometry.IntersectionUtils.GetIntersectionPointByMinimumDistanceBetweenEndPoints(oLine, oMainLine);
                        }

                        if (intersectionPoint != null)
                        {
                            var angleWithPlain = beam.GetAngleWithPlain(trussLocationLinePlane);

                            // A pair goes on only when oBeam's angle to the truss plane is not
                            // larger than the other web's, so the web with the smaller angle does
                            // the processing for the pair.
                            if (angleWithMainBeam > angleWithPlain)
                            {                                
                                continue;
                            }

                            // The two webs swap roles when CheckIfReversedCopeCutNeeded finds the
                            // other web vertical, perpendicular to oBeam and meeting it at one of
                            // its own ends.
                            var makeReversCoping = CheckIfReversedCopeCutNeeded(intersectionPoint, oBeam, oMainLine, beam, oLine);

                            if (copeTrussMembers)
                            {
                                double beamMainHalfWidth = beam.GetBeamBTransformed() / 2;
                                double shift = 0;

                                double angleIntersection = beam.Angle(oBeam);

                                if (System.Math.Abs(angleIntersection - Math.PI / 2) > 0.001)
                                {
                                    if (angleIntersection > Math.PI / 2)
                                    {
                                        angleIntersection = Math.PI - angleIntersection;
                                    }

                                    var beamWidth = oBeam.GetBeamBTransformed();

                                    shift = beamMainHalfWidth / Math.Sin(angleIntersection) +
                                        beamWidth / 2 / Math.Tan(angleIntersection);
                                }
                                else
                                {
                                    shift = beamMainHalfWidth;
                                }

                                // Only the normal direction is recorded in the pair dictionary; a
                                // reversed cope is not recorded.
                                if (!makeReversCoping)
                                {
                                    oBeam.AddCoping(beam);
                                    AddCutCopeMemeberForBeam(ref memberCopingMembers, oBeam, beam);
                                }
                                else
                                {
                                    beam.AddCoping(oBeam);
                                }

                                // The coping distance goes into oBeam's built-in coping parameter
                                // when its family has one, in either direction.
                                var copeParameter = oBeam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);

                                if (copeParameter != null)
                                {
                                    copeParameter.Set(copingDistance);
                                }

                            }
                            else if (cutTrussMembers)
                            {
                                // CutBeams makes its first argument cut its second; each direction
                                // records the cutting member as the dictionary key.
                                if (!makeReversCoping)
                                {
                                    CutBeams(beam, oBeam);
                                    AddCutCopeMemeberForBeam(ref memberCopingMembers, beam, oBeam);
                                }
                                else
                                {
                                    CutBeams(oBeam, beam);
                                    AddCutCopeMemeberForBeam(ref memberCopingMembers, oBeam, beam);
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
        /// Here oMainBeam and oMainLine are the member tested against oBeam. A reversal is needed
        /// only when both are TrussWeb, their lines are perpendicular, oMainLine is vertical and
        /// the intersection lies within 0.0001 of one of oMainLine's ends.
        /// </summary>
        private static bool CheckIfReversedCopeCutNeeded(XYZ intersectionPoint, FamilyInstance oBeam, Line oLine, FamilyInstance oMainBeam, Line oMainLine)
        {
            bool makeReversCope = false;

            if (oBeam.StructuralUsage == StructuralInstanceUsage.TrussWeb)
            {
                if (oMainBeam.StructuralUsage == StructuralInstanceUsage.TrussWeb)
                {
                    if (oLine.IsLinesPerpendicular(oMainLine))
                    {
                        if (oMainLine.IsCurveVertical())
                        {
                            if (intersectionPoint.DistanceTo(oMainLine.GetEndPoint(0)) < 0.0001 ||
                                intersectionPoint.DistanceTo(oMainLine.GetEndPoint(1)) < 0.0001)
                            {
                                makeReversCope = true;
                            }
                        }
                    }
                }
            }

            return makeReversCope;
        }        

        /// <summary>
        /// Runs MakeCopingTrussChord for each chord in its own SubTransaction, collecting
        /// chord-to-chord copes and the extension values they replaced. After every chord is done,
        /// outside the sub-transactions, those copes are removed and the values put back, so
        /// chord-to-chord copes do not survive the pass and those chords get their earlier
        /// extension values again.
        /// </summary>
        public void MakeCopingCords(ref Dictionary<int, List<int>> memberCopingMembers, Truss truss, List<FamilyInstance> cords, List<int> cordsIds, List<FamilyInstance> allBeams, double copingDistance, 
            bool cutTrussMembers = false, bool copeTrussMembers = false, bool unboundWithWeb = true, bool onlyWithChordOrInverseWithBeams = false)
        {
            List<CopingInfo> copings2Remove = new List<CopingInfo>();
            ParameterInfoList removeParameterInfoList = new ParameterInfoList();

            foreach (var cord in cords)
            {
                var transaction = new SubTransaction(_document);
                transaction.Start();

                MakeCopingTrussChord(ref memberCopingMembers, truss, cord, cordsIds, allBeams, copingDistance, ref copings2Remove, ref removeParameterInfoList, cutTrussMembers, copeTrussMembers, onlyWithChordOrInverseWithBeams, unboundWithWeb);                

                transaction.Commit();
            }            

            foreach (CopingInfo copingInfo in copings2Remove)
            {
                copingInfo.CutBeam.RemoveCoping(copingInfo.MainBeam);                
            }

            if (removeParameterInfoList != null)
            {
                if (removeParameterInfoList.Parameters != null)
                {
                    // Each listed parameter is reset to the value recorded before the cope, the
                    // last first, so a chord coped twice gets its first value back.
                    foreach (ParameterInfo parInfo in Enumerable.Reverse(removeParameterInfoList.Parameters))
                    {
                        parInfo.Element.SetParameterValue(parInfo.ParameterName, parInfo.Value);                        
                    }
                }
            }
        }

        /// <summary>
        /// Cope or cut truss chord
        /// </summary>
        /// <param name="memberCopingMembers"></param>
        /// <param name="truss"></param>
        /// <param name="oMainBeam"></param>
        /// <param name="cordsIds"></param>
        /// <param name="allBeams"></param>
        /// <param name="copingDistance"></param>
        /// <param name="copings2Remove"></param>
        /// <param name="removeParameterInfoList"></param>
        /// <param name="cutTrussMembers"></param>
        /// <param name="copeTrussMembers"></param>
        /// <param name="onlyWithChordOrInverseWithBeams">If true makes cutting or coping of web to chord or chord to beam</param>
        /// <param name="unboundWithWeb"></param>
        public void MakeCopingTrussChord(ref Dictionary<int, List<int>> memberCopingMembers, Truss truss, FamilyInstance oMainBeam, List<int> cordsIds, List<FamilyInstance> allBeams, double copingDistance, 
            ref List<CopingInfo> copings2Remove, ref ParameterInfoList removeParameterInfoList, bool cutTrussMembers = false, bool copeTrussMembers = false, bool onlyWithChordOrInverseWithBeams = false, bool unboundWithWeb = true)
        {
            if (!oMainBeam.isBeam())
            {
                return;
            }

            var location = oMainBeam.Location as LocationCurve;
            Line oMainLine = null;

            XYZ startPoint = null;
            XYZ endPoint = null;

            // Half the main member's width; the extension shift below starts from it.
            var beamMainHalfWidth = oMainBeam.GetBeamBTransformed() / 2;

            if (location.Curve is Line)
            {
                oMainLine = location.Curve as Line;
                startPoint = oMainLine.GetEndPoint(0);
                endPoint = oMainLine.GetEndPoint(1);
            }

            // True only when the truss reports the main member as a bottom chord; any failure
            // leaves it false.
            bool mainIsChord = false;

            try
            {
                var memberInfo = truss.GetTrussMemberInfo(oMainBeam.Id);

                if (memberInfo.memberTypeKey == TrussMemberType.BottomChord)
                {
                    mainIsChord = true;
                }
            }
            catch { }
            
            foreach (var beam in allBeams)
            {             
                try
                {
                    if (!beam.isBeam())
                    {
                        continue;
                    }                                      

                    // Pairs already handled in either direction are skipped.
                    if (CheckIfAlreadyCopedCuted(memberCopingMembers, oMainBeam, beam))
                    {
                        continue;
                    }

                    var isTrussChord = false;
                    var localIsMainChord = false;
                    // Chords in cordsIds are handled only when the main member is a bottom chord.
                    // Then only members typed Web or BottomChord go on and the main member itself
                    // is skipped; a bottom chord with TrussChord usage is marked localIsMainChord,
                    // and a web-typed member with TrussChord usage is marked isTrussChord. When
                    // the main member is not a bottom chord, every chord is skipped. A failing
                    // member lookup skips that member.
                    if (cordsIds != null && cordsIds.Count > 0 && beam != null && beam.Id != null && cordsIds.Contains(beam.Id.IntegerValue))
                    {                                    
                        if (mainIsChord && cordsIds.Contains(beam.Id.IntegerValue))
                        {
                            try
                            {
                                var memberInfo = truss.GetTrussMemberInfo(beam.Id);
                                if (memberInfo.memberTypeKey != TrussMemberType.Web && memberInfo.memberTypeKey != TrussMemberType.BottomChord)
                                {
                                    continue;
                                }

                                if (memberInfo.memberTypeKey == TrussMemberType.BottomChord && beam.StructuralUsage == StructuralInstanceUsage.TrussChord)
                                {
                                    if (oMainBeam.Id == beam.Id)
                                    {
                                        continue;
                                    }
                                    localIsMainChord = true;
                                }
                                else if (memberInfo.memberTypeKey == TrussMemberType.Web && beam.StructuralUsage == StructuralInstanceUsage.TrussChord)
                                {
                                    isTrussChord = true;
                                }
                            }
                            catch 
                            {                                
                                continue;
                            }                            
                        }
                        else
                        {
                            continue;
                        }
                    }
                    
                    if ((beam.Location as LocationCurve) != null)
                    {
                        var location2 = beam.Location as LocationCurve;

                        if (location2.Curve is Line)
                        {
                            var oLine = location2.Curve as Line;
                            // Same two-step intersection as in the web pass, with the main line
                            // first.
                            var intersectionPoint = BelveTra.Geometry.IntersectionUtils.GetLinesIntersectionPoint(oMainLine, oLine, 9);

                            if (intersectionPoint == null)
                            {
                                intersectionPoint = BelveTra.Geometry.IntersectionUtils.GetIntersectionPointByMinimumDistanceBetweenEndPoints(oMainLine, oLine);
                            }

                            var isCuttingBeOnElementIntersection = false;

                            // Two bottom chords go on only when their lines cross away from the
                            // main chord's ends. Meeting end to end, or not meeting at all, skips
                            // the pair unless their solids intersect, and that check is made only
                            // when the lines have no intersection point.
                            if (mainIsChord && localIsMainChord)
                            {
                                if (intersectionPoint == null)
                                {
                                    isCuttingBeOnElementIntersection = CheckIfChordsIntersectByElementIntersectionFilter(oMainBeam, beam);
                                }

                                if (intersectionPoint == null || startPoint.IsTwoPointsEqual(intersectionPoint) || endPoint.IsTwoPointsEqual(intersectionPoint) ||
                                    (startPoint.DistanceTo(intersectionPoint) <= 0.0001 && endPoint.DistanceTo(intersectionPoint) <= 0.0001))
                                {
                                    if (!isCuttingBeOnElementIntersection)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // With unboundWithWeb, a web whose line misses the main line can still
                            // use an end that lies on the main line's unbounded extension.
                            if (unboundWithWeb)
                            {
                                if (intersectionPoint == null && beam.StructuralUsage == StructuralInstanceUsage.TrussWeb)
                                {
                                    intersectionPoint = GetIntersectionPointByLenghteningLinesByMinimalDistance(oMainLine, oLine);
                                }
                            }

                            bool isCuttingBeOnLeftRightParameters = false;

                            // A web-typed chord with no intersection point goes on only when both
                            // chords share a set Left or Right flag and their solids intersect.
                            if (intersectionPoint == null && mainIsChord && isTrussChord)
                            {
                                isCuttingBeOnLeftRightParameters = CheckForLeftRightChords(oMainBeam, beam);

                                if (isCuttingBeOnLeftRightParameters)
                                {
                                    isCuttingBeOnLeftRightParameters = CheckIfChordsIntersectByElementIntersectionFilter(oMainBeam, beam);
                                }
                            }                            

                            if ((intersectionPoint != null || (intersectionPoint == null && isCuttingBeOnLeftRightParameters)) || intersectionPoint == null && isCuttingBeOnElementIntersection)
                            {
                                string param_end = null;
                                double value_end = 0;
                                // The beam's current start and end extension parameter names and
                                // values are read before any change, so a chord-to-chord cope can
                                // be undone later.
                                SortCopeUtilities.GetStartExtension(beam, ref param_end, ref value_end);

                                string param_start = null;
                                double value_start = 0;
                                SortCopeUtilities.GetEndExtension(beam, ref param_start, ref value_start);

                                double shift = 0;

                                // The shift extends the beam end past the main member: half the
                                // main width over sin θ plus half the beam width over tan θ, with
                                // θ folded to at most π/2. Example: main width 0.5, beam width
                                // 0.4, θ = 120° folded to 60° gives 0.25/0.866 + 0.2/1.732 ≈ 0.289
                                // + 0.115 = 0.404. Within 0.001 rad of a right angle, the shift is
                                // just 0.25.
                                double angleIntersection = oMainBeam.Angle(beam);
                                
                                if (System.Math.Abs(angleIntersection - Math.PI / 2) > 0.001)
                                {                                    
                                    if (angleIntersection > Math.PI / 2)
                                    {
                                        angleIntersection = Math.PI - angleIntersection;
                                    }

                                    var beamWidth = beam.GetBeamBTransformed();                                 
                                    
                                    shift = beamMainHalfWidth / Math.Sin(angleIntersection) + 
                                        beamWidth / 2 / Math.Tan(angleIntersection);
                                }
                                else
                                {
                                    shift = beamMainHalfWidth;
                                }

                                // The extension goes on whichever end of the beam lies within
                                // 0.001 of the main line. When neither does, the beam is skipped
                                // unless cutting is on, in which case it goes on to the cut with
                                // no extension.
                                if (System.Math.Abs(oMainLine.Project(oLine.GetEndPoint(0)).Distance) < 0.001)
                                {
                                    SortCopeUtilities.SetStartExtension(beam, shift);
                                }
                                else if (System.Math.Abs(oMainLine.Project(oLine.GetEndPoint(1)).Distance) < 0.001)
                                {
                                    SortCopeUtilities.SetEndExtension(beam, shift);
                                }
                                else
                                {
                                    if (!cutTrussMembers)
                                    {
                                        continue;
                                    }
                                }

                                // Coping: the beam is coped against the main member and the pair
                                // is recorded with the beam as key. For a beam with TrussChord
                                // usage, the cope and both extension values are queued for undoing
                                // in MakeCopingCords. The coping distance goes into the beam's
                                // coping parameter when present.
                                if (copeTrussMembers)
                                {
                                    beam.AddCoping(oMainBeam);
                                    AddCutCopeMemeberForBeam(ref memberCopingMembers, beam, oMainBeam);

                                    if (beam.StructuralUsage == StructuralInstanceUsage.TrussChord)
                                    {
                                        copings2Remove.Add(new CopingInfo(beam, oMainBeam));

                                        removeParameterInfoList.AddParameter(beam, param_end, value_end);
                                        removeParameterInfoList.AddParameter(beam, param_start, value_start);                                        
                                    }                                    

                                    var copeParameter = beam.GetParameter(BuiltInParameter.STRUCTURAL_COPING_DISTANCE);

                                    if (copeParameter != null)
                                    {
                                        copeParameter.Set(copingDistance);
                                    }
                                }
                                else if (cutTrussMembers)
                                {
                                    if (!CheckForReverseCutting(oMainLine, oLine, beam))
                                    {
                                        if (!onlyWithChordOrInverseWithBeams || cordsIds.Contains(beam.Id.IntegerValue))
                                        {
                                            CutBeams(oMainBeam, beam);
                                            AddCutCopeMemeberForBeam(ref memberCopingMembers, oMainBeam, beam);
                                        }
                                    }
                                    else
                                    {
                                        CutBeams(beam, oMainBeam);
                                        AddCutCopeMemeberForBeam(ref memberCopingMembers, beam, oMainBeam);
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
        /// True when either member passes an ElementIntersectsElementFilter built on the other;
        /// both directions are tried, and any exception gives false.
        /// </summary>
        private static bool CheckIfChordsIntersectByElementIntersectionFilter(FamilyInstance oMainBeam, FamilyInstance oBeam)
        {
            bool result = false;

            try
            {
                var filter = new ElementIntersectsElementFilter(oBeam);

                if (!filter.PassesFilter(oMainBeam))
                {
                    var filter2 = new ElementIntersectsElementFilter(oMainBeam);
                    if (filter2.PassesFilter(oBeam))
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            
            return result;
        }

        /// <summary>
        /// True when both members have the Left parameter as a yes/no parameter set to 1, or
        /// failing that both have Right set to 1. A missing parameter, or one of another data type,
        /// counts as not set; exceptions give false.
        /// </summary>
        private bool CheckForLeftRightChords(FamilyInstance oMainBeam, FamilyInstance oBeam)
        {
            bool result = false;            

            try
            {
                var paramLeft1 = oBeam.GetParameter(ParameterName_Left);

                var paramLeft2 = oMainBeam.GetParameter(ParameterName_Left);

                if (paramLeft1 != null && paramLeft1.Definition.GetDataType() == SpecTypeId.Boolean.YesNo &&
                    paramLeft2 != null && paramLeft2.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                {
                    if (paramLeft1.AsInteger() == 1 && paramLeft2.AsInteger() == 1)
                    {
                        result = true;
                    }
                }
                
                if (!result)
                {
                    var paramRight1 = oBeam.GetParameter(ParameterName_Right);

                    var paramRight2 = oMainBeam.GetParameter(ParameterName_Right);

                    if (paramRight1 != null && paramRight1.Definition.GetDataType() == SpecTypeId.Boolean.YesNo &&
                        paramRight2 != null && paramRight2.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                    {
                        if (paramRight1.AsInteger() == 1 && paramRight2.AsInteger() == 1)
                        {
                            result = true;
                        }                        
                    }
                }
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// Returns an end of oLine lying within 0.001 of oMainLine extended without bounds, trying
        /// the start end first, or null. Example: a web that ends just beyond the end of a chord,
        /// on the chord's line, gives that web end.
        /// </summary>
        private XYZ GetIntersectionPointByLenghteningLinesByMinimalDistance(Line oMainLine, Line oLine)
        {
            XYZ result = null;
            try
            {
                var oLineUnbound = oMainLine.MakeLineUnbound();

                var oPoint1 = oLine.GetEndPoint(0);
                var oPoint2 = oLine.GetEndPoint(1);

                var pointUnbounded1 = oLineUnbound.GetPointProjectedPerpendicular(oPoint1);
                var pointUnbounded2 = oLineUnbound.GetPointProjectedPerpendicular(oPoint2);

                if (pointUnbounded1 != null && pointUnbounded2 != null)
                {
                    if (oPoint1.DistanceTo(pointUnbounded1) < 0.001)
                    {
                        result = oPoint1;
                    }
                    else
                    {
                        if (oPoint2.DistanceTo(pointUnbounded2) < 0.001)
                        {
                            result = oPoint2;
                        }
                    }
                }
            }
            catch
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Looks the pair up in both directions, so a record of (A, B) also blocks (B, A). A null
        /// dictionary or any exception gives false.
        /// </summary>
        private bool CheckIfAlreadyCopedCuted(Dictionary<int, List<int>> memberCopingMembers, FamilyInstance oMainBeam, FamilyInstance oBeam)
        {
            bool alreadyCopedCuted = false;

            try
            {
                if (memberCopingMembers != null &&
                    memberCopingMembers.ContainsKey(oMainBeam.Id.IntegerValue) &&
                    memberCopingMembers[oMainBeam.Id.IntegerValue] != null &&
                    memberCopingMembers[oMainBeam.Id.IntegerValue].Count > 0 &&
                    memberCopingMembers[oMainBeam.Id.IntegerValue].Contains(oBeam.Id.IntegerValue))
                {
                    alreadyCopedCuted = true;
                }

                if (!alreadyCopedCuted)
                {
                    if (memberCopingMembers != null &&
                    memberCopingMembers.ContainsKey(oBeam.Id.IntegerValue) &&
                    memberCopingMembers[oBeam.Id.IntegerValue] != null &&
                    memberCopingMembers[oBeam.Id.IntegerValue].Count > 0 &&
                    memberCopingMembers[oBeam.Id.IntegerValue].Contains(oMainBeam.Id.IntegerValue))
                    {
                        alreadyCopedCuted = true;
                    }
                }
            }
            catch
            {

            }

            return alreadyCopedCuted;
        }

        /// <summary>
        /// Records under oMainBeam's id that it has been cut or coped with oBeam, creating the
        /// dictionary or the list as needed; a repeated pair is not added twice. Only this
        /// direction is stored, and CheckIfAlreadyCopedCuted checks both.
        /// </summary>
        private void AddCutCopeMemeberForBeam(ref Dictionary<int, List<int>> memberCopingMembers, FamilyInstance oMainBeam, FamilyInstance oBeam)
        {
            try
            {
                if (memberCopingMembers == null)
                {
                    memberCopingMembers = new Dictionary<int, List<int>>();
                }

                if (!memberCopingMembers.ContainsKey(oMainBeam.Id.IntegerValue))
                {
                    memberCopingMembers.Add(oMainBeam.Id.IntegerValue, new List<int>());
                }

                if (!memberCopingMembers[oMainBeam.Id.IntegerValue].Contains(oBeam.Id.IntegerValue))
                {
                    memberCopingMembers[oMainBeam.Id.IntegerValue].Add(oBeam.Id.IntegerValue);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// True when the location lines of the main chord and oBeam intersect with an Overlap
        /// result; a non-curve or non-line location gives false.
        /// </summary>
        private static bool CheckIfChordsOvelap(Line oMainLine, FamilyInstance oBeam)
        {
            if (oBeam.Location is LocationCurve)
            {
                var location = oBeam.Location as LocationCurve;

                if (location.Curve is Line)
                {
                    var oLine = location.Curve as Line;

                    var comparisonResult = oMainLine.Intersect(oLine);

                    if (comparisonResult == SetComparisonResult.Overlap)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether the beam should cut the main member rather than be cut by it. The main
        /// line, or failing that its unbounded extension, is intersected with oLine. Reversal holds
        /// when both ends of oLine lie at least half of oBeam's height from that point. Example:
        /// height 1, a beam 4 long crossed at its middle has both ends 2 away, and 2 ≥ 0.5 gives
        /// true; a crossing at an end gives a distance of 0 and false.
        /// </summary>
        private bool CheckForReverseCutting(Line oMainLine, Line oLine, FamilyInstance oBeam)
        {
            bool reverseCutting = false;

            try
            {
                double halfHeight = oBeam.GetBeamH();
                halfHeight /= 2;

                var intersectionPoint = BelveTra.Geometry.IntersectionUtils.GetLinesIntersectionPoint(oMainLine, oLine, 9);

                if (intersectionPoint == null)
                {
                    var oMainLineUnbound = oMainLine.MakeLineUnbound();
                    intersectionPoint = BelveTra.Geometry.IntersectionUtils.GetLinesIntersectionPoint(oMainLineUnbound, oLine, 9);
                }

                if (intersectionPoint != null)
                {
                    var startPoint = oLine.GetEndPoint(0);
                    var endPoint = oLine.GetEndPoint(1);

                    if ((startPoint.DistanceTo(intersectionPoint) > halfHeight || DoubleUtilities.IsDoublesEqual(startPoint.DistanceTo(intersectionPoint), halfHeight)) &&
                        (endPoint.DistanceTo(intersectionPoint) > halfHeight || DoubleUtilities.IsDoublesEqual(endPoint.DistanceTo(intersectionPoint), halfHeight)))
                    {
                        reverseCutting = true;
                    }
                }
            }
            catch
            {

            }

            return reverseCutting;
        }

        /// <summary>
        /// For each truss, finds the junctions and stores each member's slope from the horizontal
        /// plane. At each hub with at least two elements and with both webs and chords, each web
        /// gets the slope and flange values for the end at the hub, plus a Top or Bottom Slope. A
        /// failure at one hub moves on to the next; a failure outside the hub loop ends the
        /// remaining trusses.
        /// </summary>
        public static void SetSlopesForMembersOfTrusses(List<Truss> selectedTrusses)
        {
            try
            {
                for (var i = 0; i < selectedTrusses.Count; i++)
                {                    
                    var trussLcPlane = selectedTrusses[i].GetTrussLocationLinePlane();

                    var isMetalTruss = selectedTrusses[i].TrussType.IsMetalTrussByMetalTrussParam();

                    var allMembers = new List<FamilyInstance>();
                    var members = new List<FamilyInstance>();
                    var chords = new List<FamilyInstance>();
                    var chordsIds = new List<int>();
                    var webs = new List<FamilyInstance>();

                    selectedTrusses[i].GetTrussMembers(ref allMembers, ref members, ref chords, ref chordsIds, ref webs);

                    //Set horizontal slope angle for members

                    var membersWithCurvesList = new List<FamilyInstanceCurve>();
                    var trussNodes = TrussUtils.CollectAllTrussJunctions(members, ref membersWithCurvesList, trussLcPlane);

                    //Set slope angle for FamilyInstanceCurve objects in membersWithCurvesList
                    if (membersWithCurvesList != null && membersWithCurvesList.Count > 0)
                    {
                        foreach(FamilyInstanceCurve familyInstanceCurve in membersWithCurvesList)
                        {
                            familyInstanceCurve.SetSlopeAngleForInstanceByHorizontalPlane();
                        }
                    }

                    //Go through all nodes in the truss
                    if (trussNodes != null && trussNodes.Count > 0)
                    {
                        var trussLcCurve = selectedTrusses[i].GetLocationCurveCurve();
                        var planeNormal = trussLcCurve.GetVectorOfCurve().CrossProduct(XYZ.BasisZ);
                        
                        // Despite its name, this map is keyed by every member in
                        // membersWithCurvesList, and AddMissingLocationLine adds any web still
                        // missing.
                        var chordsDictionary = membersWithCurvesList.ToDictionary(x => x.InstanceElement.Id.IntegerValue, y => y.CurveOfInstance);

                        foreach (AgaHub agaHub in trussNodes)
                        {                            
                            if (agaHub.ElementsInHub != null && agaHub.ElementsInHub.Count > 1)
                            {
                                try
                                {
                                    var hubChords = new List<FamilyInstance>();

                                    var hubWebs = new List<FamilyInstance>();

                                    ExtractWebsAndChords(selectedTrusses[i], chordsIds, agaHub, ref hubWebs, ref hubChords);

                                    if (hubWebs != null && hubWebs.Count > 0 && hubChords != null && hubChords.Count > 0)
                                    {
                                        foreach (FamilyInstance beam in hubWebs)
                                        {
                                            if (chords != null && chords.Count > 0)
                                            {
                                                //Get missing location lines of members, in case they are unavailable
                                                if (Classes.IntersectionInfo.AddMissingLocationLine(beam, ref chordsDictionary))
                                                {
                                                    //For each joint define end that belongs to junction
                                                    var endPointOfJunction = Classes.IntersectionInfo
                                                        .GetPointConnectionTypeFromPoint(agaHub.Point, 
                                                        chordsDictionary[beam.Id.IntegerValue], false);

                                                    // The end whose point matches the hub point gets the
                                                    // Start or End values; a hub point at neither end
                                                    // writes none.
                                                    switch (endPointOfJunction)
                                                    {
                                                        case BelveTra.Geometry.LineConection.Start:
                                                            SetWebEndPointSlope(beam, hubChords, trussLcPlane, "Start Slope");
                                                            SetWebEndPointFlange(beam, hubChords, "Start Flange");
                                                            break;
                                                        case BelveTra.Geometry.LineConection.End:
                                                            SetWebEndPointSlope(beam, hubChords, trussLcPlane, "End Slope");
                                                            SetWebEndPointFlange(beam, hubChords, "End Flange");
                                                            break;
                                                        case BelveTra.Geometry.LineConection.None:
                                                            break;
                                                    }
                                                }

                                                // Runs for every web, even when its location line
                                                // could not be added.
                                                SetWebEndPointSlope(selectedTrusses[i], beam, hubChords);
                                            }
                                        }
                                    }
                                }
                                catch 
                                {
                                    
                                }
                            }
                        }
                    }
                }
            }
            catch 
            {
                
            }
        }

        /// <summary>
        /// Chooses Top Slope when the chords are all top chords, or some are top and none are
        /// bottom. Chooses Bottom Slope when all are bottom chords, or some are bottom and none are
        /// top. A mix of top and bottom chords also gives Top Slope, and chords that are neither
        /// write nothing.
        /// </summary>
        public static void SetWebEndPointSlope(Truss truss, FamilyInstance web, List<FamilyInstance> chords)
        {
            //Get truss plane
            try
            {
                var trussLcPlane = truss.GetTrussLocationLinePlane();

                if (chords != null && chords.Count > 0)
                {
                    if (chords.All(x => TrussUtils.IsTopChord(truss, x)))
                    {
                        SetWebEndPointSlope(web, chords, trussLcPlane, "Top Slope");
                    }
                    else if (chords.All(x => TrussUtils.IsBottomChord(truss, x)))
                    {
                        SetWebEndPointSlope(web, chords, trussLcPlane, "Bottom Slope");
                    }
                    else if (chords.Any(x => TrussUtils.IsTopChord(truss, x)) && !chords.Any(x => TrussUtils.IsBottomChord(truss, x)))
                    {
                        SetWebEndPointSlope(web, chords, trussLcPlane, "Top Slope");
                    }
                    else if (!chords.Any(x => TrussUtils.IsTopChord(truss, x)) && chords.Any(x => TrussUtils.IsBottomChord(truss, x)))
                    {
                        SetWebEndPointSlope(web, chords, trussLcPlane, "Bottom Slope");
                    }
                    else if(chords.Any(x => TrussUtils.IsTopChord(truss, x)))
                    {
                        SetWebEndPointSlope(web, chords, trussLcPlane, "Top Slope");
                    }
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Writes to slopeParameterName the first non-zero horizontal slope among the chords in
        /// list order, or 0 when every slope is zero. Example: chord slopes 0 and 0.2 write 0.2.
        /// Nothing is written when no chord curve can be extracted.
        /// </summary>
        public static void SetWebEndPointSlope(FamilyInstance web, List<FamilyInstance> chords, Plane trussLcPlane, string slopeParameterName)
        {            
            try
            {
                //Extract location lines of chords on same end
                var chordsWithCurvesForSameEnd = TrussUtils.ExtractLocationCurvesForTrussMembers(chords, trussLcPlane);

                if (chordsWithCurvesForSameEnd != null && chordsWithCurvesForSameEnd.Count > 0)
                {
                    //Get curve projection angle to horizontal plane
                    chordsWithCurvesForSameEnd.ForEach(x => x.HorizontalSlopeAngle = AngleUtils.GetAngleWithPlain(x.CurveOfInstance as Line, trussLcPlane, true));

                    double angle = 0;
                    if (chordsWithCurvesForSameEnd.Any(x => !DoubleUtilities.IsDoublesEqual(x.HorizontalSlopeAngle, 0)))
                    {
                        angle = chordsWithCurvesForSameEnd.Where(x => !DoubleUtilities.IsDoublesEqual(x.HorizontalSlopeAngle, 0))
                            .Select(x => x.HorizontalSlopeAngle).FirstOrDefault();
                    }
                
                    //Set slope angle to slope parameter of web
                    ParameterUtilsAc.SetParameterValue(web, slopeParameterName, angle);
                }                
            }
            catch
            {
            }            
        }

        /// <summary>
        /// Only the first chord's flange value is written; a null web or an empty chord list writes
        /// nothing.
        /// </summary>
        public static void SetWebEndPointFlange(FamilyInstance web, List<FamilyInstance> chords, string flangeParameterName)
        {
            try
            {
                if (web != null && !chords.IsNullOrEmptyIList())
                {
                    if (chords.Count > 0)
                    {
                        var top = TrussUtils.GetFlangeValue(chords.First());

                        ParameterUtilsAc.SetParameterValue(web, flangeParameterName, top);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Splits a hub's beam instances by whether their id is in chordsIds, ignoring non-beams.
        /// Results are appended to the lists passed in, so the caller should pass empty lists.
        /// </summary>
        public static void ExtractWebsAndChords(Truss truss, List<int> chordsIds, AgaHub hub, ref List<FamilyInstance> webs, ref List<FamilyInstance> chords)
        {
            foreach (Element item in hub.ElementsInHub)
            {
                if (item is FamilyInstance)
                {
                    var member = item as FamilyInstance;
                    if (member.isBeam())
                    {
                        if (chordsIds.Contains(member.Id.IntegerValue))
                        {
                            chords.Add(member);
                        }
                        else
                        {
                            webs.Add(member);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides if vector's coordinates lies inside OZ and OXn1 (from 0 to 180 degrees)
        /// </summary>
        /// <param name="angle">Angle between vector and X axis in radians from 0 to 2Pi</param>
        /// <returns>Returns bool that depends if vector's coordinates lies inside OZ and OXn1 (from 0 to 180 degrees)</returns>
        private static bool IsIAndIIGroup(double angle)
        {
            bool result = false;

            // π itself falls in this group, so the two ranges meet without overlapping.
            if (angle >= 0 && angle <= Math.PI)
            {
                result = true;
            }

            return result;
        }
        /// <summary>
        /// Decides if vector's coordinates lies inside OZn1 and OX (from 180 to 360 degrees)
        /// </summary>
        /// <param name="angle">Angle between vector and X axis in radians from 0 to 2Pi</param>
        /// <returns>Returns bool that depends if vector's coordinates lies inside OZn1 and OX (from 180 to 360 degrees)</returns>
        private static bool IsIIIAndIVGroup(double angle)
        {
            bool result = false;

            // 0 is excluded here and 2π is included, the same bounds the right-side test in
            // AssignApropriateSideByOneBeam uses at the start end.
            if (angle > Math.PI && angle <= 2 * Math.PI)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Picks at most one left and one right neighbour for iI, then writes its parameters. A
        /// main web draws from neighbourChords and falls back to neighbourBeams only when that list
        /// is empty. With two or more candidates, at the start end the smallest IntersectionAngle
        /// is left and the largest is right, and at the other end the roles swap. Example: angles
        /// 0.5 and 5.8 at the start end give left 0.5 and right 5.8.
        /// </summary>
        private void AssignLeftRightBeamsAndSetComputedParameters(Truss truss, IntersectionInfo iI, List<IntersectionInfo> neighbourBeams, List<IntersectionInfo> neighbourChords, ref Dictionary<int, List<int>> memberCopingMembers, bool verticalWebConnection)
        {
            IntersectionInfo leftItem = null;
            IntersectionInfo rightItem = null;

            if (iI.isMainBeam)
            {
                if (iI.StartPoint)
                {
                    if (neighbourChords != null && neighbourChords.Count > 0)
                    {
                        if (neighbourChords.Count > 1)
                        {
                            leftItem = neighbourChords.OrderBy(x => x.IntersectionAngle).FirstOrDefault();
                            rightItem = neighbourChords.OrderByDescending(x => x.IntersectionAngle).FirstOrDefault();
                        }
                        else
                        {
                            AssignApropriateSideByOneBeam(iI, ref leftItem, ref rightItem, neighbourChords[0]);
                        }
                    }
                    else if (neighbourBeams != null && neighbourBeams.Count > 0)
                    {
                        if (neighbourBeams.Count > 1)
                        {
                            leftItem = neighbourBeams.OrderBy(x => x.IntersectionAngle).FirstOrDefault();
                            rightItem = neighbourBeams.OrderByDescending(x => x.IntersectionAngle).FirstOrDefault();
                        }
                        else
                        {
                            AssignApropriateSideByOneBeam(iI, ref leftItem, ref rightItem, neighbourBeams[0]);
                        }
                    }
                }
                else
                {
                    if (neighbourChords != null && neighbourChords.Count > 0)
                    {
                        if (neighbourChords.Count > 1)
                        {
                            leftItem = neighbourChords.OrderByDescending(x => x.IntersectionAngle).FirstOrDefault();
                            rightItem = neighbourChords.OrderBy(x => x.IntersectionAngle).FirstOrDefault();
                        }
                        else
                        {                            
                            AssignApropriateSideByOneBeam(iI, ref leftItem, ref rightItem, neighbourChords[0]);
                        }
                    }
                    else if (neighbourBeams != null && neighbourBeams.Count > 0)
                    {
                        if (neighbourBeams.Count > 1)
                        {
                            leftItem = neighbourBeams.OrderByDescending(x => x.IntersectionAngle).FirstOrDefault();
                            rightItem = neighbourBeams.OrderBy(x => x.IntersectionAngle).FirstOrDefault();
                        }
                        else
                        {
                            AssignApropriateSideByOneBeam(iI, ref leftItem, ref rightItem, neighbourBeams[0]);
                        }
                    }
                }
            }
            else
            {
                // A web that is not main ignores neighbourChords; with no neighbourBeams it gets
                // no neighbours, and only an empty set of values is written.
                if (neighbourBeams != null && neighbourBeams.Count > 0)
                {
                    if (iI.StartPoint)
                    {
                        leftItem = neighbourBeams.OrderBy(x => x.IntersectionAngle).FirstOrDefault();
                        rightItem = neighbourBeams.OrderByDescending(x => x.IntersectionAngle).FirstOrDefault();
                    }
                    else
                    {                        
                        leftItem = neighbourBeams.OrderByDescending(x => x.IntersectionAngle).FirstOrDefault();
                        rightItem = neighbourBeams.OrderBy(x => x.IntersectionAngle).FirstOrDefault();
                    }
                }
            }

            // If both sides name the same beam, or their hub vectors are parallel, only one side
            // is kept.
            if (leftItem != null && rightItem != null && ((leftItem.Beam.Id.IntegerValue == rightItem.Beam.Id.IntegerValue) || leftItem.VectorFromHub.AreParallel(rightItem.VectorFromHub)))
            {
                RemoveRedundantNeighbour(iI, ref leftItem, ref rightItem);
            }

            ComputeAndSetParameterValues(truss, iI, leftItem, rightItem, ref memberCopingMembers, verticalWebConnection);
        }

        /// <summary>
        /// A single neighbour goes to one side by its on-plane angle. At the start end, an angle
        /// above π up to 2π is right and anything else is left; at the other end, 0 to π is right
        /// and anything else is left. Example: 4 rad is right at the start end and left at the
        /// other.
        /// </summary>
        private void AssignApropriateSideByOneBeam(IntersectionInfo iI, ref IntersectionInfo leftItem, ref IntersectionInfo rightItem, IntersectionInfo otherBeamInfo)
        {
            if (iI.StartPoint)
            {
                if (otherBeamInfo.IntersectionAngle > Math.PI && otherBeamInfo.IntersectionAngle <= 2 * Math.PI)
                {
                    rightItem = otherBeamInfo;
                }
                else
                {
                    leftItem = otherBeamInfo;
                }
            }
            else
            {
                if (otherBeamInfo.IntersectionAngle >= 0 && otherBeamInfo.IntersectionAngle <= Math.PI)
                {
                    rightItem = otherBeamInfo;
                }
                else
                {
                    leftItem = otherBeamInfo;
                }
            }
        }

        /// <summary>
        /// Keeps the neighbour with the smaller real angle and removes the other one
        /// </summary>
        /// <param name="iI">Intersection Info. Contains Element in which we specify new values of parameters</param>
        /// <param name="leftItem">First Intersection Info that has appropriate values</param>
        /// <param name="rightItem">Second Intersection Info that has appropriate values</param>
        private void RemoveRedundantNeighbour(IntersectionInfo iI, ref IntersectionInfo leftItem, ref IntersectionInfo rightItem)
        {
            // When the real angles are equal, the left item is dropped.
            if (leftItem.RealAngle < rightItem.RealAngle)
            {
                rightItem = null;
            }
            else
            {
                leftItem = null;
            }
        }

        /// <summary>
        /// Builds one set of values for iI's end and writes it in a single call; keys not set here
        /// keep the values ResetParameters gave them. Each side's depth comes from GetDepth, and
        /// the pair is recorded with iI's beam as key.
        /// </summary>
        private void ComputeAndSetParameterValues(Truss truss, IntersectionInfo iI, IntersectionInfo leftItem, IntersectionInfo rightItem, ref Dictionary<int, List<int>> memberCopingMembers, bool verticalWebConnection)
        {
            var parDic = new Dictionary<string, object>();

            bool cutMadeForRightItem = false;
            bool cutMadeForLeftItem = false;

            if (leftItem != null)
            {   
                double depth = IntersectionInfo.GetDepth(truss, iI, leftItem);

                AddCutCopeMemeberForBeam(ref memberCopingMembers, iI.Beam, leftItem.Beam);

                // A perpendicular neighbour with no angled neighbour opposite writes the end's
                // shared depth key; if both sides write it, the right side's value wins.
                if (leftItem.Perpendicular)
                {
                    if (rightItem == null || rightItem != null && rightItem.Perpendicular)
                    {
                        if (iI.StartPoint)
                        {                            
                            parDic["B_Start"] = depth;
                        }
                        else
                        {
                            parDic["B_End"] = depth;
                        }
                    }
                    else
                    {
                        // A perpendicular neighbour facing an angled one writes its depth to this
                        // side's key, and the Cut flag for this end is set when the neighbour is
                        // not a chord.
                        if (iI.StartPoint)
                        {
                            if (!leftItem.isChord)
                            {
                                parDic["Cut_Start_HO"] = true;
                                cutMadeForLeftItem = true;
                            }

                            parDic["B_Left_Start"] = depth;
                        }
                        else
                        {
                            if (!leftItem.isChord)
                            {
                                parDic["Cut_End_HO"] = true;
                                cutMadeForLeftItem = true;
                            }

                            parDic["B_Left_End"] = depth;
                        }
                    }
                }
                else
                {
                    // Angled neighbour: the cut angle is π/2 minus the real angle. With
                    // verticalWebConnection and a non-chord neighbour, VerticalCutAngle is used
                    // instead and the depth becomes 0.
                    double angle = Math.PI / 2 - leftItem.RealAngle;

                    if (!leftItem.isChord && verticalWebConnection)
                    {
                        angle = Math.PI / 2 - leftItem.VerticalCutAngle;
                        depth = 0;
                    }

                    if (iI.StartPoint)
                    {
                        if (!leftItem.isChord)
                        {
                            parDic["Cut_Start_HO"] = true;
                            cutMadeForLeftItem = true;
                        }

                        // A main web with no right neighbour and an angle below 0.001 writes to
                        // the right-side keys, using the angle's magnitude. Example: a real angle
                        // of 2.0 gives 1.571 − 2.0 = −0.429, so the right values get 0.429; a real
                        // angle of 1.2 gives 0.371 on the left keys.
                        if (iI.isMainBeam && rightItem == null && (angle < 0.001))
                        {
                            parDic["B_Right_Start"] = depth;
                            parDic["Ch_RSA"] = Math.Abs(angle);
                        }
                        else
                        {
                            parDic["B_Left_Start"] = depth;
                            parDic["Ch_LSA"] = angle;
                        }
                    }
                    else
                    {
                        if (!leftItem.isChord)
                        {
                            parDic["Cut_End_HO"] = true;
                            cutMadeForLeftItem = true;
                        }
                        
                        if (iI.isMainBeam && rightItem == null && (angle < 0.001))
                        {
                            parDic["B_Right_End"] = depth;
                            parDic["Ch_REA"] = Math.Abs(angle);
                        }
                        else
                        {
                            parDic["B_Left_End"] = depth;
                            parDic["Ch_LEA"] = angle;
                        }
                    }
                }
            }

            if (rightItem != null)
            {
                double depth = IntersectionInfo.GetDepth(truss, iI, rightItem);

                AddCutCopeMemeberForBeam(ref memberCopingMembers, iI.Beam, rightItem.Beam);

                if (rightItem.Perpendicular)
                {
                    if (leftItem == null || leftItem != null && leftItem.Perpendicular)
                    {
                        if (iI.StartPoint)
                        {
                            parDic["B_Start"] = depth;
                        }
                        else
                        {
                            parDic["B_End"] = depth;
                        }
                    }
                    else
                    {
                        if (iI.StartPoint)
                        {
                            if (!rightItem.isChord)
                            {
                                parDic["Cut_Start_HO"] = true;
                                cutMadeForRightItem = true;
                            }

                            parDic["B_Right_Start"] = depth;
                        }
                        else
                        {
                            if (!rightItem.isChord)
                            {
                                parDic["Cut_End_HO"] = true;
                                cutMadeForRightItem = true;
                            }

                            parDic["B_Right_End"] = depth;
                        }
                    }
                }
                else
                {
                    // Mirror of the left side: a main web with no left neighbour and an angle
                    // below 0.001 writes to the left-side keys.
                    double angle = Math.PI / 2 - rightItem.RealAngle;

                    if (!rightItem.isChord && verticalWebConnection)
                    {
                        angle = Math.PI / 2 - rightItem.VerticalCutAngle;
                        depth = 0;
                    }

                    if (iI.StartPoint)
                    {
                        if (!rightItem.isChord)
                        {
                            parDic["Cut_Start_HO"] = true;
                            cutMadeForRightItem = true;
                        }

                        if (iI.isMainBeam && leftItem == null && (angle < 0.001))
                        {
                            parDic["B_Left_Start"] = depth;
                            parDic["Ch_LSA"] = Math.Abs(angle);
                        }
                        else
                        {
                            parDic["B_Right_Start"] = depth;
                            parDic["Ch_RSA"] = angle;                            
                        }
                    }
                    else
                    {
                        if (!rightItem.isChord)
                        {
                            parDic["Cut_End_HO"] = true;
                            cutMadeForRightItem = true;
                        }
                        
                        if (iI.isMainBeam && leftItem == null && (angle < 0.001))
                        {
                            parDic["B_Left_End"] = depth;
                            parDic["Ch_LEA"] = Math.Abs(angle);
                        }
                        else
                        {
                            parDic["B_Right_End"] = depth;
                            parDic["Ch_REA"] = angle;
                        }
                    }
                }
            }

            // When both sides exist and at least one is angled, the end's Cut flag is set whenever
            // the left side did not set it.
            if (leftItem != null && rightItem != null)
            {
                if (!leftItem.Perpendicular || !rightItem.Perpendicular)
                {
                    if (iI.StartPoint)
                    {
                        if (!cutMadeForLeftItem || !cutMadeForRightItem)
                        {
                            if(!cutMadeForLeftItem)
                            {
                                parDic["Cut_Start_HO"] = true;
                            }
                        }
                    }
                    else
                    {
                        if (!cutMadeForLeftItem || !cutMadeForRightItem)
                        {
                            if (!cutMadeForLeftItem)
                            {
                                parDic["Cut_End_HO"] = true;
                            }
                        }
                    }
                }
            }

            iI.Beam.SetParameterValues(parDic);
        }

        /// <summary>
        /// Treats connectedToWeb as a neighbour on the left: sets the Cut flag for iI's end, writes
        /// the GetDepth result to the left depth key and records the pair.
        /// </summary>
        private void ComputeAndSetParameterValuesForPerpendicularWebIntersectinWebNotFromHub(Truss truss, IntersectionInfo iI, IntersectionInfo connectedToWeb, ref Dictionary<int, List<int>> memberCopingMembers)
        {
            if (connectedToWeb != null && iI != null)
            {
                var parDic = new Dictionary<string, object>();

                double depth = IntersectionInfo.GetDepth(truss, iI, connectedToWeb);

                AddCutCopeMemeberForBeam(ref memberCopingMembers, iI.Beam, connectedToWeb.Beam);

                if (iI.StartPoint)
                {
                    parDic["Cut_Start_HO"] = true;

                    parDic["B_Left_Start"] = depth;
                }
                else
                {
                    parDic["Cut_End_HO"] = true;

                    parDic["B_Left_End"] = depth;
                }

                iI.Beam.SetParameterValues(parDic);
            }
        }

        /// <summary>
        /// Numbers the hubs from 10 upward in list order and stores each number on the hub and,
        /// when present, on its reference point's parameter. The element count goes into the
        /// reference point's comments; a failed comments write is ignored.
        /// </summary>
        private void NumberAndCountElements(List<AgaHub> trussNodes)
        {
            int numberCount = 10;
            foreach (AgaHub node in trussNodes)
            {
                node.NodeNumber = numberCount;

                var nodeMark = node.NodeReferencePoint.GetParameter((BuiltInParameter)NodeNumberParameter);

                if (nodeMark != null)
                {
                    nodeMark.Set(numberCount);
                }

                var elemCount = node.NodeReferencePoint.GetParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                try
                {
                    elemCount.Set(node.ElementsInHub.Count().ToString());
                }
                catch { }

                numberCount++;
            }
        }

        /// <summary>
        /// With exactly three webs, SetMainWebForCenterBeam chooses the centre web. Otherwise the
        /// webs are reordered by angle to the truss plane, largest first, and the first becomes
        /// main. The reorder replaces the caller's list with only the webs found in
        /// memeberIdCurveDic, and any exception, such as an empty list, leaves the webs unmarked.
        /// </summary>
        private void SetMainWebByAngleOrCenterMember(ref List<IntersectionInfoContainer> websToProceed, Dictionary<int, Curve> memeberIdCurveDic, Plane trussLocationLinePlane)
        {
            try
            {
                if (websToProceed.Count == 3)
                {
                    SetMainWebForCenterBeam(websToProceed);
                }
                else
                {
                    OrderWebsByMostVertical(ref websToProceed, memeberIdCurveDic, trussLocationLinePlane);
                    websToProceed[0].MainBeam.isMainBeam = true;
                }
            }
            catch{}
        }

        /// <summary>
        /// Called when a hub has no chords but one web has no hub direction. The other webs are
        /// split into two groups by whether the on-plane angle from that web's direction to theirs
        /// is below π, with the false group first. In each group, the web most perpendicular to
        /// that web becomes main. Returns true once the groups are processed.
        /// </summary>
        private bool SetMainWebs(IntersectionInfo webNotFromHub, ref List<IntersectionInfoContainer> websToProceed, Dictionary<int, Curve> memeberIdCurveDic, XYZ planeNormal, Plane trussLocationLinePlane)
        {
            if (webNotFromHub != null)
            {
                if (websToProceed != null)
                {
                    if (planeNormal != null)
                    {
                        var vectorOfLc = webNotFromHub.LocationCurve.GetVectorOfCurve();

                        var websGroupedByAngle = websToProceed.GroupBy(w => vectorOfLc.AngleOnPlaneTo(w.MainBeam.VectorFromHubNormalized, planeNormal) < Math.PI).OrderBy(groupedByAngle => groupedByAngle.Key);

                        if (websGroupedByAngle != null && websGroupedByAngle.Count() > 0)
                        {
                            foreach (var webs in websGroupedByAngle)
                            {
                                var websToProceedFromGroup = webs.ToList();

                                OrderWebsByMostPerpendicular(ref websToProceedFromGroup, vectorOfLc, planeNormal);
                                websToProceedFromGroup[0].MainBeam.isMainBeam = true;

                                IntersectionInfoContainer mainWeb = null;

                                foreach (var web in websToProceed)
                                {
                                    if (web.MainBeam.Beam.Id == websToProceedFromGroup[0].MainBeam.Beam.Id)
                                    {
                                        web.MainBeam.isMainBeam = true;                                        
                                        mainWeb = web;
                                        break;
                                    }
                                }

                                // In a group of more than three webs, the neighbour lists of the
                                // non-main webs are trimmed. Ordered by angle, the first and last
                                // keep only the main web and the web without a hub direction; any
                                // other keeps the main web and the next web further from it.
                                // Example: five webs 0–4 with the main at 2: webs 0 and 4 keep the
                                // main and that web, web 1 keeps the main and web 0, and web 3
                                // keeps the main and web 4.
                                if (websToProceedFromGroup.Count > 3)
                                {
                                    if (mainWeb != null)
                                    {
                                        var websToProceedOrdered = websToProceedFromGroup.OrderBy(w => vectorOfLc.AngleOnPlaneTo(w.MainBeam.VectorFromHubNormalized, planeNormal)).ToList();

                                        var mainWebIndex = websToProceedOrdered.FindIndex(x => x.MainBeam.isMainBeam);

                                        for (int i = 0; i < websToProceedOrdered.Count; i++)
                                        {
                                            foreach (var webToProceed in websToProceed)
                                            {
                                                if (!webToProceed.MainBeam.isMainBeam)
                                                {
                                                    if (websToProceedOrdered[i].MainBeam.Beam.Id == webToProceed.MainBeam.Beam.Id)
                                                    {
                                                        if (i != mainWebIndex && (i == 0 || i == websToProceedOrdered.Count - 1))
                                                        {
                                                            webToProceed.neighbourBeams = webToProceed.neighbourBeams.Where(x => x.Beam.Id == mainWeb.MainBeam.Beam.Id || x.Beam.Id == webNotFromHub.Beam.Id).Select(x => x).ToList();
                                                        }
                                                        else
                                                        {
                                                            if (i == mainWebIndex)
                                                            {

                                                            }
                                                            else if (i < mainWebIndex)
                                                            {
                                                                webToProceed.neighbourBeams = webToProceed.neighbourBeams.Where(x => x.Beam.Id == mainWeb.MainBeam.Beam.Id || x.Beam.Id == websToProceedOrdered[i - 1].MainBeam.Beam.Id).Select(x => x).ToList();
                                                            }
                                                            else if (i > mainWebIndex)
                                                            {
                                                                webToProceed.neighbourBeams = webToProceed.neighbourBeams.Where(x => x.Beam.Id == mainWeb.MainBeam.Beam.Id || x.Beam.Id == websToProceedOrdered[i + 1].MainBeam.Beam.Id).Select(x => x).ToList();
                                                            }
                                                        }                                                                                                                
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }                                
                            }
                            return true;
                        }
                        SetMainWebByAngleOrCenterMember(ref websToProceed, memeberIdCurveDic, trussLocationLinePlane);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Orders the webs by the absolute dot product with the reference vector, smallest first;
        /// for unit vectors this is |cos|, so 0 means perpendicular. Example: |cos 80°| ≈ 0.17
        /// comes before |cos 45°| ≈ 0.71.
        /// </summary>
        private void OrderWebsByMostPerpendicular(ref List<IntersectionInfoContainer> websToProceedFromGroup, XYZ referenceVector, XYZ planeNormal)
        {
            Dictionary<IntersectionInfoContainer, double> websAngle = new Dictionary<IntersectionInfoContainer, double>();

            foreach (IntersectionInfoContainer infoContainer in websToProceedFromGroup)
            {
                websAngle.Add(infoContainer, Math.Abs(referenceVector.DotProduct(infoContainer.MainBeam.VectorFromHubNormalized)));
            }

            websAngle = websAngle.OrderBy(x => x.Value).ToDictionary(x => x.Key, y => y.Value);

            websToProceedFromGroup = websAngle.Keys.ToList();
        }

        /// <summary>
        /// For each web with exactly two non-chord neighbours, stores its smaller and larger real
        /// angle. Only if all three webs qualify, the main web is the one whose smaller angle
        /// equals the least of the smaller angles and whose larger angle equals the least of the
        /// larger angles. Example: (0.6, 0.9), (0.6, 0.8) and (0.7, 1.0) pick the second; if no web
        /// holds both minima, none is marked.
        /// </summary>
        private static void SetMainWebForCenterBeam(List<IntersectionInfoContainer> websToProceed)
        {
            List<Tuple<IntersectionInfoContainer, double, double>> beamsWithAngles = new List<Tuple<IntersectionInfoContainer, double, double>>();

            foreach (IntersectionInfoContainer infoContainer in websToProceed)
            {
                try
                {
                    var chordInfos = infoContainer.neighbourBeams.Where(info => !info.isChord).ToList();
                    if (chordInfos != null && chordInfos.Count == 2)
                    {
                        beamsWithAngles.Add(new Tuple<IntersectionInfoContainer, double, double>(infoContainer, 
                            chordInfos[0].RealAngle < chordInfos[1].RealAngle ? chordInfos[0].RealAngle : chordInfos[1].RealAngle, 
                            chordInfos[0].RealAngle > chordInfos[1].RealAngle ? chordInfos[0].RealAngle : chordInfos[1].RealAngle));
                    }
                }
                catch 
                {
                    
                }
            }

            if (beamsWithAngles != null && beamsWithAngles.Count == 3)
            {
                var itemToMakeMain = beamsWithAngles.Where(t => DoubleUtilities.IsDoublesEqual(t.Item2, beamsWithAngles.Min(x => x.Item2)) && DoubleUtilities.IsDoublesEqual(t.Item3, beamsWithAngles.Min(x => x.Item3))).Select(t => t.Item1).FirstOrDefault();

                if (itemToMakeMain != null)
                {
                    foreach (IntersectionInfoContainer infoContainer in websToProceed)
                    {
                        if (infoContainer.MainBeam.Beam.Id.IntegerValue == itemToMakeMain.MainBeam.Beam.Id.IntegerValue)
                        {
                            infoContainer.MainBeam.isMainBeam = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders the webs by their angle to the truss plane, largest first; webs without a curve
        /// in memeberIdCurveDic are dropped from the returned list.
        /// </summary>
        private void OrderWebsByMostVertical(ref List<IntersectionInfoContainer> websToProceed, Dictionary<int, Curve> memeberIdCurveDic, Plane trussLocationLinePlane)
        {
            Dictionary<IntersectionInfoContainer, double> websAngle = new Dictionary<IntersectionInfoContainer, double>();

            foreach (IntersectionInfoContainer web in websToProceed)
            {               
                if (memeberIdCurveDic.ContainsKey(web.MainBeam.Beam.Id.IntegerValue))
                {
                    websAngle.Add(web, AngleUtils.GetAngleWithPlain(memeberIdCurveDic[web.MainBeam.Beam.Id.IntegerValue] as Line, trussLocationLinePlane, false));                    
                }
            }            

            websAngle = websAngle.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, y => y.Value);

            websToProceed = websAngle.Keys.ToList();            
        }

        /// <summary>
        /// Same ordering for plain instances, with the same dropping of webs that have no curve.
        /// </summary>
        private void OrderWebsByMostVertical(ref List<FamilyInstance> webs, Dictionary<int, Curve> memeberIdCurveDic, Plane trussLocationLinePlane)
        {
            Dictionary<FamilyInstance, double> websAngle = new Dictionary<FamilyInstance, double>();

            foreach (FamilyInstance web in webs)
            {
                if (memeberIdCurveDic.ContainsKey(web.Id.IntegerValue))
                {
                    //angle with horizontal plane
                    websAngle.Add(web, AngleUtils.GetAngleWithPlain(memeberIdCurveDic[web.Id.IntegerValue] as Line, trussLocationLinePlane, false));
                }
            }

            websAngle = websAngle.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, y => y.Value);

            webs = websAngle.Keys.ToList();
        }

        /// <summary>
        /// Parameter pass for webs, hub by hub. The plane normal is the truss line's direction
        /// crossed with Z, so it is horizontal and perpendicular to the truss line. At each hub
        /// with at least two elements, each web with a line location gets its slope and flange
        /// values and an IntersectionInfo seen from the hub. A main web is then chosen, and every
        /// web's left and right neighbours and parameters are set. A failure at one hub moves on to
        /// the next.
        /// </summary>
        private void ProceedNodeJunctionsForWebs(bool isMetalTruss, Truss truss, List<AgaHub> trussNodes, Dictionary<int, Curve> memeberIdCurveDic, List<int> chordsIds, ref Dictionary<int, List<int>> memberCopingMembers, bool verticalWebConnection)
        {
            var trussLcCurve = truss.GetLocationCurveCurve();
            var planeNormal = trussLcCurve.GetVectorOfCurve().CrossProduct(XYZ.BasisZ);

            foreach (AgaHub agaHub in trussNodes)
            {
                if (agaHub.ElementsInHub != null && agaHub.ElementsInHub.Count > 1)
                {
                    try
                    {
                        var chords = new List<FamilyInstance>();

                        var webs = new List<FamilyInstance>();

                        ExtractWebsAndChords(truss, chordsIds, agaHub, ref webs, ref chords);

                        var listOfWebToProceed = new List<IntersectionInfoContainer>();

                        bool isMainWebSet = false;

                        IntersectionInfo webNotFromHub = null;

                        var trussLocationLinePlane = truss.GetTrussLocationLinePlane();

                        foreach (FamilyInstance member in webs)
                        {
                            // Webs whose line cannot be stored are left out of the hub.
                            if (!IntersectionInfo.AddMissingLocationLine(member, ref memeberIdCurveDic))
                            {
                                continue;
                            }

                            if (chords != null && chords.Count > 0)
                            {
                                SetWebEndPointSlope(truss, member, chords);
                            }

                            var memberInfo = new IntersectionInfo();
                            memberInfo.Beam = member;

                            //Gets vector normalized from hub point
                            IntersectionInfo.GetVectorByHubPoint(agaHub.Point, memeberIdCurveDic[member.Id.IntegerValue], ref memberInfo, planeNormal, true);
                                                        
                            //Set web's end slope for start or end of web
                            SetWebEndPointSlope(member, chords, trussLocationLinePlane, memberInfo.StartPoint ? "Start Slope" : "End Slope");
                            //Set web's end flange for start or end of web
                            SetWebEndPointFlange(member, chords, memberInfo.StartPoint ? "Start Flange" : "End Flange");

                            // A null hub direction marks the web kept aside as webNotFromHub; it
                            // gets no container of its own.
                            if (memberInfo.VectorFromHubNormalized == null)
                            {
                                webNotFromHub = memberInfo;
                                continue;
                            }

                            // A web whose hub direction is vertical is marked vertical and sets
                            // isMainWebSet for the hub.
                            if (memberInfo.VectorFromHubNormalized.IsVertical())
                            {
                                memberInfo.IsVertical = true;
                                isMainWebSet = true;
                            }

                            var container = new IntersectionInfoContainer(memberInfo);

                            // Chords are collected first, into neighbourBeams, and then the other
                            // webs, into neighbourWithOtherBeams; a vertical web skips the
                            // vertical-cut data.
                            IntersectionInfo.CollectDirectionAndAngleInformation(planeNormal, agaHub.Point, memberInfo, chords, true, ref memeberIdCurveDic, memberInfo.IsVertical ? false : verticalWebConnection, ref container.neighbourBeams, ref container.neighbourChords);
                            IntersectionInfo.CollectDirectionAndAngleInformation(planeNormal, agaHub.Point, memberInfo, webs, false, ref memeberIdCurveDic, memberInfo.IsVertical ? false : verticalWebConnection, ref container.neighbourBeams, ref container.neighbourWithOtherBeams);

                            listOfWebToProceed.Add(container);
                        }

                        if (listOfWebToProceed != null && listOfWebToProceed.Count > 0)
                        {
                            // A hub with no chords but with webNotFromHub uses SetMainWebs.
                            // Otherwise the choice depends on the count: a single web becomes main
                            // only when it has no other webs around it, two webs use the angle
                            // rule (with verticalWebConnection, only when a vertical web exists),
                            // and more webs use the angle or centre rule.
                            bool websNotConnectedToChordsMushUseWebNotFromHub = (chords == null || (chords != null && chords.Count == 0)) && webNotFromHub != null;

                            bool mainWebSetIt = false;
                            if (websNotConnectedToChordsMushUseWebNotFromHub)
                            {
                                mainWebSetIt = SetMainWebs(webNotFromHub, ref listOfWebToProceed, memeberIdCurveDic, planeNormal, trussLocationLinePlane);
                            }

                            else if (listOfWebToProceed.Count == 1)
                            {
                                if (listOfWebToProceed[0].neighbourWithOtherBeams.Count == 0)
                                {
                                    listOfWebToProceed[0].MainBeam.isMainBeam = true;
                                }
                            }
                            else if(listOfWebToProceed.Count == 2)
                            {
                                if (verticalWebConnection)
                                {
                                    if (isMainWebSet)
                                    {
                                        SetMainWebByAngleOrCenterMember(ref listOfWebToProceed, memeberIdCurveDic, trussLocationLinePlane);
                                    }
                                }
                                else
                                {
                                    SetMainWebByAngleOrCenterMember(ref listOfWebToProceed, memeberIdCurveDic, trussLocationLinePlane);
                                }                                        
                            }
                            else if(listOfWebToProceed.Count > 2)
                            {
                                SetMainWebByAngleOrCenterMember(ref listOfWebToProceed, memeberIdCurveDic, trussLocationLinePlane); 
                            }

                            foreach (IntersectionInfoContainer container in listOfWebToProceed)
                            {
                                // For a main web chosen by SetMainWebs, any entry for
                                // webNotFromHub is moved from neighbourBeams to neighbourChords,
                                // so it is the side candidate tried first.
                                if (container.MainBeam.isMainBeam && mainWebSetIt && webNotFromHub != null)
                                {
                                    container.neighbourChords = container.neighbourBeams.Where(w => w.Beam.Id == webNotFromHub.Beam.Id).ToList().Select(w => w).ToList();
                                    container.neighbourBeams.RemoveAll(w => w.Beam.Id == webNotFromHub.Beam.Id);
                                }

                                // verticalWebConnection reaches the parameter step only at a hub
                                // with exactly two webs and no vertical one.
                                AssignLeftRightBeamsAndSetComputedParameters(truss, container.MainBeam, container.neighbourBeams, container.neighbourChords, ref memberCopingMembers, (listOfWebToProceed.Count == 2 && !isMainWebSet) ? verticalWebConnection : false);
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Makes oMainBeam cut oBeam: an instance void cut when CanCutVoids allows it, otherwise a
        /// solid-solid cut if Revit reports it can be made. A refused or failed cut is skipped
        /// silently.
        /// </summary>
        private void CutBeams(FamilyInstance oMainBeam, FamilyInstance oBeam)
        {
            bool voidCutNotMade = false;            
             
            try
            {
                if (oBeam.CanCutVoids(oMainBeam))
                {
                    InstanceVoidCutUtils.AddInstanceVoidCut(_document, oBeam, oMainBeam);
                }
                else
                {
                    voidCutNotMade = true;
                }
            }
            catch
            {
                voidCutNotMade = true;
            }

            if (voidCutNotMade)
            {
                try
                {
                    CutFailureReason failureReason = 0;
                    if (SolidSolidCutUtils.CanElementCutElement(oMainBeam, oBeam, out failureReason))
                    {
                        SolidSolidCutUtils.AddCutBetweenSolids(_document, oBeam, oMainBeam, false);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// firstCutsSecond, as reported by CutExistsBetweenElements, picks the order in which the
        /// two members are passed to RemoveCutBetweenSolids; failures are ignored.
        /// </summary>
        private void RemoveCutBetweenBeams(FamilyInstance oMainBeam, FamilyInstance oBeam, bool firstCutsSecond)
        {
            try
            {
                if (firstCutsSecond)
                {
                    SolidSolidCutUtils.RemoveCutBetweenSolids(_document, oMainBeam, oBeam);
                }
                else
                {
                    SolidSolidCutUtils.RemoveCutBetweenSolids(_document, oBeam, oMainBeam);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes the instance void cut of oMainBeam by oBeam, the same order in which
        /// InstanceVoidCutExists was checked; failures are ignored.
        /// </summary>
        private void RemoveVoidCutBetweenBeams(FamilyInstance oMainBeam, FamilyInstance oBeam)
        {
            try
            {                    
                InstanceVoidCutUtils.RemoveInstanceVoidCut(_document, oMainBeam, oBeam);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Like RemoveCutBetweenBeams, but finds the cut and its direction itself; with no cut,
        /// nothing happens.
        /// </summary>
        private void RemoveCutBetweenBeamsWithCheck(FamilyInstance oMainBeam, FamilyInstance oBeam)
        {            
            try
            {
                bool isOneCuttingTheOther = false;
                if (SolidSolidCutUtils.CutExistsBetweenElements(oMainBeam, oBeam, out isOneCuttingTheOther))
                {
                    if (isOneCuttingTheOther)
                    {
                        SolidSolidCutUtils.RemoveCutBetweenSolids(_document, oMainBeam, oBeam);
                    }
                    else
                    {
                        SolidSolidCutUtils.RemoveCutBetweenSolids(_document, oBeam, oMainBeam);
                    }
                }
            }
            catch
            {

            }
        }
    }    
}
