/*
 * Reads an existing curtain wall in the Revit model into a CurtainGridObject holding its cells, U
 * and V grid lines, mullions and panels. AnalizeCurtainWallFull first swaps a wall acting as a
 * panel for the single enclosing curtain wall at its point, then calls AnalizeCurtainWall and has
 * each panel look up its generating element. AnalizeCurtainWall recreates the instance fields and
 * fills them through the Collect* helpers. It then splits mullions into frame and inside mullions
 * by whether they lie on a grid line, passes both lists through the MullionObject helpers,
 * attaches panels and recalculates insertion points. The fields hold only the most recent
 * analysis, so each call overwrites the previous result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.CompoundStructureExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel
{
    /// <summary>
    /// Класс анализирует фасада и предоставляет коллекции элементов из существующего фасада содержащегося в модели
    /// </summary>
    public class CurtainWallAnalyzer
    {
        /// <summary>
        /// Supplies the active document for the parent-wall search and for drawing, and is handed
        /// to every PanelObject, to the mullion helpers and to the returned grid object.
        /// </summary>
        private UIApplication _uiApp;

        public List<LevelsObject> ProjectLevels { get; set; } = null;

        #region Коллекции обьектов Revit фасада созданного с помощью штатного функционала 
        /// <summary>
        /// Коллекция импостов фасада
        /// </summary>
        public List<MullionObject> _mullionsCollection;

        /// <summary>
        /// Коллекция внутренних импостов
        /// </summary>
        public List<MullionObject> _insideMullionsList;

        /// <summary>
        /// Коллекция импостов из которых формытся каркас фасада
        /// </summary>
        public List<MullionObject> _frameMullionsList;

        /// <summary>
        /// Коллекция линий сетки фасада в горизонтальном направлении 
        /// </summary>
        private List<GridLinesObject> _gridLinesCollectionU;

        /// <summary>
        /// Коллекция линий сетки фасада в вертикальном направлении 
        /// </summary>
        private List<GridLinesObject> _gridLinesCollectionV;

        /// <summary>
        /// Коллекция контурных импостов фасада
        /// </summary>
        Dictionary<int, MullionObject> _contourMullionsCollection = new Dictionary<int, MullionObject>();

        /// <summary>
        /// Коллекция внутренних импостов на фасаде
        /// </summary>
        Dictionary<int, MullionObject> _insideMullionsCollection = new Dictionary<int, MullionObject>();

        /// <summary>
        /// Коллекция ячеек фасада
        /// </summary>
        private List<CellObject> _cellCollection;

        /// <summary>
        /// Коллекция панелей фасада
        /// </summary>
        private List<PanelObject> _panelCollection;

        /// <summary>
        /// Обьект фасада
        /// </summary>
        private CurtainGridObject _curtainGridObject;

        /// <summary>
        /// Обьект реального отступа фасада 
        /// </summary>
        private XYZ _originOfCurtainWall = new XYZ(0, 0, 0);

        /// <summary>
        /// Индекс первой точки отображения видимого обьекта в UI
        /// </summary>
        public int startPointIndex = 0;
        /// <summary>
        /// Индекс второй точки отображения видимого обьекта в UI
        /// </summary>
        public int endPointIndex = 1;
        #endregion

        public CurtainWallAnalyzer(UIApplication uiapp)
        {
            _uiApp = uiapp;
        }

        /// <summary>
        /// Извлекает фасад с поиском родительсской стены фасада
        /// </summary>
        /// <param name="selectedWall"></param>
        /// <param name="searchForParent"></param>
        /// <param name="excludeIdsFroSearch"></param>
        public CurtainGridObject AnalizeCurtainWallFull(
            Wall selectedWall, 
            bool searchForParent = true, 
              List<ElementId> excludeIdsFroSearch = null)
        {
            // Any exception while resolving or analyzing the wall is swallowed and null is
            // returned, as it also is for a null wall or when no parent wall is found.
            try
            {
                if (selectedWall != null)
                {
                    Wall selectedWalL = selectedWall;

                    // A wall with a visible WALL_PANEL_TYPE parameter is treated as a panel of
                    // another curtain wall; with searchForParent it is replaced by the enclosing
                    // curtain wall, so the whole facade is analyzed.
                    if (searchForParent && CurtainWallAnalyzer.WallIsAsPanel(selectedWall))
                    {
                        // Built only to obtain originWithOffset, the point used to search for the
                        // enclosing wall; this object is not returned.
                        CurtainGridObject curtainGridObject = new CurtainGridObject(selectedWall);

                        selectedWalL = CurtainWallAnalyzer.GetTopMostParentCurtainWallByPoint(_uiApp.ActiveUIDocument.Document,
                            curtainGridObject.originWithOffset);
                    }

                    // Null here when the parent search found zero or several candidate walls,
                    // which ends the method with null.
                    if (selectedWalL != null)
                    {
                        CurtainGridObject curtainGridObject = AnalizeCurtainWall(selectedWalL);

                        if (curtainGridObject != null && !CollectionUtils.IsNullOrEmptyIList(curtainGridObject.Panels))
                        {
                            foreach (PanelObject panelObject in curtainGridObject.Panels)
                            {
                                if (panelObject != null)
                                {
                                    // Runs after AnalizeCurtainWall has attached the panels and
                                    // called FindInsertionOrigins on them; excludeIdsFroSearch is
                                    // passed through unchanged and may be null.
                                    panelObject.ExtractPanelGeneratingElement(excludeIdsFroSearch);
                                }
                            }
                        }

                        return curtainGridObject;
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Извлечение параметров и элементов из стены фасада и создание соответствующего класса с коллекциями для перестроения стен
        /// </summary>
        /// <param name="selectedWall">Фасад</param>
        /// <returns></returns>
        public CurtainGridObject AnalizeCurtainWall(Wall selectedWall)
        {
            try
            {
                if (selectedWall != null)
                {
                    // Only walls that have a curtain grid are analyzed; for any other wall
                    // nothing is analyzed and null is returned.
                    CurtainGrid curtainGrid = selectedWall.CurtainGrid;

                    if (curtainGrid == null)
                    {
                        return null;
                    }

                    // Every result field is recreated here, so an analyzer instance keeps only the
                    // last analyzed wall. The grid object must exist before CollectGridPanels,
                    // which hands it to each PanelObject.
                    _curtainGridObject = new CurtainGridObject(selectedWall);

                    _mullionsCollection = new List<MullionObject>();

                    _gridLinesCollectionU = new List<GridLinesObject>();
                    _gridLinesCollectionV = new List<GridLinesObject>();

                    _cellCollection = new List<CellObject>();

                    _panelCollection = new List<PanelObject>();

                    _insideMullionsList = new List<MullionObject>();
                    _frameMullionsList = new List<MullionObject>();

                    // Cells, grid lines, mullions and panels are collected in that order; each
                    // helper skips null or failing elements instead of aborting the whole
                    // analysis.
                    List<CurtainCell> cells = SubComponentsUtils.GetCurtainGridCell(curtainGrid);
                    if (cells != null && cells.Count > 0)
                    {
                        CollectGridCells(cells, ref _cellCollection);
                    }

                    List<Element> uGridLines = SubComponentsUtils.GetCurtainGridUGridLines(selectedWall.Document, curtainGrid);
                    if (uGridLines != null && uGridLines.Count > 0)
                    {
                        CollectGridLines(uGridLines, ref _gridLinesCollectionU);

                        // The grid object receives a line list only when at least one line was
                        // found in that direction.
                        _curtainGridObject.GridLinesCollectionU = _gridLinesCollectionU;
                    }

                    List<Element> vGridLines = SubComponentsUtils.GetCurtainGridVGridLines(selectedWall.Document, curtainGrid);
                    if (vGridLines != null && vGridLines.Count > 0)
                    {
                        CollectGridLines(vGridLines, ref _gridLinesCollectionV);

                        _curtainGridObject.GridLinesCollectionV = _gridLinesCollectionV;
                    }

                    List<Mullion> mullions = SubComponentsUtils.GetCurtainGridMullions(selectedWall.Document, curtainGrid);
                    if (mullions != null && mullions.Count > 0)
                    {
                        CollectGridMullions(mullions, ref _mullionsCollection);
                    }

                    List<FamilyInstance> panels = SubComponentsUtils.GetCurtainGridPanels(selectedWall.Document, curtainGrid);
                    if (panels != null && panels.Count > 0)
                    {
                        CollectGridPanels(panels, selectedWall.Orientation, ref _panelCollection);
                    }

                    // Reset after collection so classification starts from empty dictionaries,
                    // keyed by each mullion's ElementId.IntegerValue.
                    _contourMullionsCollection = new Dictionary<int, MullionObject>(); ;
                    _insideMullionsCollection = new Dictionary<int, MullionObject>();

                    //Проверка на то, что фасад создан пользователем
                    if (_mullionsCollection != null && _mullionsCollection.Count > 0 && ((_gridLinesCollectionU != null && _gridLinesCollectionU.Count > 0) || (_gridLinesCollectionV != null && _gridLinesCollectionV.Count > 0)))
                    {
                        // Mullions lying on no U or V grid line become frame (contour) mullions;
                        // those lying on a grid line become inside mullions.
                        CollectContourMullions(_mullionsCollection, _gridLinesCollectionU, _gridLinesCollectionV, ref _contourMullionsCollection, ref _insideMullionsCollection);

                        if (_contourMullionsCollection != null && _contourMullionsCollection.Count > 0)
                        {
                            // The dictionary values are copied into the public lists that the
                            // steps below and callers work with.
                            foreach (KeyValuePair<int, MullionObject> pair in _contourMullionsCollection)
                            {
                                _frameMullionsList.Add(pair.Value);
                            }
                        }

                        if (_insideMullionsCollection != null && _insideMullionsCollection.Count > 0)
                        {
                            foreach (KeyValuePair<int, MullionObject> pair in _insideMullionsCollection)
                            {
                                _insideMullionsList.Add(pair.Value);
                            }
                        }
                    }
                    //Проверка на то, что фасад создан  по категории
                    else if (_mullionsCollection != null && _mullionsCollection.Count > 0 && ((_gridLinesCollectionU != null && _gridLinesCollectionU.Count <= 0) || (_gridLinesCollectionV != null && _gridLinesCollectionV.Count <= 0)))
                    {
                        // Reached when mullions exist but neither direction has grid lines (both
                        // lists were created above, so they are empty, not null); every mullion
                        // then becomes a frame mullion and none is inside.
                        foreach (MullionObject mullionObject in _mullionsCollection)
                        {
                            mullionObject.isFrame = true;
                            _frameMullionsList.Add(mullionObject);
                            // Frame mullions are also registered in the contour dictionary, which
                            // the helpers below receive.
                            _contourMullionsCollection.Add(mullionObject.ElementId.IntegerValue, mullionObject);
                        }
                    }
                }
            }
            catch {}

            // These steps sit outside the try block, so they also run when a collection step above
            // threw and left the lists partly filled. The frame list goes with true and the inside
            // list with false; both calls get the two dictionaries and the grid lines, and the
            // list is passed by ref so the call may replace it.
            MullionObject.ConnectSameMullionsToOne(ref _frameMullionsList,
                true,  uiApp: _uiApp, curtainGridObject: _curtainGridObject,
                _contourMullionsCollection, _insideMullionsCollection,
                _gridLinesCollectionV, _gridLinesCollectionU);

            MullionObject.ConnectSameMullionsToOne(ref _insideMullionsList,
                false, uiApp: _uiApp,  curtainGridObject: _curtainGridObject,
                _contourMullionsCollection, _insideMullionsCollection,
                _gridLinesCollectionV, _gridLinesCollectionU);

            if (_frameMullionsList != null)
            {
                // Both rework the frame list by ref before it is handed to the grid object
                // together with the inside list.
                MullionObject.FindLeftSideFrame(ref _frameMullionsList, _curtainGridObject);
                MullionObject.FindBottomFrame(ref _frameMullionsList, _curtainGridObject);

                _curtainGridObject.AddFrameMullionsAndDefineTypeFamily(_frameMullionsList, _insideMullionsList);
            }

            if (_insideMullionsList != null)
            {
                // Added after the frame mullions; the frame list is passed alongside the inside
                // list.
                _curtainGridObject.AddMullionsAndDefineTypeFamily(_insideMullionsList, _frameMullionsList);
            }

            if (_panelCollection != null)
            {
                // Despite its name this list holds the id of every collected mullion, frame and
                // inside alike, and the same list is shared by all panels.
                List<ElementId> mullionsIdsForFrame = new List<ElementId>();
                foreach (MullionObject mullionObject in _mullionsCollection)
                {
                    mullionsIdsForFrame.Add(mullionObject.Mullion.Id);
                }

                foreach (PanelObject panelObject in _panelCollection)
                {
                    if (panelObject != null)
                    {
                        // Each panel gets the frame list, the inside list and the full mullion id
                        // list to find its insertion origins.
                        panelObject.FindInsertionOrigins(_frameMullionsList, _insideMullionsList, mullionsIdsForFrame);
                    }
                }

                _curtainGridObject.AddPanels(_panelCollection);
            }

            // Runs last, after mullions and panels were added, so every element's insertion point
            // is recalculated from the wall origin and north.
            _curtainGridObject.RecalculateInertionPointsForAllCurtainGridElementsByOriginAndNorth();
            _curtainGridObject.uiApp = _uiApp;

            return _curtainGridObject;
        }

        /// <summary>
        /// True when the element has a visible WALL_PANEL_TYPE parameter; unlike the next method it
        /// does not require a Wall or a curtain grid.
        /// </summary>
        public static bool WallIsAsPanel(Element e)
        {
            Parameter panelTypeParam = ParameterUtilsAc.GetParameter(e, BuiltInParameter.WALL_PANEL_TYPE);

            if (panelTypeParam != null && ParameterUtilsAc.IsVisible(panelTypeParam))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stricter form of WallIsAsPanel: the element must also be a Wall with a non-null
        /// CurtainGrid; null or non-wall elements return false.
        /// </summary>
        public static bool WallIsAsPanelAndContainsCurtainGrid(Element e)
        {
            if (e != null && e is Wall && (e as Wall).CurtainGrid != null)
            {
                Parameter panelTypeParam = ParameterUtilsAc.GetParameter(e, BuiltInParameter.WALL_PANEL_TYPE);

                if (panelTypeParam != null && ParameterUtilsAc.IsVisible(panelTypeParam))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the one curtain wall found at point p that is not itself a panel; zero or
        /// several candidates, a null collector or any exception give null.
        /// </summary>
        public static Wall GetTopMostParentCurtainWallByPoint(
            Document doc, XYZ p)
        {
            try
            {
                FilteredElementCollector collector = FilteredElementCollectorUtils.
                    GetFilteredElementCollectorByPointContains(doc, p);

                
                if (collector != null)
                {
                    // Narrows the point-based collector to the Walls category before it is turned
                    // into a list.
                    ElementFilter wallFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_Walls });
                    collector.WherePasses(wallFilter);

                    var wallElements = collector.ToList();

                    if (!CollectionUtils.IsNullOrEmptyIList(wallElements))
                    {
                        // Removes non-walls, walls without a curtain grid and walls with a visible
                        // WALL_PANEL_TYPE parameter, so a panel wall is never returned as its own
                        // parent.
                        wallElements.RemoveAll(x => !(x is Wall && (x as Wall).CurtainGrid != null)
|| (ParameterUtilsAc.GetParameter(x, BuiltInParameter.WALL_PANEL_TYPE) != null && ParameterUtilsAc.IsVisible(ParameterUtilsAc.GetParameter(x, BuiltInParameter.WALL_PANEL_TYPE))));

                        // Example: if two curtain walls remain at p, Count is 2 and null is
                        // returned instead of choosing one.
                        if (!CollectionUtils.IsNullOrEmptyIList(wallElements) && wallElements.Count == 1)
                        {
                            return wallElements[0] as Wall;
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Delegates to HostObjectUtilities using the host's ParentHost, not the framing host
        /// itself.
        /// </summary>
        public static bool IsCurtainWall(FramingHost frameHost)
        {
            return ElementUtils.HostObjectUtilities.IsCurtainWall(frameHost.ParentHost);
        }

        /// <summary>
        /// Собирает контурные импосты
        /// </summary>
        private void CollectContourMullions(
            List<MullionObject> mullionsCollection,
            List<GridLinesObject> gridLinesCollectionU,
           List<GridLinesObject> gridLinesCollectionV,
            ref Dictionary<int, MullionObject> contourMullionsCollection,
            ref Dictionary<int, MullionObject> insideMullionsCollection)
        {
            // Any exception stops classification of the remaining mullions; those already placed
            // stay in the dictionaries.
            try
            {
                if (mullionsCollection != null && mullionsCollection.Count > 0)
                {
                    foreach (MullionObject mulionSingleObject in mullionsCollection)
                    {
                        // Mullions missing an id or their Revit element are skipped and land in
                        // neither dictionary.
                        if (mulionSingleObject != null && mulionSingleObject.ElementId != null && mulionSingleObject.Mullion != null)
                        {
                            bool onGridMullion = false;

                            GridLinesObject gridLinesObject = null;

                            if (!onGridMullion)
                            {
                                // U grid lines are checked first and V lines only when no U line
                                // matched, so gridLinesObject ends up as the first matching line;
                                // a mullion lying on a V line fails every U line and is found in
                                // the second check.
                                if (gridLinesCollectionU != null && gridLinesCollectionU.Count > 0)
                                {
                                    onGridMullion = CheckForMullionLineOnGridLine(mulionSingleObject.LocationCurveCurve, gridLinesCollectionU, 
                                        ref gridLinesObject);
                                }
                            }

                            if (!onGridMullion)
                            {
                                if (gridLinesCollectionV != null && gridLinesCollectionV.Count > 0)
                                {
                                    onGridMullion = CheckForMullionLineOnGridLine(mulionSingleObject.LocationCurveCurve, gridLinesCollectionV, 
                                        ref gridLinesObject);
                                }
                            }

                            // Records which grid line the mullion lies on; left unset when nothing
                            // matched.
                            if (gridLinesObject != null)
                            {
                                mulionSingleObject.LocationCurveGridLinesObject = gridLinesObject;
                            }

                            // No matching grid line marks the mullion as frame; a match marks it
                            // as an inside mullion.
                            if (!onGridMullion)
                            {
                                if (!contourMullionsCollection.ContainsKey(mulionSingleObject.ElementId.IntegerValue))
                                {
                                    mulionSingleObject.isFrame = true;

                                    contourMullionsCollection.Add(mulionSingleObject.ElementId.IntegerValue, mulionSingleObject);
                                }
                            }
                            else
                            {
                                // The contour dictionary is checked here, so a mullion already
                                // classed as frame is never also added as inside.
                                if (!contourMullionsCollection.ContainsKey(mulionSingleObject.ElementId.IntegerValue))
                                {
                                    mulionSingleObject.isMullion = true;
                                    insideMullionsCollection.Add(mulionSingleObject.ElementId.IntegerValue, mulionSingleObject);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true and sets isOnGridLine for the first usable grid line whose curve contains
        /// the given curve within tolerance 0.001, and false when none does.
        /// </summary>
        private bool CheckForMullionLineOnGridLine(
            Curve curve,
            List<GridLinesObject> gridLinesCollection,
            ref GridLinesObject isOnGridLine)
        {
            // A null curve or a null or empty list returns true without setting isOnGridLine, so
            // CollectContourMullions treats a mullion without a curve as an inside one.
            if (curve != null && gridLinesCollection != null && gridLinesCollection.Count > 0)
            {
                foreach (GridLinesObject gridLinesObject in gridLinesCollection)
                {
                    // Grid line entries lacking an id, Revit line or curve are skipped rather than
                    // failing the search.
                    if (gridLinesObject != null && gridLinesObject.ElementId != null && gridLinesObject.CurtainGridLine != null
                        && gridLinesObject.Curve != null)
                    {
                        if (CurveUtils.IsOnCurve(curve, gridLinesObject.Curve, tolerance: 0.001))
                        {
                            isOnGridLine = gridLinesObject;

                            return true;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Заполняет коллекции линиямии сетки фасада из таковых в Revit
        /// </summary>
        /// <param name="gridLines"></param>
        /// <param name="gridLinesCollection"></param>
        public static void CollectGridLines(List<Element> gridLines, ref List<GridLinesObject> gridLinesCollection,
            bool draw = false)
        {
            // Only CurtainGridLine elements with a FullCurve are kept, and other elements are
            // ignored; gridLinesCollection must already exist because items are appended to it.
            if (gridLines != null && gridLines.Count > 0)
            {
                foreach (Element currentElement in gridLines)
                {
                    if (currentElement != null)
                    {
                        // Per-element try/catch: a failing grid line is skipped and the rest are
                        // still processed.
                        try
                        {
                            CurtainGridLine currentGridLine = currentElement as CurtainGridLine;
                            if (currentGridLine != null)
                            {
                                // FullCurve is stored, so the curve spans the whole grid line
                                // rather than its individual segments.
                                Curve currentCurve = currentGridLine.FullCurve;

                                if (currentCurve != null)
                                {
                                    gridLinesCollection.Add(
                                        new GridLinesObject(currentGridLine, currentGridLine.Id, currentCurve));
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Заполняет коллекции импостами фасада из таковых в Revit
        /// </summary>
        /// <param name="mullions"></param>
        /// <param name="mullionsCollection"></param>
        public void CollectGridMullions(List<Mullion> mullions, ref List<MullionObject> mullionsCollection,
            bool draw = false)
        {
            // Mullions with a LocationCurve are wrapped in a MullionObject and appended to the
            // existing list; a failing mullion is skipped.
            if (mullions != null && mullions.Count > 0)
            {
                foreach (Mullion currentElement in mullions)
                {
                    if (currentElement != null)
                    {
                        try
                        {
                            Curve currentCurve = currentElement.LocationCurve;

                            if (currentCurve != null)
                            {
                                MullionObject currentMullionObject = new MullionObject(currentElement);

                                // The length is read from CURVE_ELEM_LENGTH as a raw double in
                                // Revit internal units; without that parameter MullionLenght is
                                // not set here.
                                Parameter lenghtParam = ParameterUtilsAc.GetParameter(currentElement,
                                    BuiltInParameter.CURVE_ELEM_LENGTH);

                                if (lenghtParam != null)
                                {
                                    currentMullionObject.MullionLenght = lenghtParam.AsDouble();
                                }

                                mullionsCollection.Add(currentMullionObject);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Заполняет коллекции панелями фасада из таковых в Revit
        /// </summary>
        /// <param name="panels"></param>
        /// <param name="panelCollection"></param>
        /// <param name="draw"></param>
        public void CollectGridPanels(List<FamilyInstance> panels, XYZ orientation, ref List<PanelObject> panelCollection, bool draw = false)
        {
            if (panels != null && panels.Count > 0)
            {
                foreach (FamilyInstance currentElement in panels)
                {
                    if (currentElement != null)
                    {
                        // PanelObject receives _curtainGridObject, so the analyzer must have
                        // created it first, as AnalizeCurtainWall does.
                        PanelObject currentGridPanelObject 
                            = new PanelObject(currentElement, _uiApp, _curtainGridObject);

                        // Panels with non-positive width or height, or with a missing LLP, LRP or
                        // URP corner point, are dropped.
                        if (currentGridPanelObject.panelWidth > 0 && currentGridPanelObject.panelHeight > 0
                            && currentGridPanelObject.LLP != null
                            && currentGridPanelObject.LRP != null && currentGridPanelObject.LRP != null
                            && currentGridPanelObject.URP != null)
                        {
                            panelCollection.Add(currentGridPanelObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Заполняет коллекции ячейками фасада из таковых в Revit
        /// </summary>
        /// <param name="cells"></param>
        /// <param name="draw"></param>
        /// <param name="cellCollection"></param>
        public void CollectGridCells(List<CurtainCell> cells, ref List<CellObject> cellCollection, bool draw = false)
        {
            if (cells != null && cells.Count > 0)
            {
                foreach (CurtainCell currentElement in cells)
                {
                    try
                    {
                        // Cells without curve loops are skipped; a kept cell stores the same
                        // CurveLoops array it was read from.
                        if (currentElement != null && currentElement.CurveLoops != null
                            && currentElement.CurveLoops.Size > 0)
                        {
                            cellCollection.Add(new CellObject(currentElement, currentElement.CurveLoops));

                            // The loop over the edges only does work when draw is true;
                            // AnalizeCurtainWall calls this method without it.
                            foreach (CurveArray ca in currentElement.CurveLoops)
                            {
                                if (ca != null && ca.Size > 0)
                                {
                                    foreach (Curve cu in ca)
                                    {
                                        if (draw)
                                        {
                                            // Draws each cell edge as a model line in the active
                                            // document, from the curve's start point to its end
                                            // point.
                                            ModelLine modelLine = DrawUtils.DrawLine(_uiApp.ActiveUIDocument.Document,
                                                CurveUtils.GetEndPoint(cu, 0), CurveUtils.GetEndPoint(cu, 1));

                                            try
                                            {
                                                if (modelLine != null)
                                                {
                                                    Element lineStyle = null;

                                                    // Looks for the line style named "Lines"; if none is
                                                    // found the line keeps its default style, and a
                                                    // failure here leaves the drawn line in place.
                                                    foreach (Element currentLineStyleElement in
                                                        SubComponentsUtils.GetLineStyles(modelLine))
                                                    {
                                                        if (currentLineStyleElement != null && currentLineStyleElement.Name.Equals("Lines"))
                                                        {
                                                            lineStyle = currentLineStyleElement;

                                                            break;
                                                        }
                                                    }

                                                    if (lineStyle != null)
                                                    {
                                                        modelLine.LineStyle = lineStyle;
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }
    }
}
