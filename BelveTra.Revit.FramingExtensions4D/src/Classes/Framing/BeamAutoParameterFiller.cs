/*
 * Sorts framing elements into plates and studs by their Usage text or structural usage, and runs
 * automatic formula calculation on them. The batch entry points first set Rotated180 flags from
 * each beam's facing relative to the frame vectors. Then, if the steel tool is active or the
 * frame's settings enable wood formulas, they run the per-element calculation on every beam. The
 * per-element path picks a wood or generic formula manager for plates and studs and then persists
 * virtual parameters. The calculation and flag-setting methods each wrap their body in an empty
 * catch, so any failure ends that call silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FormulaManager;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public static class BeamAutoParameterFiller
    {
        /// <summary>
        /// Only elements accepted by BeamCreator.IsPlateForFormulas or IsStudForFormulas are
        /// processed, with the plate test checked first. Anything else, or a null beam, returns
        /// with nothing changed. Passing isCurrentFrameUpdate false skips persisting virtual
        /// parameters after the calculation.
        /// </summary>
        public static void AutoCalculateFormulas(Element beam, TotalFrame frame, CalculateFormulasForEnds calculateEnds = CalculateFormulasForEnds.Both, bool isCurrentFrameUpdate = true)
        {
            try
            {
                if (null != beam)
                {
                    if (BeamCreator.IsPlateForFormulas(beam))
                    {
                        if (GLOBAL_STATE.IsWoodTool())
                        {
                            var isRecalculateGirders = true;
                            // Without a frame, girder connections are recalculated by default;
                            // with a frame, its RecalculateVConnections setting decides.
                            if (frame != null)
                            {
                                isRecalculateGirders = frame.CommonWallFrameInfo.ToolsSettings.RecalculateVConnections;
                            }

                            // A null frame passes null as the layer width.
                            IBeamFormulaCalculator woodPlateFormulaManager = new WoodPlateAutoFormulaManager(frame?.GetCurrentLayerWidth(), isRecalculateGirders, frame);
                            woodPlateFormulaManager.Calculate(beam, calculateEnds);
                        }
                        else
                        {
                            var formulaManager = new AutoFormulaManager();
                            formulaManager.CalculatePlate(beam, calculateEnds);
                        }

                        if (isCurrentFrameUpdate)
                        {
                            VirtualParameterFactory.Create().PersistVirtualParameters(beam);
                        }

                    }
                    else if (BeamCreator.IsStudForFormulas(beam))
                    {
                        if (GLOBAL_STATE.IsWoodTool())
                        {
                            IBeamFormulaCalculator woodPlateFormulaManager = new WoodStudAutoFormulaManager(frame, frame?.GetCurrentLayerWidth());
                            woodPlateFormulaManager.Calculate(beam, calculateEnds);
                        }
                        else
                        {
                            var formulaManager = new AutoFormulaManager();
                            formulaManager.CalculateStud(beam, calculateEnds);
                        }

                        if (isCurrentFrameUpdate)
                        {
                            VirtualParameterFactory.Create().PersistVirtualParameters(beam);
                        }

                    }
                }
            }
            catch { }
        }

        public static string GetBeamUsage(Element beam)
        {
            var usage = beam.GetParameterValueInstaceOrTypeAsStringNotNullable("Usage");
            return usage;
        }

        public static bool IsPlate(Element beam)
        {
            var usage = GetBeamUsage(beam);
            // This is an exact, case-sensitive match: "Plate", "Brace" or "Bridging" count, but
            // "Top Plate" or "plate" do not. IsPlateByContains is the substring form.
            return "Plate" == usage || "Brace" == usage || "Bridging" == usage;
        }

        public static bool IsStud(Element beam)
        {
            var usage = GetBeamUsage(beam);
            return "Stud" == usage;
        }

        public static bool IsPlateByContains(Element beam)
        {
            var usage = GetBeamUsage(beam).ToLower();
            // A GirderRafter family instance counts as a plate whatever its Usage text says.
            if (beam is FamilyInstance && (beam as FamilyInstance).StructuralUsage == StructuralInstanceUsage.GirderRafter)
            {
                return true;
            }

            // This is a lower-cased substring test, so "Top Plate" and "Rim Joist" both match.
            return usage.Contains("plate") || usage.Contains("brace") || usage.Contains("bridging") || usage.Contains("rim joist") || usage.Contains("girder") || usage.Contains("board");
        }

        /// <summary>
        /// A TrussChord instance returns true before Usage is read. Any "joist" except a rim joist
        /// counts as a stud, so "Floor Joist" gives true and "Rim Joist" gives false, which leaves
        /// rim joists on the plate side in IsPlateByContains.
        /// </summary>
        public static bool IsStudByContains(Element beam)
        {
            if (beam is FamilyInstance && (beam as FamilyInstance).StructuralUsage == StructuralInstanceUsage.TrussChord)
            {
                return true;
            }

            var usage = GetBeamUsage(beam).ToLower();
            return usage.Contains("stud") || (!usage.Contains("rim joist") && usage.Contains("joist")) || usage.Contains("column") || usage.Contains("post");
        }

        public static bool IsLog(Element beam)
        {
            // The null-conditional makes a null usage compare unequal and return false.
            return GetBeamUsage(beam)?.ToLower() == "log";
        }

        public static void AutoCalculateFormulasTruss(Element beam)
        {
            try
            {
                if (null != beam)
                {
                    var usage = beam.GetParameterValueInstaceOrTypeAsStringNotNullable("Usage");
                    // Only exact matches are handled, always for both ends; unlike IsPlate,
                    // "Brace", "Bridging" or any other Usage does nothing here.
                    switch (usage)
                    {
                        case "Plate":
                            var formulaManagerTruss = new AutoFormulaManagerTruss();
                            formulaManagerTruss.CalculatePlate(beam, CalculateFormulasForEnds.Both);
                            break;

                        case "Stud":
                            var formulaManager = new AutoFormulaManagerTruss();
                            formulaManager.CalculateStud(beam, CalculateFormulasForEnds.Both);
                            break;
                    }
                }
            }
            catch { }
        }

        internal static void AutoCalculateFormulas(TotalFrame totalWallFrame, Document doc)
        {
            try
            {
                // Collects the frame's beams and passes the frame's start-to-end direction as the
                // direction argument.
                var allFrameBeams = totalWallFrame.GetAllFrameBeams(doc, true, false);
                AutoCalculateFormulas(doc, totalWallFrame, allFrameBeams, totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ());
            }
            catch { }
        }

        /// <summary>
        /// Rotation flags are written before any formula runs. Formulas then run only for the steel
        /// tool or when the frame enables wood formulas, so the wood tool with a null frame skips
        /// them. Each beam goes through the per-element overload with isCurrentFrameUpdate left at
        /// true, so virtual parameters are persisted beam by beam.
        /// </summary>
        public static void AutoCalculateFormulas(Document doc, TotalFrame frame, List<FamilyInstance> beams, XYZ frameLeftToRightDir, CalculateFormulasForEnds calculateEnds = CalculateFormulasForEnds.Both, bool setStudRotated = true)
        {
            try
            {
                if (setStudRotated)
                {
                    SetStudRotated(beams, frame, doc);
                }

                if (GLOBAL_STATE.IsSteelTool() || (frame?.CommonWallFrameInfo?.ToolsSettings?.EnableFormulasForWoodElements == true))
                {
                    foreach (FamilyInstance beam in beams)
                    {
                        AutoCalculateFormulas(beam, frame, calculateEnds);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sorts the frame's beams into groups by facing direction. In each group it sets the flag
        /// true on matching beams and explicitly false on the rest, so no earlier value survives. A
        /// null frame throws inside the try and leaves every flag unchanged.
        /// </summary>
        private static void SetStudRotated(List<FamilyInstance> beams, TotalFrame frame, Document doc)
        {
            try
            {
                // When rotation comes from custom joins, every flag is left alone.
                if (BeamCreator.SetRotate180ParameterFromCustomJoins)
                {
                    return;
                }

                FrameVectorBase fv = frame.CommonWallFrameInfo.FrameV;
                bool flag180 = frame.Get180();

                var studTypes = ((StudType[])Enum.GetValues(typeof(StudType))).ToList();
                // Bracing and additional-element stud types are excluded, so their beams keep
                // whatever flag they already had.
                studTypes.RemoveAll(x => x == StudType.BracingStud || x == StudType.BracingGroupStud || x == StudType.HorAdditionalElementStud || x == StudType.VerAdditionalElementStud);
                List<FamilyInstance> beamsFrame = frame.GetBeams(doc, studTypes);

                // Top and bottom plates whose curve runs parallel to the bottom-to-top vector, in
                // either direction, are kept out of the stud group and the remainder group.
                List<FamilyInstance> verticalPlateBeams = frame.GetAllTopBottomPlateBeams(doc).Where(x => LocationUtils.GetVectorOfElementLocationCurve(x).IsVectorsEqualAnySide(fv.BottomToTop)).ToList();
                List<FamilyInstance> studs = beamsFrame.Where(x => verticalPlateBeams.All(vp => x.Id != vp.Id)).ToList().FindAll(x => x.FacingOrientation.IsVectorsEqualAnySide(fv.LeftToRight));
                var rotated = new List<FamilyInstance>();
                // Among studs facing along the left-to-right axis, those facing exactly
                // LeftToRight are rotated. When the frame's 180 flag is set, those facing the
                // opposite way are rotated instead.
                if (!flag180)
                {
                    rotated = studs.FindAll(x => x.FacingOrientation.IsVectorsEqual(fv.LeftToRight));
                }
                else
                {
                    rotated = studs.FindAll(x => x.FacingOrientation.IsVectorsEqual(fv.LeftToRight.Negate()));
                }

                rotated.ForEach(x => x.SetIsRotated180(true));
                studs.FindAll(x => rotated.All(y => y.Id != x.Id)).ForEach(z => z.SetIsRotated180(false));

                // Beams facing the frame normal in either direction are rotated only when they
                // face exactly along Normal.
                var rotatedToExternalInternal = beamsFrame.FindAll(x => x.FacingOrientation.IsVectorsEqualAnySide(fv.Normal));
                var rotatedToExternalInternalRotated180 = rotatedToExternalInternal.FindAll(x => x.FacingOrientation.IsVectorsEqual(fv.Normal));
                rotatedToExternalInternalRotated180.ForEach(x => x.SetIsRotated180(true));
                rotatedToExternalInternal.Where(x => rotatedToExternalInternalRotated180.All(r => r.Id != x.Id)).ForEachExt(x => x.SetIsRotated180(false));

                // The remainder (beams that are not side-facing studs, normal-facing beams or
                // vertical plates) is judged by whether its facing points toward the plate vector.
                var simpleStuds = beamsFrame.FindAll(x => studs.All(stud => stud.Id != x.Id) && rotatedToExternalInternal.All(external => external.Id != x.Id) && verticalPlateBeams.All(vp => vp.Id != x.Id));
                var plateRotated180Vector = fv.BottomToTop.Negate();
                // The plate vector is top-to-bottom for non-wood tools and is flipped to
                // bottom-to-top for the wood tool.
                if (GLOBAL_STATE.IsWoodTool())
                {
                    plateRotated180Vector = plateRotated180Vector.Negate();
                }

                var rotatedPlates = simpleStuds.FindAll(plate => plate.FacingOrientation.IsVectorPointingToSide(plateRotated180Vector));
                rotatedPlates.ForEach(x => x.SetIsRotated180(true));
                simpleStuds.FindAll(x => rotatedPlates.All(y => y.Id != x.Id)).ForEach(z => z.SetIsRotated180(false));
            }
            catch { }
        }

        internal static void AutoCalculateFormulasIfNeeded(FamilyInstance additionalElement, XYZ frameStartToEndDir, TotalFrame frame, Document doc)
        {
            try 
            { 
                AutoCalculateFormulasIfNeeded(new List<FamilyInstance> { additionalElement }, frameStartToEndDir, frame, doc);
            }
            catch { }
        }

        internal static void AutoCalculateFormulasIfNeeded(List<FamilyInstance> additionalElements, XYZ frameStartToEndDir, TotalFrame frame, Document doc)
        {
            try
            {
                // Regenerates the first element's document before and after the calculation. An
                // empty list makes First throw, and the catch ends the call without effect.
                DocumentRefreshUtils.RegenerateDocument(additionalElements.First().Document);
                AutoCalculateFormulas(doc, frame, additionalElements, frameStartToEndDir);

                DocumentRefreshUtils.RegenerateDocument(additionalElements.First().Document);
            }
            catch { }
        }

        /// <summary>
        /// Returns true for stud-like or column elements; otherwise it returns true only when Usage
        /// is null, empty or whitespace.
        /// </summary>
        public static bool IsStudByContainsOrEmptyUsage(Element element)
        {
            if (!element.IsStudByContainsOrColumn())
            {
                var usage = GetBeamUsage(element);
                return string.IsNullOrWhiteSpace(usage);
            }

            return true;
        }

        /// <summary>
        /// Checks in order: Column structural usage, then the TrussChord and stud substring tests
        /// in IsStudByContains, then the Structural Columns category.
        /// </summary>
        public static bool IsStudByContainsOrColumn(this Element element)
        {
            if (element is FamilyInstance)
            {
                if ((element as FamilyInstance).StructuralUsage == StructuralInstanceUsage.Column)
                {
                    return true;
                }
            }

            return IsStudByContains(element) || element?.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns;
        }

    }
}
