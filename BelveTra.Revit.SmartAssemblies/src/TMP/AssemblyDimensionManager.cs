/*
 * Builds the dimensions of one assembly detail section view and returns every dimension it created
 * or replaced. Width dimensions are made first, and their top and bottom lists, face references
 * and shared point cache feed the left and right side stages. Smart dimension placeholders are
 * then filled, and rebar placeholders too when rebars are not set to use the smart dimension
 * configuration. Null entries are dropped, each group is shifted outward, text notes are added,
 * and dimensions are split on equality per category. Every stage sits in its own try block, so a
 * failure skips only that stage, and the result is always persisted to the view.
 */
using BelveTra.Common.Persistance;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.WorkshopDrawings.Dimensioning.Text;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.SmartAssemblies.SmartDimensions;
using BelveTra.Revit.SmartAssemblies.TMP.Annotate;
using BelveTra.Revit.SmartAssemblies.TMP.Cache;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.Config;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.DimensionComments;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.GeometryParsing;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CA1416, ARG004, CA1806, S1066, S6966, S1215

using UnitExtensions = BelveTra.Revit.UnitUtilities.MyUnit;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.Revit.SmartAssemblies.TMP
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// Supplies the dimension type, the split-on-equality settings per category and the switch
        /// for moving overlapping text.
        /// </summary>
        private SmartAssembliesSettingsVM _settings;
        /// <summary>
        /// Its planes are used as the element outline for annotation; when their top plane is
        /// missing, bounding planes of the elements replace them.
        /// </summary>
        private ElementCuts _ec;
        /// <summary>
        /// Passed to the most-distant-points cache that the width and side stages share.
        /// </summary>
        private ElementCutsParser _cp;
        private readonly DetailLineStyleSetter _detailLineStyleSetter;
        private readonly ISmartDimensionsAvailableParameterFilters _documentParameterProvider;
        /// <summary>
        /// Supplies the offset factor from the element used by the width and side stages, and the
        /// rebar settings.
        /// </summary>
        private MainConfig _config;

        /// <summary>
        /// When a stage throws, the method carries on with whatever the earlier stages left in the
        /// lists, so the return value may hold only part of the dimensions.
        /// </summary>
        public List<Dimension> CreateDetailSectionDimension(ViewSection view, List<Element> elements, Element mainElement, PositionVectors pv, AssemblyViewConfigItem c, bool topview = false, bool isSectionB = false)
        {
            List<Dimension> ret = new List<Dimension>();
            List<Element> createdTags = new List<Element>();

            try
            {
                // One cache instance is shared by the width call and both side calls, so the
                // extreme points in the view are worked out against the same element set.
                var cache = new SmartAssmebliesMostDistantPointsInViewCache(elements, view, _cp);

                var mfr = new List<FaceAndReference>();
                var bottomDimensions = new List<DimensionInfo>();
                // topDimensions collects the top width dimensions and bottomDimensions the bottom
                // ones; the placeholder references and cache produced here feed the side and rebar
                // stages below.
                var topDimensions = CreateDetailSectionDimensionsWidth(c, view, elements, mainElement, _config.Settings.DistanceFromElementFactor, out bottomDimensions, pv, out mfr, out var topLine, out var bottomLine, cache, topview);

                // These lines stay null if the side stage throws, and in that case they are passed
                // on as null to the smart dimension and rebar placeholder calls.
                Line leftLine = null;
                Line rightLine = null;

                // Both pairs start empty, so the later RemoveAll, shift and annotation steps
                // always get lists, even when the side stage fails.
                DimensionsPair dimsLeft = new DimensionsPair();
                DimensionsPair dimsRight = new DimensionsPair();

                List<FaceAndReference> sr = new List<FaceAndReference>();

                var sdSettingsPersister = new DimensionSettingsPersister();
                SmartAssembliesToSmartDimensionsHellper smh = new SmartAssembliesToSmartDimensionsHellper(sdSettingsPersister, view, _documentParameterProvider);

                DimensionPersister persister = null;

                try
                {
                    List<FaceAndReference> srb = new List<FaceAndReference>();

                    // The integer picks the side: 0 with the top width dimensions gives the left
                    // pair, and 1 with the bottom ones gives the right pair. The face references
                    // returned in sr are later handed to the rebar stage.
                    dimsLeft = CreateSIDEDimensions(c, view, elements, mainElement, _config.Settings.DistanceFromElementFactor, topDimensions, pv, 0, out leftLine, out sr, mfr, cache);

                    dimsRight = CreateSIDEDimensions(c, view, elements, mainElement, _config.Settings.DistanceFromElementFactor, bottomDimensions, pv, 1, out rightLine, out srb, mfr, cache);

                    // persister stays null if this call throws, which is why the split stage later
                    // saves through persister with a null check.
                    smh.PlaceSmartDimensionsInPlaceholders(view, topDimensions, bottomDimensions, dimsLeft, dimsRight, topLine, bottomLine, leftLine, rightLine, mainElement, _settings, out persister);
                    
                    // The created tags are collected here, so they are persisted to the view
                    // together with the dimensions at the end.
                    AddSmartDimensionTagsToCreatedCollection(createdTags, bottomDimensions, topDimensions, dimsLeft, dimsRight);
                    
                    // Side dimensions go into the result now, while the width dimensions are added
                    // only after the splits, when replaced ones have already been removed from
                    // their lists.
                    ret.AddRange(dimsLeft.TopOrLeftDimensions.Select(x=>x.Dimension));
                    ret.AddRange(dimsLeft.BottomOrRightDimensions.Select(x => x.Dimension));
                    ret.AddRange(dimsRight.TopOrLeftDimensions.Select(x => x.Dimension));
                    ret.AddRange(dimsRight.BottomOrRightDimensions.Select(x => x.Dimension));
                }
                catch
                {
                    
                }

                // The same type is used for the rebar placeholders and as the dimension type
                // passed to every split on equality.
                var rebarDimensionType = _settings.CommonDimensionType.GetDimensionType(view.Document);

                // Rebar placeholders are filled here only when rebars do not use the smart
                // dimension configuration.
                if (!_config.Settings.RebarSettings.UseSmartDimensionCofiguration)
                {
                    PlaceRebarDimensionsInPlaceholders(view, topDimensions, bottomDimensions, dimsLeft, dimsRight, topLine, bottomLine, leftLine, rightLine, mfr, sr, rebarDimensionType, createdTags, ret);
                }

                try
                {
                    // Entries without a Revit dimension are dropped, so the shift, annotation and
                    // split steps work only on dimensions that exist.
                    topDimensions.RemoveAll(x => x.Dimension == null);
                    bottomDimensions.RemoveAll(x => x.Dimension == null);
                    dimsLeft.BottomOrRightDimensions.RemoveAll(x => x.Dimension == null);
                    dimsLeft.TopOrLeftDimensions.RemoveAll(x => x.Dimension == null);
                    dimsRight.BottomOrRightDimensions.RemoveAll(x => x.Dimension == null);
                    dimsRight.TopOrLeftDimensions.RemoveAll(x => x.Dimension == null);
                }
                catch
                {

                }
                try
                {
                    // Each group is pushed away from the element in its own direction: top goes
                    // up, bottom goes down, and each side pair moves right for its BottomOrRight
                    // list and left for its TopOrLeft list.
                    if (topDimensions.Count > 0)
                    {
                        ShiftDimensionsInPlace(topDimensions, view.UpDirection, view);
                    }

                    if (bottomDimensions.Count > 0)
                    {
                        ShiftDimensionsInPlace(bottomDimensions, view.UpDirection.Negate(), view);
                    }

                    if (dimsLeft.BottomOrRightDimensions.Count > 0)
                    {
                        ShiftDimensionsInPlace(dimsLeft.BottomOrRightDimensions, view.RightDirection, view);
                    }

                    if (dimsLeft.TopOrLeftDimensions.Count > 0)
                    {
                        ShiftDimensionsInPlace(dimsLeft.TopOrLeftDimensions, view.RightDirection.Negate(), view);
                    }

                    if (dimsRight.BottomOrRightDimensions.Count > 0)
                    {
                        ShiftDimensionsInPlace(dimsRight.BottomOrRightDimensions, view.RightDirection, view);
                    }

                    if (dimsRight.TopOrLeftDimensions.Count > 0)
                    {
                        ShiftDimensionsInPlace(dimsRight.TopOrLeftDimensions, view.RightDirection.Negate(), view);
                    }
                }
                catch
                {
                }

                try
                {
                    // Width means the top and bottom lists, and height means all four side lists.
                    // The annotater gets both groups apart and also combined.
                    var widthDimensions = new List<DimensionInfo>();
                    widthDimensions.AddRange(topDimensions);
                    widthDimensions.AddRange(bottomDimensions);

                    var heightDimensions = new List<DimensionInfo>();
                    heightDimensions.AddRange(dimsLeft.BottomOrRightDimensions);
                    heightDimensions.AddRange(dimsLeft.TopOrLeftDimensions);
                    heightDimensions.AddRange(dimsRight.BottomOrRightDimensions);
                    heightDimensions.AddRange(dimsRight.TopOrLeftDimensions);

                    var allDimensions = new List<DimensionInfo>();
                    allDimensions.AddRange(widthDimensions);
                    allDimensions.AddRange(heightDimensions);

                    // The smart dimension entries are appended last, so the annotater and the
                    // splits see width, height and smart dimensions together.
                    allDimensions.AddRange(smh.GetByMeasureDimensions());
                    
                    try
                    {
                        var el = _ec.planes;

                        if (el.Top?.Plane == null)
                        {
                            // The fallback takes the six bounding planes of the elements, aligned
                            // with the view's up, right and view directions.
                            el = new ElementPlanes(SixBoundingPlanes.GetBoundingPlanesOfElements(elements,
                                view.UpDirection, view.RightDirection, view.ViewDirection));
                        }

                        // The annotater gets two four-plane outlines: the element planes and the
                        // planes of the outermost dimensions. Text notes and corner lines are
                        // placed between them.
                        var dann = new DimensionsAnnotater(_settings,
                            GetElementPlanes(el, topDimensions, bottomDimensions, new DimensionsPair(dimsLeft, dimsRight), view).ToFourBoundingPlanes(), 
                            GetlastDimensionPlanes(el, topDimensions, bottomDimensions, new DimensionsPair(dimsLeft, dimsRight)).ToFourBoundingPlanes(), 
                            view, _detailLineStyleSetter, _documentParameterProvider);

                        createdTags.AddRange(dann.CreateTextNotesJoinCornersAndTexNoteLines(mainElement, allDimensions, widthDimensions, heightDimensions));
                    }
                    catch
                    {
                    }

                    // The main element split skips section B views. It takes every dimension
                    // except the hosted concrete, hosted steel, rebar and smart dimension types,
                    // which are split under their own settings below.
                    if (!isSectionB && _settings.MainElementSplitOnEquality.SplitDimensionsOnEquality)
                    {
                        var splitByEquality = SplitByEquality(allDimensions.FindAll(x => (x.DimensionType != DimensioningType.HostedMassesConrete) && (x.DimensionType != DimensioningType.HostedDetailsSteel) && (x.DimensionType != DimensioningType.Rebar) && (x.DimensionType != DimensioningType.SmartDimensions)).ToList(), view, _settings.MainElementSplitOnEquality, rebarDimensionType, null);
                        ret.AddRange(splitByEquality);
                    }

                    if (_settings.HostedConcreteSplitOnEquality.SplitDimensionsOnEquality)
                    {
                        var splitByEquality = SplitByEquality(allDimensions.FindAll(x => x.DimensionType == DimensioningType.HostedMassesConrete).ToList(), view, _settings.HostedConcreteSplitOnEquality, rebarDimensionType, null);
                        ret.AddRange(splitByEquality);
                    }

                    if (_settings.HostedSteelSplitOnEquality.SplitDimensionsOnEquality)
                    {
                        var splitByEquality = SplitByEquality(allDimensions.FindAll(x => x.DimensionType == DimensioningType.HostedDetailsSteel).ToList(), view, _settings.HostedSteelSplitOnEquality, rebarDimensionType, null);
                        ret.AddRange(splitByEquality);
                    }

                    if (_settings.RebarsSplitOnEquality.SplitDimensionsOnEquality)
                    {
                        var splitByEquality = SplitByEquality(allDimensions.FindAll(x => x.DimensionType == DimensioningType.Rebar).ToList(), view, _settings.RebarsSplitOnEquality, rebarDimensionType, null);
                        ret.AddRange(splitByEquality);
                    }


                    // Smart dimensions are split one by one, using the settings stored on each
                    // dimension rather than the category settings.
                    try
                    {
                        var smartDimensions = allDimensions.FindAll(x => x.IsSmartDimensionsDimension).ToList();

                        var sdSettingsProvider = new DimensionSettingsPersister();

                        foreach (var sd in smartDimensions)
                        {
                            var smartDimensionInfo = sdSettingsProvider.Provide(sd.Dimension);

                            if (smartDimensionInfo?.SplitSettings?.SplitDimensionsOnEquality == true)
                            {
                                // The indexes are found before the split. For a dimension that is
                                // replaced, its entry is then removed from the lists, so the width
                                // dimensions added to the result at the end do not include the
                                // original again.
                                var allIndex = allDimensions.FindIndex(x => x.Dimension.Id == sd.Dimension.Id);
                                var topIndex = topDimensions.FindIndex(x => x.Dimension.Id == sd.Dimension.Id);
                                var bottomIndex = bottomDimensions.FindIndex(x => x.Dimension.Id == sd.Dimension.Id);
                                
                                var changedAfterMove = SplitDimensionOnEqualitySettings.SplitByEquality(new List<Dimension>() { sd.Dimension }, view, smartDimensionInfo.SplitSettings);

                                // An empty result means the dimension was not split, and the lists
                                // stay as they are.
                                if (changedAfterMove.Any())
                                {
                                    if (allIndex != -1)
                                        allDimensions.RemoveAt(allIndex);
                                    if (topIndex != -1)
                                        topDimensions.RemoveAt(topIndex);
                                    if (bottomIndex != -1)
                                        bottomDimensions.RemoveAt(bottomIndex);

                                    // New pieces receive the source dimension's stored settings
                                    // and are saved through persister, so they stay linked as smart
                                    // dimensions.
                                    changedAfterMove.ForEach(newDim => sdSettingsProvider.SetValue(newDim, smartDimensionInfo));
                                    persister?.SaveDimensions(changedAfterMove);

                                    ret.AddRange(changedAfterMove);
                                }
                            }
                            else
                            {
                                // When no split is configured but the equality formula is on, a
                                // dimension gets DIM_DISPLAY_EQ set to 2 only if some run of equal
                                // segments is long enough. For example, with a minimum of 2, a run
                                // of Size 3 gives 3 - 1 = 2 and qualifies, while a run of Size 2
                                // does not.
                                if (smartDimensionInfo?.SplitSettings?.UseEqualityFormula == true)
                                {
                                    if (sd.Dimension != null && SplitDimensionOnEqualitySettings.GetEqualSegments(sd.Dimension).Any(x => x.Size - 1 >= smartDimensionInfo.SplitSettings.MinimumNumberOfEqualSegmentsToSplit))
                                    {
                                        ParameterUtilsAc.SetParameterValue(sd.Dimension, BuiltInParameter.DIM_DISPLAY_EQ, 2);
                                    }
                                }
                                
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }


                // The width lists now hold only dimensions that were not replaced by smart
                // dimension splits, and the smart placeholder dimensions are added last.
                ret.AddRange(topDimensions.Select(x =>x.Dimension).ToList());
                ret.AddRange(bottomDimensions.Select(x => x.Dimension).ToList());
                ret.AddRange(smh.GetByMeasureDimensions().Select(x => x.Dimension));
            }
            catch
            {

            }

            // Runs even when the main block failed, and persists whatever the result list and the
            // created tags hold at that point.
            PesistDimensionsToView(view, ret, createdTags);

            // Text overlaid by other dimensions is moved out on each returned dimension, including
            // the pieces produced by the splits.
            if (_settings.MoveOutIntersectedDimensionText)
            {
                var adjuster = new DimensionTextAdjuster();
                ret.ForEachExt(x => adjuster.MoveOutOverlaidText(x));
            }

            return ret;
        }
    }
}
