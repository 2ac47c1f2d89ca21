/*
 * Copes the members of the selected trusses against each other and sets their coping distance.
 * CopingAlong accepts only a selection made up entirely of trusses, asks for the distance in
 * GetCopingDistanceForm, and passes it to MakeCoping in API units. For each truss, MakeCoping
 * gathers member beams with usable volume. In one transaction it first copes members against each
 * chord (MakeCopingCords through MakeCopingTrussChord), then copes web members against each other
 * (MakeCopingMambers through MakeCoping4Selected). Warnings written to Logger for missing member
 * sizes are shown at the end.
 */
namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    using Autodesk.Revit.UI;
    using System;
    using System.Windows.Forms;
    using BelveTra.ElementUtils;
    using Autodesk.Revit.DB;
    using BelveTra.Revit.SortAndCope.Utilities;
    using BelveTra.Revit.SortAndCope.Forms;
    using BelveTra.Revit.Extentions.Utilities;
    using BelveTra.Revit.Extentions.Common;
    using BelveTra.Geometry;
    using System.Collections.Generic;
    using Autodesk.Revit.DB.Structure;
    using System.Linq;
    using Ac.Mui;
    using BelveTra.Revit.SortAndCope.Classes;
    using BelveTra.Revit.SortAndCope.Properties;
    using BelveTra.Revit.UnitUtilities;

    public class ExternalCommandCopingTruss
    {
        /// <summary>
        /// Both fields are set once in the constructor from the active UI document, so every method
        /// works on the document that was active at construction.
        /// </summary>
        private UIApplication _uiApp;
        private Document _document;

        public ExternalCommandCopingTruss(UIApplication uiApp)
        {
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Primary method to make coping.
        /// </summary>
        public Result CopingAlong()
        {
            // Return result.
            Result rResult = Result.Succeeded;

            // Get params from form.
            var paramsDictionary = new System.Collections.Generic.Dictionary<string, object>();

            // Declaration selection trusses list.
            var selectedTrusses = new List<Truss>();
            // A single non-truss element in the selection cancels the whole command with
            // message001. An empty selection reaches message002 below.
            var elements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            foreach (var elt in elements)
            {
                if (elt is Truss)
                {
                    selectedTrusses.Add(elt as Truss);
                }
                else
                {
                    UtilitiesSortCope.ShowMessage("message001", Core.Core.FormProgressTitle);
                    return Result.Cancelled;
                }
            }

            if (selectedTrusses.Count > 0)
            {
                // The registry holds the value in API units, so it is converted to document units
                // for the form. The form's answer is converted back before it is saved and used.
                paramsDictionary["CopingDistanceTo"] = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(Convert.ToDouble(BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")), _uiApp.ActiveUIDocument.Document, -1);

				var formCopingDistance = new GetCopingDistanceForm(_uiApp.ActiveUIDocument.Document, ref paramsDictionary);
				formCopingDistance.ShowDialog();
				paramsDictionary = formCopingDistance.m_params;

				// On Cancel the registry is left unchanged and the command returns Cancelled.
				if (formCopingDistance.DialogResult != System.Windows.Forms.DialogResult.OK)
					return Result.Cancelled;

				formCopingDistance = null;

                var to = Convert.ToDouble(paramsDictionary["CopingDistanceTo"]);
                paramsDictionary["CopingDistanceTo"] = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(to, _uiApp.ActiveUIDocument.Document);

                // ExternalCommandChangeCopingDistance reads and writes the same key, so both
                // commands share the last "to" distance.
                BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", Convert.ToString(paramsDictionary["CopingDistanceTo"]));

                MakeCoping(selectedTrusses, (double)paramsDictionary["CopingDistanceTo"]);
            }
            else //Showing message if no elements in selection.
            {
                UtilitiesSortCope.ShowMessage("message002", CurrentComponent.Component.DisplayName);
                return Result.Cancelled;
            }

            return rResult;
        }

        public void MakeCoping(List<Truss> selectedTrusses, double copingDistance)
        {
            // The logger is initialised before any truss is processed, so missing-size warnings
            // from all trusses are collected together and shown once.
            BelveTra.Revit.Extentions.Common.Logger.Init(true, false, false);

            foreach(var oTruss in selectedTrusses)
            {
                var allBeams = new List<FamilyInstance>();
                // Members that are not beams per Core.Core.isBeam, or that IsElementVolumeZero
                // reports as empty, are left out of both coping passes.
                foreach (var idMember in oTruss.Members)
                {
                    var beam = CollectorUtils.GetElement(_document, idMember) as FamilyInstance;
                    if (Core.Core.isBeam(beam))
                        if (!IsElementVolumeZero(beam))
                            allBeams.Add(beam);
                }

                // Chords are the beams with StructuralUsage TrussChord. The full list, chords
                // included, is still passed to both passes.
                var cords = allBeams.Where(item => item.StructuralUsage == StructuralInstanceUsage.TrussChord).ToList();

                // Each truss gets its own transaction, with FailuresPreprocessor attached and
                // failures cleared after a rollback. The subtransactions of the two passes nest
                // inside it.
                Transaction t = new Transaction(_document);
                var failOpt = t.GetFailureHandlingOptions();
                failOpt.SetFailuresPreprocessor(new Classes.FailuresPreprocessor());
                failOpt.SetClearAfterRollback(true);
                t.SetFailureHandlingOptions(failOpt);
                t.Start(Localization.GetString("commandCopeTrusses"));

                // The web pass measures each member's angle against this plane of the truss.
                var trussLocationLinePlane = TrussUtils.GetTrussLocationLinePlane(oTruss);

                // Chords are processed before webs, so the chord pass has finished its extension
                // changes and its temporary chord-to-chord copes, and has regenerated, before any
                // web is coped.
                MakeCopingCords(cords, allBeams, copingDistance);
                MakeCopingMambers(allBeams, copingDistance, trussLocationLinePlane);

                t.Commit();
            }

            // The log window appears only when some entry was written. It is widened by 150 before
            // display and disposed afterwards.
            if (BelveTra.Revit.Extentions.Common.Logger.HasEntries())
            {
                BelveTra.Revit.Extentions.Common.Logger.BeforeShow = (x) =>
                {
                    x.Width += 150;
                };

                BelveTra.Revit.Extentions.Common.Logger.ShowLoggerWithElementSelection("Warnings", BelveTra.Revit.Extentions.Common.EventHandlers.DataGridViewSelectionChangedEvents.LoggerDataGrid_SelectionChanged);
                BelveTra.Revit.Extentions.Common.Logger.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when HOST_VOLUME_COMPUTED exists, the element is short (curve length
        /// at most 1.2 times GetBeamH), and the volume is missing or exactly 0. Example: with
        /// height 1.0, a length of 1.1 is short, so a zero volume gives true, while a length of 1.3
        /// gives false whatever the volume. Any exception yields false.
        /// </summary>
        public static bool IsElementVolumeZero(Element element)
        {
            var bResult = false;
            try
            {
                var oVolume = ParameterUtilsAc.GetParameter(element, BuiltInParameter.HOST_VOLUME_COMPUTED);
                if (oVolume != null)
                {
                    var beamH = BeamUtils.GetBeamH(element);
                    var beamL = LocationUtils.GetLocationCurveCurve(element).ApproximateLength;
                    var bShortElement = beamL <= 1.2 * beamH;
                    if (!oVolume.HasValue && bShortElement)
                    {
                        bResult = true;
                    }
                    else if (oVolume.AsDouble() == 0 && bShortElement)
                    {
                        bResult = true;
                    }
                }
            }
            catch { }

            return bResult;
        }

        public void MakeCopingMambers(List<FamilyInstance> allBeams, double copingDistance,
            Plane trussLocationLinePlane)
        {
            foreach (var oBeam in allBeams)
            {
                // Each web is coped inside its own subtransaction. The document is regenerated and
                // the view refreshed once, after all of them.
                SubTransaction st = new SubTransaction(_document);
                st.Start();
                MakeCoping4Selected(oBeam, copingDistance, allBeams, trussLocationLinePlane);
                st.Commit();
            }

            _document.Regenerate();

            _uiApp.ActiveUIDocument.RefreshActiveView();
        }

        void MakeCoping4Selected(FamilyInstance oBeam, double copingDistance, List<FamilyInstance> lstBeams, 
            Plane trussLocationLinePlane)
        {
            // Only TrussWeb beams are coped here. A web whose GetAngleWithPlain value is within
            // 0.001 of π/2 is skipped.
            if (!Core.Core.isBeam(oBeam))
                return;

            if (oBeam.StructuralUsage != StructuralInstanceUsage.TrussWeb)
                return;

            var mainAngle = AngleUtils.GetAngleWithPlain(oBeam, trussLocationLinePlane);
            if (System.Math.Abs(System.Math.PI / 2 - mainAngle) < 0.001)
                return;

            var curve = oBeam.Location as LocationCurve;

            Line line = null;
            XYZ startPoint = null;
            XYZ endPoint = null;
            if (curve.Curve is Line)
            {
                line = curve.Curve as Line;

                startPoint = CurveUtils.GetEndPoint(line, 0);
                endPoint = CurveUtils.GetEndPoint(line, 1);
            }

            // Every TrussWeb in the list whose line intersects this web's line (Overlap) is a
            // candidate cutter. The web is cut only by members whose GetAngleWithPlain value is at
            // least its own, so of two crossing webs, the one with the smaller value is the one
            // cut.
            foreach (var beam in lstBeams)
            {
                try
                {
                    if (!Core.Core.isBeam(beam))
                        continue;

                    if (beam.StructuralUsage != StructuralInstanceUsage.TrussWeb)
                        continue;

                    var curve1 = beam.Location as LocationCurve;
                    if (curve1.Curve is Line)
                    {
                        var line2 = curve1.Curve as Line;

                        var intersectResult = line2.Intersect(line);
                        if (intersectResult == SetComparisonResult.Overlap)
                        {
                            var angle = AngleUtils.GetAngleWithPlain(beam, trussLocationLinePlane);
                            if (mainAngle > angle)
                                continue;

                            var mainBeamHalfW = BeamUtils.GetBeamBTransformed(beam) / 2;
                            double copingLength = 0;

                            var angleBetweenStringer = BeamUtils.Angle(beam, oBeam);
                            if (System.Math.Abs(angleBetweenStringer - System.Math.PI / 2) > 0.001)
                            {
                                if (angleBetweenStringer > System.Math.PI / 2)
                                    angleBetweenStringer = System.Math.PI - angleBetweenStringer;

                                // A zero size from GetBeamBTransformed is logged against the web,
                                // with messageNoB or messageNoH chosen by GetBeamTransformedWay.
                                // Processing of the pair continues.
                                var beamH = BeamUtils.GetBeamBTransformed(oBeam);
                                if (beamH == 0)
                                {
                                    var beam2BTransformed = BeamUtils.GetBeamTransformedWay(oBeam);
                                    if (beam2BTransformed)
                                    {
                                        Logger.WriteLine(string.Format(Localization.GetString("messageNoB"), ElementInfoUtils.GetFamilyAndTypeName(oBeam, false)), oBeam);
                                    }
                                    else
                                    {
                                        Logger.WriteLine(string.Format(Localization.GetString("messageNoH"), ElementInfoUtils.GetFamilyAndTypeName(oBeam, false)), oBeam);
                                    }
                                }


                                copingLength = mainBeamHalfW / System.Math.Sin(angleBetweenStringer) + 
                                    beamH / 2 / Core.Core.Tangent(angleBetweenStringer);
                            }
                            else
                            {
                                copingLength = mainBeamHalfW;
                            }

                            // The web is cut by the intersecting member, and its coping distance
                            // is set to the chosen value if the parameter exists. An exception for
                            // one pair is swallowed and the next member is tried.
                            oBeam.AddCoping(beam);

                            var copingDistanceParameter = ParameterUtilsAc.GetParameter(oBeam, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE);
                            if (copingDistanceParameter != null)
                            {
                                copingDistanceParameter.Set(copingDistance);
                            }
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }

        public void MakeCopingCords(List<FamilyInstance> cords, List<FamilyInstance> allBeams, double copingDistance)
        {
            // These collect, across all chords, the chord-to-chord copes and the original
            // extensions to undo after the chord pass.
            var copings2Remove = new List<CopingInfo>();

            var removeParameterInfoList = new ParameterInfoList();

            // Each chord is handled in its own subtransaction. The document is regenerated before
            // the recorded copes are removed.
            foreach (var topCord in cords)
            {
                SubTransaction st = new SubTransaction(_document);
                st.Start();
                MakeCopingTrussChord(topCord, allBeams, copingDistance, ref copings2Remove, ref removeParameterInfoList);
                st.Commit();
            }

            _document.Regenerate();

            // Chord-to-chord copes made in MakeCopingTrussChord are taken off again. Only copes
            // where the cut member is not a chord remain from this pass.
            foreach (var removingCouple in copings2Remove)
            {
                removingCouple.CutBeam.RemoveCoping(removingCouple.MainBeam);
            }

            _document.Regenerate();

            // Extensions are restored only after the copes have been removed and the document
            // regenerated.
            if (removeParameterInfoList != null)
            {
                if (removeParameterInfoList.Parameters != null)
                {
                    foreach (var parameterInfo in Enumerable.Reverse(removeParameterInfoList.Parameters))
                    {
                        // Each recorded entry is reset to the extension it had before the cope,
                        // the last first, so a chord coped twice gets its first value back.
                        // SetValue stores its value negated.
                        SortCopeUtilities.SetValue(parameterInfo, -parameterInfo.Value);
                    }
                }
            }

            _document.Regenerate();
        }

        public void MakeCopingTrussChord(FamilyInstance oMainBeam, List<FamilyInstance> allBeams, double copingDistance, 
            ref List<CopingInfo> copings2Remove, ref ParameterInfoList removeParameterInfoList)
        {
            if (!Core.Core.isBeam(oMainBeam))
                return;

            var curve = oMainBeam.Location as LocationCurve;

            Line line = null;
            XYZ startPoint = null;
            XYZ endPoint = null;
            // This is half of the chord's size from GetBeamBTransformed. It becomes the cope
            // length for a member meeting the chord at a right angle.
            double mainBeamHalfW = BeamUtils.GetBeamBTransformed(oMainBeam) / 2;
            if (curve.Curve is Line)
            {
                line = curve.Curve as Line;

                startPoint = CurveUtils.GetEndPoint(line, 0);
                endPoint = CurveUtils.GetEndPoint(line, 1);
            }

            foreach (var beam in allBeams)
            {
                try
                {
                    if (!Core.Core.isBeam(beam))
                        continue;

                    if (beam.Location is LocationCurve)
                    {
                        var curve1 = beam.Location as LocationCurve;
                        if (curve1.Curve is Line)
                        {
                            var line2 = curve1.Curve as Line;

                            var intersectResult = line.Intersect(line2);
                            if (intersectResult == SetComparisonResult.Overlap)
                            {
                                // Extension names and values are read before any change, so a
                                // chord's original extensions can be recorded for restoring.
                                string sStartName = null;
                                double sStartVal = 0;
                                SortCopeUtilities.GetStartExtension(beam, ref sStartName, ref sStartVal);
                                string sEndName = null;
                                double sEndVal = 0;
                                SortCopeUtilities.GetEndExtension(beam, ref sEndName, ref sEndVal);

                                double copingLength = 0;

                                // An angle above π/2 is folded to π minus the angle, and the cope
                                // length becomes mainBeamHalfW / Sin(angle) + (size/2) /
                                // Core.Core.Tangent(angle). Example: 120° folds to 60°, so with
                                // mainBeamHalfW 0.1 the first term is 0.1 / 0.866 ≈ 0.115. Within
                                // 0.001 rad of a right angle, the length is just mainBeamHalfW.
                                var angle = BeamUtils.Angle(oMainBeam, beam);
                                if (System.Math.Abs(angle - System.Math.PI / 2) > 0.001)
                                {
                                    if (angle > System.Math.PI / 2)
                                        angle = System.Math.PI - angle;

                                    var oBeamH = BeamUtils.GetBeamBTransformed(beam);
                                    // A zero member size is logged against the member, with
                                    // messageNoB or messageNoH chosen by GetBeamTransformedWay,
                                    // and the length is still computed.
                                    if (oBeamH == 0)
                                    {
                                        var beam2BTransformed = BeamUtils.GetBeamTransformedWay(beam);
                                        if (beam2BTransformed)
                                        {
                                            Logger.WriteLine(string.Format(Localization.GetString("messageNoB"), ElementInfoUtils.GetFamilyAndTypeName(beam, false)), beam);
                                        }
                                        else
                                        {
                                            Logger.WriteLine(string.Format(Localization.GetString("messageNoH"), ElementInfoUtils.GetFamilyAndTypeName(beam, false)), beam);
                                        }
                                    }
                                    
                                    copingLength = mainBeamHalfW / System.Math.Sin(angle) + (oBeamH / 2) / Core.Core.Tangent(angle);
                                }
                                else
                                {
                                    copingLength = mainBeamHalfW;
                                }

                                // If the member's start point lies on the chord (projected
                                // distance under 0.001), its start extension is set; otherwise its
                                // end point is checked the same way. A member touching the chord
                                // with neither end, such as one crossing it midway, is skipped
                                // without a cope.
                                if (System.Math.Abs(line.Project(CurveUtils.GetEndPoint(line2, 0)).Distance) < 0.001)
                                {
                                    SortCopeUtilities.SetStartExtension(beam, copingLength);
                                }
                                else if (System.Math.Abs(line.Project(CurveUtils.GetEndPoint(line2, 1)).Distance) < 0.001)
                                {
                                    SortCopeUtilities.SetEndExtension(beam, copingLength);
                                }
                                else
                                {
                                    continue;
                                }
                                // The member is cut by the chord. When the member is itself a
                                // chord, the pair and both original extensions are recorded so
                                // MakeCopingCords can remove this cope and restore them later. For
                                // webs, both the cope and the new extension stay.
                                beam.AddCoping(oMainBeam);

                                if (beam.StructuralUsage == StructuralInstanceUsage.TrussChord)
                                {
                                    copings2Remove.Add(new CopingInfo(beam, oMainBeam));

                                    removeParameterInfoList.AddParameter(beam, sStartName, sStartVal);
                                    removeParameterInfoList.AddParameter(beam, sEndName, sEndVal);
                                }

                                // The coping distance is set on every coped member that has the
                                // parameter, chords included, even though chord-to-chord copes are
                                // removed afterwards.
                                var copingDistanceParameter = ParameterUtilsAc.GetParameter(beam, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE);
                                if (copingDistanceParameter != null)
                                {
                                    copingDistanceParameter.Set(copingDistance);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }
    }
}
