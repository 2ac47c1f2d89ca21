/*
 * Gathers the elements that make up a framing assembly for a framing host and works out which
 * compound-structure layers take part in it. The main path starts from the frame beams of every
 * frame and takes their super components. It expands these to the lowest-level subcomponents plus
 * their hosted elements and system rebars, then adds hosted, linked, host and insert elements
 * chosen by GLOBAL_SETTINGS switches and drops flagged ones. Parts built for the sheathing,
 * paneling and other sheathing-configured layers are appended last. The layer helpers read the
 * host type's layer configuration through GetHostObjectLinkInfoUpdatedLightweightVersion and map
 * each entry back to a layer of the type with FindInType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.Utilities;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils
{
    public static partial class FrameAssemblyUtilities
    {
        /// <summary>
        /// Umożliwia pobranie wszystkich elementów dla assembly.
        /// Start od pryncipali (podstawowych elementów) rozszerzając je
        /// o elementy niższego rzędu.
        /// </summary>
        public static List<Element> GetAllFrameElementsAsInFramingAssembly(this FramingHost frameHost, bool removeElementsAlreadyInAssembly = true, bool filterOutBuildInPlaceAndLinkToConnected = true)
        {
            // Resolves the host and its frames first; the overload below does all of the work.
            WallAndFrames hostAndFrames = WallAndFrames.Get(frameHost);
            return GetAllFrameElementsAsInFramingAssembly(hostAndFrames, removeElementsAlreadyInAssembly, filterOutBuildInPlaceAndLinkToConnected);
        }

        /// <summary>
        /// Returns an empty list when there are no frames or when the beam expansion throws. A
        /// failure while collecting layer parts only drops those parts, because that step has its
        /// own try block.
        /// </summary>
        public static List<Element> GetAllFrameElementsAsInFramingAssembly(WallAndFrames hostAndFrames, bool removeElementsAlreadyInAssembly = true, bool filterOutBuildInPlaceAndLinkToConnected = true)
        {
            List<Element> allFrameElements = new List<Element>();
            try
            {
                if (hostAndFrames.Frames.Count > 0)
                {
                    List<FamilyInstance> allFrameBeams = new List<FamilyInstance>();
                    // Beams of all frames are pooled, so super components and hosted elements are
                    // found once for the whole host.
                    hostAndFrames.Frames.ForEach(totalWallFrame => allFrameBeams.AddRange(totalWallFrame.GetAllFrameBeams(hostAndFrames.FrameHost.Document, true)));

                    // Expansion starts from the super components of the beams and goes back down
                    // to the lowest-level subcomponents inside
                    // GetAllElementsForAssemblyFromElements.
                    List<Element> superComponents = allFrameBeams.Cast<Element>().ToList().GetSuperComponents();
                    allFrameElements = GetSubComponents(allFrameBeams, hostAndFrames.FrameHost, superComponents, removeElementsAlreadyInAssembly, filterOutBuildInPlaceAndLinkToConnected);

                    try
                    {
                        //Pobierz listę layerów do dodania z uwzględnieniem podrzędności sheetingów
                        List<CompoundStructureLayerInfo> layersToAddToAssembly = GetLayersToAddToAssembly(hostAndFrames.FrameHost);
                        // The first frame's FrameV.BottomToTop value is passed for every layer, so
                        // one orientation is used for the whole host.
                        List<Element> allPartElements = AssemblyPartsByConfigUtilities.GetCreatePartsAndTheirHostedElementsBelongingToLayers(hostAndFrames.FrameHost, layersToAddToAssembly, hostAndFrames.Frames[0].CommonWallFrameInfo.FrameV.BottomToTop);
                        //Dodaj listę elementów do assembly
                        allFrameElements.AddRange(allPartElements);
                    }
                    catch { }
                    // Distinct keeps the first occurrence, so the beam that GetSubComponents
                    // placed at the front stays first even when the part lists repeat it.
                    allFrameElements = allFrameElements.Distinct().ToList();
                }
            }
            catch { }
            return allFrameElements;
        }

        /// <summary>
        /// Pokaż na core parts etc.
        /// </summary>
        public static List<CompoundStructureLayerInfo> GetLayersToAddToAssembly(FramingHost frameHost)
        {
            //Ustal jakie warstwy powinny zostać dodane do assembly
            HostObjAttributes selectedHostObjetType = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);
            HostObjectAttrbutesAndLayerInfo hostObjetTypeAndCoreLayerInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(selectedHostObjetType);
            List<HostObjectLayerConfigVM> sheetingLayers = new List<HostObjectLayerConfigVM>();
            // The out list from the overload is discarded here; only the layer infos are returned.
            return GetLayersToAddToAssembly(hostObjetTypeAndCoreLayerInfo, selectedHostObjetType, out sheetingLayers);
        }

        /// <summary>
        /// Pokaż na core parts etc.
        /// </summary>
        public static List<CompoundStructureLayerInfo> GetLayersToAddToAssembly(HostObjectAttrbutesAndLayerInfo selectedWallConfig, HostObjAttributes frameHostType, out List<HostObjectLayerConfigVM> sheetingLayers)
        {
            //Inicialization
            List<CompoundStructureLayerInfo> layersToAddToAssembly = new List<CompoundStructureLayerInfo>();
            // The out list is assigned before the try, so callers get an empty list rather than a
            // partial one if reading the configuration throws at once.
            sheetingLayers = new List<HostObjectLayerConfigVM>();

            //Pobierz listę warstw do dodania
            try
            {
                //Pobierz listę warstw sheetingów
                sheetingLayers = selectedWallConfig.LayerInfo.FindAll((HostObjectLayerConfigVM x) => x.FramingLayerType.IsSheathing());
                //Pobierz listę warstw zwiększenia drewna (paneling)
                List<HostObjectLayerConfigVM> panelingLayers = selectedWallConfig.LayerInfo.FindAll((HostObjectLayerConfigVM x) => x.FramingLayerType.IsPaneling());
                //Pobierz warstwy, które nie są ani sheathingowe, ani panelingowe i dodatkowo maja przypisany sheathing, ale nie zawierają panelingu
                List<HostObjectLayerConfigVM> layersWithSheathingButOtherThanIsSheathingAndOtherThanIsPaneling = selectedWallConfig.LayerInfo.FindAll((HostObjectLayerConfigVM x) =>
                    x.HasSheathingConfigAssigned() && !x.FramingLayerType.IsSheathing() && !x.FramingLayerType.IsPaneling() && !x.HidePartsOfThisLayer.Value);

                //Dodaj sheetingi do listy
                sheetingLayers.ForEach((x) => layersToAddToAssembly.Add(x.FindInType(frameHostType)));
                //Dodaj paneling do listy
                panelingLayers.ForEach((x) => layersToAddToAssembly.Add(x.FindInType(frameHostType)));

                //Dodaj pozostałe warstwy
                layersWithSheathingButOtherThanIsSheathingAndOtherThanIsPaneling.ForEach((x) => layersToAddToAssembly.Add(x.FindInType(frameHostType)));

                //Scal listę layerów sheathingowych, panelingowych i pozostałych w jedną listę
                sheetingLayers.AddRange(panelingLayers);
                // After the merge, the out list holds the configurations in the same order as the
                // returned layers: sheathing, then paneling, then the other sheathing-configured
                // layers that don't hide their parts. When nothing throws, index i of one list
                // matches index i of the other.
                sheetingLayers.AddRange(layersWithSheathingButOtherThanIsSheathingAndOtherThanIsPaneling);

            }
            catch { }
            // If any step throws, the layers added before it are returned, and the out list may
            // then not line up with them.
            return layersToAddToAssembly;
        }

        /// <summary>
        /// Uses the same selection as GetSheetingLayersWithLinkInfo, but returns only the matching
        /// layers of the host type, without the configuration objects.
        /// </summary>
        public static List<CompoundStructureLayerInfo> GetSheetingLayers(
            FramingHost frameHost,
            Predicate<FrameLayerType> checkIfIsSheathing = null)
        {
            List<CompoundStructureLayerInfo> sheetingLayers = new List<CompoundStructureLayerInfo>();

            //Ustal jakie warstwy powinny zostać dodane do assembly
            HostObjAttributes hostObjAttributes = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);

            List<HostObjectLayerConfigVM> sheetingLayerConfigs = GetSheetingLayersWithLinkInfo(frameHost, checkIfIsSheathing);

            sheetingLayerConfigs.ForEach((x) => sheetingLayers.Add(x.FindInType(hostObjAttributes)));

            return sheetingLayers;
        }

        /// <summary>
        /// Returns the configuration entries whose FramingLayerType passes the predicate, kept in
        /// LayerInfo order.
        /// </summary>
        public static List<HostObjectLayerConfigVM> GetSheetingLayersWithLinkInfo(FramingHost frameHost,
            Predicate<FrameLayerType> checkIfIsSheathing = null)
        {
            //Inicialization
            List<HostObjectLayerConfigVM> sheetingLayers = new List<HostObjectLayerConfigVM>();

            // A null predicate falls back to FrameLayerTypeUtils.IsSheathing, so callers can pass
            // a different layer test without a separate method.
            if (checkIfIsSheathing == null)
            {
                checkIfIsSheathing = FrameLayerTypeUtils.IsSheathing;
            }

            //Ustal jakie warstwy powinny zostać dodane do assembly
            HostObjAttributes selectedHostObjetType = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);
            HostObjectAttrbutesAndLayerInfo hostObjetTypeAndCoreLayerInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(selectedHostObjetType);

            //Pobierz listę warstw sheetingów
            sheetingLayers = hostObjetTypeAndCoreLayerInfo.LayerInfo.FindAll((HostObjectLayerConfigVM x) =>
                checkIfIsSheathing.Invoke(x.FramingLayerType));
            return sheetingLayers;
        }

        /// <summary>
        /// Widens GetSheetingLayersWithLinkInfo: a layer is kept when the predicate accepts its
        /// type or, failing that, when it has a sheathing configuration assigned. For example, a
        /// non-sheathing layer with a sheathing config is kept here but not there.
        /// </summary>
        public static List<HostObjectLayerConfigVM> GetSheetingLayersOriginalOrVirtualWithLinkInfo(
            FramingHost frameHost, Predicate<FrameLayerType> checkIfIsSheathing = null)
        {
            //Inicialization
            List<HostObjectLayerConfigVM> sheetingLayers = new List<HostObjectLayerConfigVM>();

            if (checkIfIsSheathing == null)
            {
                checkIfIsSheathing = FrameLayerTypeUtils.IsSheathing;
            }

            //Ustal jakie warstwy powinny zostać dodane do assembly
            HostObjAttributes selectedHostObjetType = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);
            HostObjectAttrbutesAndLayerInfo hostObjetTypeAndCoreLayerInfo = HostObjectAttrbutesAndLayerInfo
                .GetHostObjectLinkInfoUpdatedLightweightVersion(selectedHostObjetType);

            //Pobierz listę warstw sheetingów
            sheetingLayers = hostObjetTypeAndCoreLayerInfo.LayerInfo
                .FindAll(x => checkIfIsSheathing.Invoke(x.FramingLayerType) ||
                !checkIfIsSheathing.Invoke(x.FramingLayerType) && x.HasSheathingConfigAssigned());
            return sheetingLayers;
        }

        /// <summary>
        /// Pairs each selected configuration with its layer in the host type.
        /// takeNonSheathtinglayersIfHasSheathingConfig chooses between the strict selection and the
        /// wider one that also keeps layers with a sheathing configuration.
        /// </summary>
        public static List<LayerAndLayersLinkInfo> GetSheetingLayersTogetherWithLinkInfo(
            FramingHost frameHost,
            Predicate<FrameLayerType> checkIfIsSheathing = null,
            bool takeNonSheathtinglayersIfHasSheathingConfig = false)
        {
            //Inicialization
            List<LayerAndLayersLinkInfo> layersAndLayersLinkInfo = new List<LayerAndLayersLinkInfo>();

            //Ustal jakie warstwy powinny zostać dodane do assembly
            HostObjAttributes hostObjAttributes = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);
            List<HostObjectLayerConfigVM> sheetingLayerConfigs;

            if (takeNonSheathtinglayersIfHasSheathingConfig)
            {
                sheetingLayerConfigs = GetSheetingLayersOriginalOrVirtualWithLinkInfo(frameHost, checkIfIsSheathing);
            }
            else
            {
                sheetingLayerConfigs = GetSheetingLayersWithLinkInfo(frameHost, checkIfIsSheathing);
            }

            foreach (var hostObjectLayerConfigVMItem in sheetingLayerConfigs)
            {
                // FindInType resolves the configuration entry to the layer of this host type, and
                // its result is stored as is in the pair.
                CompoundStructureLayerInfo layerInfo = hostObjectLayerConfigVMItem.FindInType(hostObjAttributes);
                layersAndLayersLinkInfo.Add(new LayerAndLayersLinkInfo(layerInfo, hostObjectLayerConfigVMItem));
            }

            return layersAndLayersLinkInfo;
        }

        /// <summary>
        /// Does the same pairing as above, but over every configured layer with no filter.
        /// </summary>
        public static List<LayerAndLayersLinkInfo> GetAllLayersTogetherWithLinkInfo(
            FramingHost frameHost)
        {
            //Inicialization
            List<LayerAndLayersLinkInfo> layersAndLayersLinkInfo = new List<LayerAndLayersLinkInfo>();

            //Ustal jakie warstwy powinny zostać dodane do assembly
            HostObjAttributes hostObjAttributes = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);

            HostObjectAttrbutesAndLayerInfo hostObjetTypeAndCoreLayerInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(hostObjAttributes);

            List<HostObjectLayerConfigVM> sheetingLayerConfigs = hostObjetTypeAndCoreLayerInfo.LayerInfo;

            foreach (var hostObjectLayerConfigVMItem in sheetingLayerConfigs)
            {
                CompoundStructureLayerInfo layerInfo = hostObjectLayerConfigVMItem.FindInType(hostObjAttributes);
                layersAndLayersLinkInfo.Add(new LayerAndLayersLinkInfo(layerInfo, hostObjectLayerConfigVMItem));
            }

            return layersAndLayersLinkInfo;
        }

        /// <summary>
        /// Selects sheathing configurations through the IsSheathing extension and takes no
        /// predicate parameter.
        /// </summary>
        public static List<HostObjectLayerConfigVM> GetSheathingLayers(FramingHost frameHost)
        {
            //Ustal jakie warstwy powinny zostać dodane do assembly
            HostObjAttributes selectedHostObjetType = HostObjectUtilities.GetHostObjectType(frameHost.ParentHost);
            HostObjectAttrbutesAndLayerInfo hostObjetTypeAndCoreLayerInfo = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(selectedHostObjetType);

            //Pobierz listę warstw do dodania
            List<HostObjectLayerConfigVM> sheetingLayers =
                hostObjetTypeAndCoreLayerInfo.LayerInfo.FindAll((HostObjectLayerConfigVM x) => x.FramingLayerType.IsSheathing());

            return sheetingLayers;
        }

        /// <summary>
        /// Builds the ordered member list. The expanded super components come first, with the first
        /// beam moved to the front, followed by the additional elements found around the host.
        /// </summary>
        public static List<Element> GetSubComponents<T>(List<T> elements, FramingHost frameHost, List<Element> superComponents, bool removeElementsAlreadyInAssembly = true, bool filterOutBuildInPlaceAndLinkToConnected = true)
            where T : Element
        {
            List<Element> frameElements = new List<Element>();
            // Collects subcomponents, their hosted elements (parts included) and system rebars.
            // Elements already in an assembly are dropped when removeElementsAlreadyInAssembly is
            // true.
            frameElements = GetAllElementsForAssemblyFromElements(superComponents, false, removeElementsAlreadyInAssembly);
            if (elements.Any())
            {
                // Only the first element's category is checked. The truss branch removes index 0
                // of the expanded list and so needs that list to be non-empty.
                if (elements[0].Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralTruss)
                {
                    //Domyślnie itemy dodawane przez GetAllElementsForAssemblyFromElements są sortowane na podstawie petli wiec belki są ostatnie, a dachowki na początku listy
                    frameElements.RemoveAt(0);
                }
                else
                {
                    // Inserting the first beam at index 0 makes it the first member, and the later
                    // Distinct keeps this copy and drops any duplicate further down.
                    frameElements.Insert(0, elements.First()); //Dodajemy pierwszy element z belek, żeby był pierwszy, nie zawsze głowica jest pierwsza w assembly, ale jak najczęściej tak powinno być :)
                }
            }

            //Pobierz inne elementy do assembly
            var allAdditionalElementsForFrameAssembly = GetAdditonalElementsForFrameAssembly(frameHost, frameElements, elements, true);

            // Additional elements are filtered without the linked flag because GetLinkedToWall
            // only returns elements whose EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2 is true, and
            // filtering on it would remove them all. Frame elements lose elements with either
            // flag.
            if (filterOutBuildInPlaceAndLinkToConnected)
            {
                //Odfiltruj elementy, które nie mają parametru dodawania do maszyny

                allAdditionalElementsForFrameAssembly = FilterOutElementsFromAssembly(allAdditionalElementsForFrameAssembly, false);
                frameElements = FilterOutElementsFromAssembly(frameElements, true);
            }


            frameElements.AddRange(allAdditionalElementsForFrameAssembly);
            //Dodaj pozostałe elementy połączone z ramą
            frameElements = frameElements.Distinct().ToList();
            return frameElements;
        }

        /// <summary>
        /// Collects elements beyond the frame: elements hosted by the direct host, elements linked
        /// to the wall ends, the host itself and its inserts, each gated by a GLOBAL_SETTINGS
        /// switch or an argument. assemblyMembers and allFrameElements are used only to exclude ids
        /// from the searches.
        /// </summary>
        public static List<Element> GetAdditonalElementsForFrameAssembly<T>(this FramingHost frameHost, List<Element> assemblyMembers, List<T> allFrameElements, bool searchForLinked)
            where T : Element
        {
            List<Element> additionalElements = new List<Element>();
            if (GLOBAL_SETTINGS.ADD_FRAMEHOST_HOSTED_ELEMENTS_TO_ASSEMBLY)
            {
                // The search is limited to the bounding box of the direct host, with a 0.1
                // tolerance in internal units (feet), before hosting is checked.
                Outline wallOutLine = BoundingBoxUtils.GetOutline(frameHost.DirectFrameHost);
                BoundingBoxIntersectsFilter wallBboxFilter = new BoundingBoxIntersectsFilter(wallOutLine, 0.1);

                // The true flag inverts the category filter, so elements of the two listed
                // categories are left out and every other category passes. Members and frame
                // elements are excluded by id so they aren't added twice.
                FilteredElementCollector coll = new FilteredElementCollector(frameHost.Document)
                    .WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory>()
                    {
                    (BuiltInCategory)(-2009645),
                    (BuiltInCategory)(-2009630),
                    }, true)
                    )
                    .WherePasses(wallBboxFilter)
                    .WherePasses(new ExclusionFilter(assemblyMembers.Select(x => x.Id).Concat(allFrameElements.Select(x => x.Id)).ToList()));
                List<Element> frameHostedElements = coll.ToList();

                //Pobierz hostowane elementy
                List<Element> allHosterElements = HostUtils.GetHostedElements(frameHost.DirectFrameHost, frameHostedElements, x => x.GetHostElement(), false);

                // In-place built elements, as judged by BeamCreator.IsBuildInPlace, are removed
                // from the hosted list.
                FiterOutBuildInPlaceElements(ref allHosterElements);

                additionalElements.AddRange(allHosterElements);
            }

            //Usuń ramę, żeby jej nie dodać dalej za chwilę
            additionalElements.RemoveAll(x => x is Part);

            // No Part is left in the list at this point, so the Part filters below act only on
            // elements added by GetLinkedToWall.
            if (frameHost.ParentHost is Wall && searchForLinked)
            {
                List<Element> linkedToWall = GetLinkedToWall(frameHost.ParentHost, assemblyMembers, allFrameElements);
                additionalElements.AddRange(linkedToWall);
            }

            // Split parts and parts with the given built-in parameter set are dropped.
            additionalElements.RemoveAll(x => x is Part && ((Part)x).IsPartSplitted());
            additionalElements.RemoveAll(x => x is Part && ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(x, (BuiltInParameter)(-1152344)));

            //Dodaj ramę
            if (GLOBAL_SETTINGS.INCLUDE_FRAME_HOST_TO_ASSEMBLY)
            {
                // The direct host is added after the Part filters, so they never apply to it.
                additionalElements.Add(frameHost.DirectFrameHost);
            }

            if (GLOBAL_SETTINGS.ADD_INSERTS_TO_ASSEMBLY)
            {
                List<Element> insertsAndOpening = FrameOpeningUtils.GetFrameHostOpenings(frameHost, false);
                // Instances of the Opening class are removed, so only insert elements go on to
                // expansion.
                insertsAndOpening.RemoveAll(x => x is Opening);
                // Inserts are expanded with skipParts true, keeping elements already in an
                // assembly and not skipping windows and doors.
                var insertElements = GetAllElementsForAssemblyFromElements(insertsAndOpening, true, false, false);
                additionalElements.AddRange(insertElements);
            }
            return additionalElements;
        }

        /// <summary>
        /// Finds elements of category bic near either end of a wall's location curve and on the
        /// wall's level; other host kinds give an empty list. Only elements whose
        /// EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2 is true are taken, and with
        /// takeAssemblyIntoAccount any already in an assembly are skipped.
        /// </summary>
        public static List<Element> GetLinkedToWall<T>(HostObject frameHost, List<Element> assemblyMembers,
            List<T> allFrameElements, BuiltInCategory bic = BuiltInCategory.OST_StructuralFraming, bool takeAssemblyIntoAccount = true)
            where T : Element
        {
            //Pobierz elementy belki przypatrując się lokalizacji, czy linki do ramy i do hosta nie przecinają belek.
            //W przypadku domów szkieletowych rama zawsze nie może się tak przecinać, a ścianka nie może być podniesiona/opuszczona na poziomy.
            //Jak nie jest rama do belki to są schody i jesteśmy uratowani z wydajności na rurowych projektach.
            //Nawet jak opcja nie będzie działała w obu kierunkach to jeszcze nie ma tragedii.

            //Lewy i prawy punkt belki. Do góry i do dołu.

            if (frameHost is Wall)
            {
                Wall hostWall = frameHost as Wall;
                Curve hostCurve = hostWall.GetLocationCurveCurve();
                XYZ wallPoint1 = CurveUtils.GetEndPoint(hostCurve, 0);
                XYZ wallPoint2 = CurveUtils.GetEndPoint(hostCurve, 1);
                double wallHeight = hostWall.GetWallHeight();
                // Each end gets a proximity solid from NewCopingUtilities sized by the wall width
                // and height, and an element touching either solid passes the OR filter.
                Solid wallSolid1 = NewCopingUtilities.GetProximityCylinderPointOnBottom(frameHost.Document, wallPoint1, hostWall.Width, wallHeight);
                Solid wallSolid2 = NewCopingUtilities.GetProximityCylinderPointOnBottom(frameHost.Document, wallPoint2, hostWall.Width, wallHeight);

                ElementIntersectsSolidFilter insideFrameFilter1 = new ElementIntersectsSolidFilter(wallSolid1);
                ElementIntersectsSolidFilter insideFrameFilter2 = new ElementIntersectsSolidFilter(wallSolid2);
                LogicalOrFilter wallSolidFilter = new LogicalOrFilter(insideFrameFilter1, insideFrameFilter2);

                //Pobierz wszytkie elementy z projektu.
                FilteredElementCollector coll = new FilteredElementCollector(frameHost.Document);
                coll.OfCategory(bic).WhereElementIsNotElementType();
                var exclusionList = assemblyMembers.Select(x => x.Id).Concat(allFrameElements.Select(x => x.Id)).ToList();
                // The exclusion is applied only when the id list has entries, since the collector
                // does not accept an empty exclusion set.
                if (exclusionList.IsNullOrEmptyIList() == false)
                {
                    coll.Excluding(exclusionList);
                }
                coll.WherePasses(wallSolidFilter);

                // The wall's level is read once and compared with each candidate through
                // CompareLevels.
                Level wallLevel = BelveTra.ElementUtils.LevelUtils.GetLevel(hostWall);

                List<Element> linkedToWall = new List<Element>();
                try
                {
                    foreach (Element item in coll)
                    {
                        if (item.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2))
                        {
                            // With takeAssemblyIntoAccount false, the assembly test is skipped and
                            // elements already in an assembly are returned as well.
                            if (CompareLevels(item, wallLevel) && (takeAssemblyIntoAccount ? item.AssemblyInstanceId == ElementId.InvalidElementId : true))
                            {
                                linkedToWall.Add(item);
                            }
                        }
                    }
                }
                catch
                {
                }

                // If iteration throws, the elements collected before the failure are returned.
                return linkedToWall;
            }
            else return new List<Element>();
        }

        /// <summary>
        /// Matches two levels by id; when either level is missing, the result is true only if both
        /// are missing. For example, an element with no level next to a wall that has a level gives
        /// false.
        /// </summary>
        private static bool CompareLevels(Element x, Level wallLevel)
        {
            Level currentLevel = BelveTra.ElementUtils.LevelUtils.GetLevel(x);
            if (currentLevel != null && wallLevel != null)
            {
                return currentLevel.Id == wallLevel.Id;
            }
            return currentLevel == wallLevel;
        }

        /// <summary>
        /// Returns parts near either end of a wall whose EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2
        /// is true and that aren't in frameParts. Non-wall hosts and any failure give an empty
        /// list, since the result is assigned only at the end.
        /// </summary>
        public static List<Part> GetLinkedParts(HostObject frameHost, List<Part> frameParts)
        {
            //Pobierz elementy belki przypatrując się lokalizacji, czy linki do ramy i do hosta nie przecinają belek.
            //W przypadku domów szkieletowych rama zawsze nie może się tak przecinać, a ścianka nie może być podniesiona/opuszczona na poziomy.
            //Jak nie jest rama do belki to są schody i jesteśmy uratowani z wydajności na rurowych projektach.
            //Nawet jak opcja nie będzie działała w obu kierunkach to jeszcze nie ma tragedii.

            //Lewy i prawy punkt belki. Do góry i do dołu.

            //Default
            List<Part> linkedParts = new List<Part>();
            try
            {
                //Core vars
                Wall hostWall = frameHost as Wall;
                if (hostWall != null)
                {
                    // Both end points of the location curve anchor a cubic search region whose
                    // size argument is twice the wall width.
                    Curve wallLocationCurve = hostWall.GetLocationCurveCurve();
                    XYZ wallPoint1 = CurveUtils.GetEndPoint(wallLocationCurve, 0);
                    XYZ wallPoint2 = CurveUtils.GetEndPoint(wallLocationCurve, 1);

                    //Filtry na podstawie punktow.
                    FilteredElementCollector filterThroughGlobalOrFramePoints1 =
                        BelveTra.ElementUtils.FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(frameHost.Document, wallPoint1, hostWall.Width * 2);
                    FilteredElementCollector filterThroughGlobalOrFramePoints2 =
                        BelveTra.ElementUtils.FilteredElementCollectorUtils.GetFilteredElementCollectorByPointCubic(frameHost.Document, wallPoint2, hostWall.Width * 2);

                    // The parts category is applied to each collector after it was built around
                    // its point.
                    filterThroughGlobalOrFramePoints2 = filterThroughGlobalOrFramePoints2.OfCategory(BuiltInCategory.OST_Parts);
                    filterThroughGlobalOrFramePoints1 = filterThroughGlobalOrFramePoints1.OfCategory(BuiltInCategory.OST_Parts);

                    //Update modelligng.
                    List<Element> updatedModelIngOfWallFrame = filterThroughGlobalOrFramePoints2.ToList().FindAll((element) => element
                        .GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2));
                    updatedModelIngOfWallFrame.AddRange(filterThroughGlobalOrFramePoints1.ToList().FindAll((element) => element
                        .GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2)));

                    // Frame parts are matched by id, so parts already in the frame are not
                    // reported as linked.
                    updatedModelIngOfWallFrame.RemoveAll((linked) => frameParts.Any((x) => x.Id == linked.Id));
                    // Every kept element comes from the parts category, which lets the cast to
                    // Part go through.
                    linkedParts = updatedModelIngOfWallFrame.Cast<Part>().ToList();
                }
            }
            catch
            {
            }
            return linkedParts;
        }

        /// <summary>
        /// Used for heavy opertions like assemblies or othe heavy operations.
        /// </summary>
        public static List<T> FilterOutElementsFromAssembly<T>(List<T> elements, bool filterOutLinkedElements = false) where T : Element
        {
            // Removes in place and returns the same list instance. Elements with
            // EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE set on the instance or its type always go,
            // and with filterOutLinkedElements those with the TRUE2 instance flag go too.
            elements.RemoveAll((element) => element.GetParameterValueAsBooleanNotNullableInstanceOrType(GLOBAL_PARAMETERS.EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE));

            if (filterOutLinkedElements)
            {
                elements.RemoveAll((element) => element.GetParameterValueAsBooleanNotNullable(GLOBAL_PARAMETERS.EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE2));
            }

            return elements;
        }

        public static void FiterOutBuildInPlaceElements(ref List<Element> elements)
        {
            // A null list is left untouched.
            elements?.RemoveAll(BeamCreator.IsBuildInPlace);
        }


        /// <param name="superComponents">Poga1dzieli na belki itp. element, bo w przypadku betonów belka, to element bezpośrednio dodany do ściany, a w przypadku ramy szkieletowej belki to zazwyczaj subkomponeny wyższego rzędu</param>
        public static List<Element> GetAllElementsForAssemblyFromElements(List<Element> superComponents, bool skipParts = false, bool removeElementsAlreadyInAssemblie = true, bool skipWindowsDoors = true)
        {
            // Expansion starts at the lowest-level subcomponents, and the copy leaves
            // subComponents itself unchanged while hosted elements and rebars are added.
            List<Element> subComponents = superComponents.GetAllLowestLevelSubcomonents();

            List<Element> frameAllElements = new List<Element>(subComponents);

            try
            {
                // Candidate hosted elements are pre-collected from the combined bounding box of
                // the subcomponents and passed to GetHostedElements. With no subcomponents the
                // document is null and an empty list comes back.
                List<Element> elementsInBoundingBox = GetElementsInBoundingBoxForHostedElementDetection(subComponents, subComponents?.FirstOrDefault()?.Document);
                //Pobierz elementy hostowane.
                frameAllElements.AddRange(subComponents.GetHostedElements(x => x.GetHostElement(), skipParts, skipWindowsDoors, elementsInBoundingBox));


                // Runs after hosted elements are added, so path and area reinforcement found as
                // hosted is also replaced by its rebars.
                GetRebarsFromPathAndArea(frameAllElements);

                // The assembly check runs last, so it also removes hosted elements and rebars that
                // already belong to an assembly.
                if (removeElementsAlreadyInAssemblie)
                {
                    //Usuń elementy, które są już w assembly
                    frameAllElements.RemoveAll(x => x.AssemblyInstanceId != ElementId.InvalidElementId);
                }
            }
            catch
            {
            }
            // On failure, the list holds whatever was added before the throw, at least the
            // subcomponents.
            return frameAllElements;
        }

        /// <summary>
        /// Returns elements whose bounding box meets the combined outline of subComponents with a
        /// 0.1 tolerance, outside the two excluded categories and other than subComponents. Any
        /// failure yields an empty list.
        /// </summary>
        public static List<Element> GetElementsInBoundingBoxForHostedElementDetection<T>(List<T> subComponents, Document doc)
            where T : Element
        {
            try
            {
                Outline studOutLine = BelveTra.Geometry.BoundingBoxUtils.GetOutline<T>(subComponents);
                BoundingBoxIntersectsFilter studBboxframeAllElements = new BoundingBoxIntersectsFilter(studOutLine, 0.1);

                FilteredElementCollector coll = new FilteredElementCollector(doc)
                    .WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory>()
                    {
                    (BuiltInCategory)(-2009645),
                    (BuiltInCategory)(-2009630),
                    }, true))
                    .WherePasses(studBboxframeAllElements)
                    .WherePasses(new ExclusionFilter(subComponents.Select(x => x.Id).ToList()));

                List<Element> elShortened = coll.ToList();

                return elShortened;

            }
            catch
            {

            }
            return new List<Element>();
        }

        /// <summary>
        /// Replaces each PathReinforcement and AreaReinforcement in the list, in place, with the
        /// RebarInSystem elements it owns. Other elements keep their relative order, and the rebars
        /// are appended at the end.
        /// </summary>
        public static void GetRebarsFromPathAndArea(this List<Element> elements)
        {
            try
            {
                List<Element> rebarInSystemInArea = new List<Element>();
                List<Element> elementsToRemove = new List<Element>();
                foreach (Element item in elements)
                {
                    if (item is PathReinforcement)
                    {
                        elementsToRemove.Add(item);
                        //1. Sprawdź pathreinforcement - zbrojenie scalone
                        PathReinforcement pathRebar = item as PathReinforcement;
                        IList<ElementId> ids = pathRebar.GetRebarInSystemIds();
                        for (int i = 0; i < ids.Count; i++)
                        {
                            RebarInSystem element = item.Document.GetElement(ids[i]) as RebarInSystem;
                            rebarInSystemInArea.Add(element);
                        }
                    }
                    else if (item is AreaReinforcement)
                    {
                        elementsToRemove.Add(item);
                        //2. Sprawdź areareinforcement - zbrojenie scalone.
                        AreaReinforcement areaRebar = item as AreaReinforcement;
                        IList<ElementId> ids = areaRebar.GetRebarInSystemIds();
                        for (int i = 0; i < ids.Count; i++)
                        {
                            RebarInSystem element = item.Document.GetElement(ids[i]) as RebarInSystem;
                            rebarInSystemInArea.Add(element);
                        }
                    }
                }
                // Removal by id happens after the loop because the list can't change while it is
                // enumerated. If the loop throws, the list is left as it was.
                elements.RemoveAll(x => elementsToRemove.Any(y => x.Id == y.Id));
                elements.AddRange(rebarInSystemInArea);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Returns false only when CALCULATE_INSERTS_MASS is off and the element's category is in
        /// GlobalOpeningSettings.FramingOpeningCategories. Null elements, elements without a
        /// category and failures give true.
        /// </summary>
        public static bool IsElementMassCalculationAllowed(Element element)
        {
            try
            {

                //Inserty nie są doliczane do obliczeń
                if (!GLOBAL_SETTINGS.CALCULATE_INSERTS_MASS)
                {
                    //Sprawdź czy element jest opening
                    if (element != null)
                    {
                        List<BuiltInCategory> openBics = GlobalOpeningSettings.FramingOpeningCategories;
                        // The category id is cast to BuiltInCategory, so any id not in the opening
                        // list simply doesn't match.
                        if (element.Category != null && openBics.Contains((BuiltInCategory)element.Category.Id.IntegerValue))
                        {
                            return false;
                        }
                    }
                }
            }
            catch 
            {
            }
            return true;
        }

    }
}
