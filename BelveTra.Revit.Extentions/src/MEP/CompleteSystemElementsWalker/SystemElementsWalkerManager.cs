/*
 * Lets the user pick a pipe, duct or similar run in the active Revit model and builds a tree of
 * the connected system from it through SystemManager. The tree is then shown in a
 * SystemElementsForm, selected in the model, or enriched with extra data and design points through
 * AdditionalDataManager. Every entry point shares one pick rule: an element is accepted only when
 * its category id is in predefinedCategoryIds, and otherwise the prompt repeats. The walk
 * direction comes from the picked curve's connector flow directions and, for directional curves,
 * from its system classification text. The last built tree is kept in root and read back through
 * GetRoot, and flags set before a call choose which branch runs. The modeless variants prepare a
 * form and subscribe to the Idling event, and revitApp_Idling shows that form on a later idle
 * call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Geometry;
using static BelveTra.MepUtils.MepSystemUtils;
using BelveTra.MepUtils.SelectionFilters;
using static BelveTra.MepUtils.SelectionFilters.SelectionFiletersMEP;
using ElementCategoryFilter = BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter;



using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    /// <summary>
    /// Holds the walk settings and the last built tree between calls. Fields such as root,
    /// StartPoint, selectionFilter and StatusPromptText keep their values after a run, so later
    /// calls on the same instance see them.
    /// </summary>
    public class SystemElementsWalkerManager
    {
        #region Private fields and Properties

        /// <summary>
        /// Таблица правил для размещения узловых точек расчетной системы пожаровтушения
        /// </summary>
        public DataTable DesignPointRulesSetDT { get; set; }
        /// <summary>
        /// Backing field read directly by SelectSystem, the modeless methods and
        /// PromptUserToSelectPipe, which take no application argument. It must therefore be set
        /// through the property, the two-argument constructor or ShowSelectedElementsSystem before
        /// those methods run.
        /// </summary>
        private UIApplication _uiApp;
        public UIApplication uiApp
        {
            get { return _uiApp; }
            set { _uiApp = value; }
        }
        /// <summary>
        /// Элемент, который может предложить алгоритму построитель своих начальную позицию начала поиска элементов построении дерева
        /// </summary>
        public Element StartElement;
        /// <summary>
        /// Filter handed to the pick prompt in ShowSelectedElementsSystem and
        /// PromptUserToSelectPipe. ShowFormWithJustTreeModlessForRangePipe replaces it with a
        /// RangePipeFilter, and that replacement stays in place for every later call on this
        /// instance.
        /// </summary>
        public ElementCategoryFilter selectionFilter = null;
        /// <summary>
        /// Category ids that an accepted start element must have. A pick outside this set is
        /// discarded and the user is asked again.
        /// </summary>
        HashSet<int> predefinedCategoryIds = new HashSet<int>();
        /// <summary>
        /// Category ids that the two SelectElementsFromBuildTreeInModel overloads treat as end
        /// devices when they decide which tree nodes to add to the selection.
        /// </summary>
        HashSet<int> predefinedSystemEndCategories = new HashSet<int>();
        /// <summary>
        /// When true, ShowSelectedElementsSystem selects the tree's elements in the model instead
        /// of opening the form. The same value is also passed on to BuildLineTree.
        /// </summary>
        private bool SelectOnlyInModel = false;
        /// <summary>
        /// Read only by the two-argument SelectElementsFromBuildTreeInModel. When set, that method
        /// drops every node whose category is in predefinedSystemEndCategories, whether or not the
        /// node has children.
        /// </summary>
        private bool omitEnds = false;
        /// <summary>
        /// Read only by the two-argument SelectElementsFromBuildTreeInModel, where it keeps only
        /// end-category nodes. If omitEnds is also true, only elements without a readable category
        /// are still added.
        /// </summary>
        private bool justEnds = false;
        /// <summary>
        /// Tree from the most recent build by any entry method. It is null until a build succeeds,
        /// and a build that throws leaves the previous value in place.
        /// </summary>
        SystemTreeElement root = null;

        /// <summary>
        /// Начальная точка поиска
        /// </summary>
        public XYZ StartPoint = null;

        /// <summary>
        /// Флаг для того, чтобы создавались общие параметры. По умолчанию - true
        /// </summary>
        public bool CreateSharedParameters = true;

        /// <summary>
        /// Флаг для того, чтобы показывать результаты. По умолчанию - true
        /// </summary>
        public bool ShowData = true;

        /// <summary>
        /// Текст подсказки на статус-панели. По умолчанию null
        /// </summary>
        public string StatusPromptText = null;

        /// <summary>
        /// Флаг для того, чтобы не показывались картинки загрузки (Progress)
        /// </summary>
        public bool HideProgress = false;

        /// <summary>
        /// Флаг для того, чтобы запустить алгоритм назначения расчетных точек
        /// </summary>
        public bool DesignPointMode = false;

        /// <summary>
        /// Флаг для того, чтобы построение дерева системы осуществлялось в режиме залповом:
        /// осуществлялся обход всей сети, которая подключена к ближайшему коннектору
        /// определенного элемента, которому будет присваиваться номер группы.
        /// Применяется с моделями, где есть дополнительный контроль источников потребления/выделения жидкости.
        /// </summary>
        public bool UseNearestConnectorToLookFrom = false;

        /// <summary>
        /// Флаг для того, чтобы построение включало все контрольные потребители/выделители жидкости.
        /// Это нужно для завершения построения сети. 
        /// </summary>
        public bool CompleteSystemInvestigationMode = false;
        #endregion

        #region Methods

        #region Constructors

        /// <summary>
        /// Fills both category-id sets and the default pick filter. The other constructors chain to
        /// this one, so these sets are filled for every instance.
        /// </summary>
        public SystemElementsWalkerManager()
        {
            predefinedCategoryIds = new HashSet<int>();
            // Only elements of these category ids are taken as start elements in every pick loop.
            predefinedCategoryIds.Add(-2008130);
            predefinedCategoryIds.Add(-2008000);
            predefinedCategoryIds.Add(-2008044);
            predefinedCategoryIds.Add(-2008020);
            predefinedCategoryIds.Add(-2008050);
            predefinedCategoryIds.Add(-2008160);
            predefinedCategoryIds.Add(-2008161);
            predefinedSystemEndCategories = new HashSet<int>();
            //Стандартные категории приборов, подключенных к инженерным системам
            predefinedSystemEndCategories.Add(-2008013);
            predefinedSystemEndCategories.Add(-2001140);
            predefinedSystemEndCategories.Add(-2001160);
            predefinedSystemEndCategories.Add(-2008099);
            // Picks are limited to these seven curve categories. An element that passes this
            // filter is still checked against predefinedCategoryIds after the pick, so the two
            // lists together decide what is accepted.
            selectionFilter = new ElementCategoryFilter
                (
                new BuiltInCategory[] 
                { 
                    BuiltInCategory.OST_CableTray,
                    BuiltInCategory.OST_DuctCurves,
                    BuiltInCategory.OST_PipeCurves,
                    BuiltInCategory.OST_FlexDuctCurves,
                    BuiltInCategory.OST_FlexPipeCurves,
                    BuiltInCategory.OST_PlaceHolderDucts,
                    BuiltInCategory.OST_PlaceHolderPipes
                }, false, null
                );
        }

        /// <summary>
        /// Constructor for selection-only runs. omitEnds and justEnds take effect only when
        /// selectOnlyInModel is true, because only those ShowSelectedElementsSystem branches call
        /// the overload that reads them.
        /// </summary>
        public SystemElementsWalkerManager(bool selectOnlyInModel, bool omitEnds = false, bool justEnds = false)
            : this()
        {            
            this.SelectOnlyInModel = selectOnlyInModel;
            this.omitEnds = omitEnds;
            this.justEnds = justEnds;
        }

        /// <summary>
        /// Also stores the Revit application in _uiApp, which the methods without an application
        /// argument depend on.
        /// </summary>
        public SystemElementsWalkerManager(bool selectOnlyInModel, UIApplication uiApp)
            : this()
        {
            this.SelectOnlyInModel = selectOnlyInModel;
            this._uiApp = uiApp;
        }
        #endregion

        #region Methods Manager

        /// <summary>
        /// Forwards a throwaway local as the ref point, for callers that do not need the picked
        /// location.
        /// </summary>
        public DialogResult ShowSelectedElementsSystem(UIApplication uiApp
            , string transactionName = "System Element Walker", bool justRoot = false)
        {
            XYZ pp = null;
            return this.ShowSelectedElementsSystem(uiApp, ref pp, transactionName, justRoot);
        }
    
        /// <summary>
        /// Takes StartElement at StartPoint on the first pass, or prompts the user, and repeats
        /// until the element's category id is in predefinedCategoryIds. A curve with any
        /// non-bidirectional connector is walked from the whole element in a direction taken from
        /// its classification; otherwise the nearest end connector is used. OK comes back from the
        /// justRoot path, from a form closed with OK, or when ShowData is false in the
        /// nearest-connector build. Every other exit returns Cancel, including a cancelled prompt,
        /// a selection-only run and a swallowed exception.
        /// </summary>
        public DialogResult ShowSelectedElementsSystem(UIApplication uiApp, ref XYZ pickedPoint
            , string transactionName = "System Element Walker", bool justRoot = false)
        {
            if (uiApp != null)
            {
                this._uiApp = uiApp;
                // In a Russian-language session the shared supply and return direction strings
                // become the Russian words. DefineDirectionOfSystemBySelectedMepCurve later
                // searches the system classification for the return string, so this must happen
                // before any build.
                if (uiApp.Application.Language == LanguageType.Russian)
                {
                    SystemGlobalParameters.supplyDirection = "Приточная";
                    SystemGlobalParameters.returnDirection = "Обратная";
                }
                // A failure to clear the current selection is ignored, so the pick can still
                // proceed.
                try
                {
                    SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
                }
                catch { }
            }
            Element eSystem = null;
            Reference r = null;
            bool cancelled = false;
            // Makes StartElement usable once only. If it fails the category check, eSystem is
            // cleared and the next pass prompts the user instead of reusing the same element.
            bool startElementUsed = false;
            while(true)
            {
                cancelled = false;
                if (eSystem == null)
                {
                    // A prompt is shown when no StartPoint is given or the start element has
                    // already been tried; otherwise the preset element and point are used without
                    // asking.
                    if (this.StartPoint == null || startElementUsed)
                    {
                        #region Prompt Message
                        string promptMessage = this.StatusPromptText;
                        if (String.IsNullOrEmpty(promptMessage))
                        {
                            // The localized default text is used when StatusPromptText is null or
                            // empty.
                            promptMessage = Ac.Mui.Localization.GetString("messageSelectPipeDuct");
                        }
                        #endregion
                        cancelled = false;
                        r = SelectionUtils.PromptUserToSelectInModelReference(uiApp.ActiveUIDocument
                            , ObjectType.Element, this.selectionFilter, promptMessage, ref cancelled);
                        // When the prompt returns no reference, or the reference has no point,
                        // reading GlobalPoint fails and pickedPoint keeps its previous value.
                        try
                        {
                            pickedPoint = r.GlobalPoint;
                        }
                        catch { }
                    }
                    else
                    {
                        // On this path r stays null, so the GetElement lookup below is skipped and
                        // the element comes from StartElement alone.
                        pickedPoint = this.StartPoint;
                        eSystem = this.StartElement;
                        startElementUsed = true;
                    }
                    
                    // Only the prompt sets cancelled, so this exits before any tree is built or
                    // any progress display is shown.
                    if (cancelled)
                    {
                        return DialogResult.Cancel;
                    }
                    if (r != null)
                    {
                        eSystem = uiApp.ActiveUIDocument.Document.GetElement(r);
                    }
                }
                // With justRoot, the tree is built with invisible points and extra data straight
                // away, before the category check and the connector-direction test.
                if (justRoot)
                {
                    return BuildTreeWithAdditionalData(uiApp, eSystem, r);
                }
                // An element that is still null after the prompt, for example when no reference
                // came back, falls through to the break at the end of the loop and the method
                // returns Cancel.
                if (eSystem != null)
                {
                    // Elements outside predefinedCategoryIds are rejected and the user is asked again.
                    // This also covers elements with no category.
                    if (eSystem.Category == null || eSystem.Category.Id == null
                        || !this.predefinedCategoryIds.Contains(eSystem.Category.Id.IntegerValue)
                        || eSystem.Category == null || eSystem.Category.Id == null)
                    {
                        eSystem = null;
                        continue;
                    }
                    if (eSystem != null)
                    {
                        // Starts true and turns false as soon as one connector's flow direction is
                        // not Bidirectional. For example, a pipe with an In and an Out connector
                        // gives false and takes the directional build, while a pipe whose
                        // connectors are both Bidirectional stays true and takes the
                        // nearest-connector loop. Non-curve elements and errors while reading
                        // connectors leave it true.
                        bool fromOneEnd = true;
                        if (eSystem is MEPCurve)
                        {
                            try
                            {
                                MEPCurve mepCurve = (MEPCurve)eSystem;
                                ConnectorManager cm1 = mepCurve.ConnectorManager;
                                if (cm1 != null)
                                {
                                    foreach (Connector c2 in cm1.Connectors)
                                    {
                                        if (c2.Direction != FlowDirectionType.Bidirectional)
                                        {
                                            fromOneEnd = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                        // Progress runs as a marquee unless HideProgress is set. The branches
                        // below hide it before opening a dialog and again on failure.
                        if (!this.HideProgress)
                        {
                            Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                            Ac.ProgressBar.Progress.ProgressMargue();
                        }
                        // Directional case: the tree is built from the whole element rather than
                        // from a single connector.
                        if (!fromOneEnd)
                        {
                            TreeWalkDirection.Direction direction = TreeWalkDirection.Direction.Supply;
                            if (eSystem != null)
                            {
                                // Supply is the default. It becomes Return only when the
                                // classification contains SystemGlobalParameters.returnDirection.
                                direction = DefineDirectionOfSystemBySelectedMepCurve(eSystem, direction);
                                try
                                {
                                    SystemManager sysMan = new SystemManager(uiApp);
                                    // The result replaces root, so GetRoot returns this tree even
                                    // when the form is later cancelled.
                                    root = sysMan.BuildLineTree(eSystem, direction, this.SelectOnlyInModel, this.DesignPointMode);
                                    if (!this.SelectOnlyInModel)
                                    {
                                        // The form receives the picked element's system
                                        // classification string as its third argument.
                                        SystemElementsForm sef = new SystemElementsForm(uiApp, false, eSystem.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM).AsString());
                                        sef.DesignPointMode = this.DesignPointMode;
                                        // In design-point mode, shared parameters are created
                                        // first, then data is collected, then design points are
                                        // set. root is then re-read from the manager, so the form
                                        // below shows the manager's tree.
                                        if (this.DesignPointMode)
                                        {
                                            AdditionalDataManager adm1 = new AdditionalDataManager(root, uiApp);
                                            if (!justRoot)
                                            {
                                                adm1.CreateSharedParameters(false, false);
                                            }
                                            adm1.CollectAdditionalData();
                                            if (!justRoot)
                                            {
                                                adm1.SetDesignPoints(true, true);
                                            }
                                            else
                                            {
                                                adm1.SetDesignPoints(false, true);
                                            }
                                            root = adm1.GetSystemRoot;
                                            // The elements listed in setElements replace the
                                            // current selection. A null or empty list leaves the
                                            // selection unchanged.
                                            if (adm1.setElements != null)
                                            {
                                                if (adm1.setElements.Count > 0)
                                                {
                                                    SelectionUtils.ClearSelection(this._uiApp.ActiveUIDocument);
                                                    SelectionUtils.SelectElementsInDocument(this._uiApp.ActiveUIDocument, adm1.setElements);
                                                }
                                            }
                                            if (!this.HideProgress)
                                            {
                                                if (Ac.ProgressBar.Progress.IsShown)
                                                {
                                                    Ac.ProgressBar.Progress.Hide(true);
                                                }
                                            }
                                        }
                                        if (justRoot)
                                        {
                                            return DialogResult.OK;
                                        }
                                        // The form is filled from root, and the progress display
                                        // is hidden before the modal dialog opens.
                                        sef.Init(root);
                                        Ac.ProgressBar.Progress.Hide(true);
                                        sef.ShowDialog();
                                        // The form's own dialog result becomes the method's
                                        // result.
                                        if (sef.DialogResult == DialogResult.OK)
                                        {
                                            return DialogResult.OK;
                                        }
                                        else
                                        {
                                            return DialogResult.Cancel;
                                        }
                                    }
                                    else
                                    {
                                        // Selection-only path: the two-argument filter governed by
                                        // omitEnds and justEnds gathers the elements, and they are
                                        // selected. This path then reaches the Cancel return after
                                        // the branch.
                                        SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
                                        List<Element> eModSet = new List<Element>();
                                        this.SelectElementsFromBuildTreeInModel(root, ref eModSet);
                                        if (!eModSet.IsNullOrEmptyIList())
                                        {
                                            try
                                            {
                                                SelectionUtils.SelectElements(uiApp.ActiveUIDocument, eModSet);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                catch
                                {
                                    // Any exception while building or showing only hides the
                                    // progress display, and the method then returns Cancel.
                                    Ac.ProgressBar.Progress.Hide(true);
                                }
                            }
                        }
                        else
                        {
                            // Repeats until an MEPCurve in predefinedCategoryIds with a nearest
                            // end connector is found, then runs once and breaks. A rejected
                            // element clears r and eSystem, so the next pass prompts again.
                            while(true)
                            {
                                try
                                {
                                    // A fresh pick is needed only when the outer prompt gave no
                                    // reference and there is no StartPoint and element pair. After
                                    // a rejection both are cleared, so every retry prompts.
                                    if (r == null && (this.StartPoint == null || eSystem == null))
                                    {
                                        if (!this.HideProgress)
                                        {
                                            if (Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Hide(true);
                                            }
                                        }
                                        eSystem = null;
                                        // This retry prompt uses its own filter, which is the
                                        // default list without the two placeholder categories, and
                                        // a fixed message. selectionFilter and StatusPromptText do
                                        // not apply here.
                                        ElementCategoryFilter conectoElementCategoryFilter
                                            = new ElementCategoryFilter(new BuiltInCategory[] 
                                            { 
                                                BuiltInCategory.OST_CableTray,
                                                BuiltInCategory.OST_DuctCurves,
                                                BuiltInCategory.OST_PipeCurves,
                                                BuiltInCategory.OST_FlexDuctCurves,
                                                BuiltInCategory.OST_FlexPipeCurves
                                            }, false, null);
                                        string prompt = Ac.Mui.Localization.GetString("messageSelectPipeDuct");
                                        cancelled = false;
                                        r = SelectionUtils.PromptUserToSelectInModelReference(uiApp.ActiveUIDocument
                                            , ObjectType.Element, conectoElementCategoryFilter, prompt, ref cancelled);
                                        if (cancelled)
                                        {
                                            return DialogResult.Cancel;
                                        }
                                        if (r != null)
                                        {
                                            eSystem = uiApp.ActiveUIDocument.Document.GetElement(r);
                                        }
                                    }
                                    // The same category test as in the outer loop. A failure
                                    // clears both r and eSystem, so the next pass prompts again.
                                    if (eSystem == null || eSystem.Category == null || eSystem.Category.Id == null
                                        || !this.predefinedCategoryIds.Contains(eSystem.Category.Id.IntegerValue)
                                        || eSystem.Category == null || eSystem.Category.Id == null)
                                    {
                                        eSystem = null;
                                        r = null;
                                        continue;
                                    }
                                    // Only MEPCurve elements have the ConnectorManager used by the
                                    // nearest-connector search.
                                    if (eSystem == null || (eSystem != null && !(eSystem is MEPCurve)))
                                    {
                                        eSystem = null;
                                        r = null;
                                        continue;
                                    }
                                    Autodesk.Revit.DB.Connector nearestConnector = null;
                                    // A null result falls to the else branch below, which clears
                                    // the pick and asks again.
                                    nearestConnector = this.GetNearestConnectorToReferenceGlobalPoint(eSystem, r, nearestConnector);
                                    if (nearestConnector != null)
                                    {
                                        if (!this.HideProgress)
                                        {
                                            if (!Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                                                Ac.ProgressBar.Progress.ProgressMargue();
                                            }
                                        }
                                        SystemManager sysMan = null;
                                        // Without UseNearestConnectorToLookFrom, the tree is
                                        // walked from the chosen connector. With it, the
                                        // invisible-point builder works from r and StartPoint in
                                        // both directions, and that branch returns in every case,
                                        // so the code after it runs only for the first case.
                                        if (!this.UseNearestConnectorToLookFrom)
                                        {
                                            sysMan = new SystemManager();
                                            root = sysMan.BuildLineTree(eSystem, nearestConnector, this.SelectOnlyInModel, this.DesignPointMode);
                                        }
                                        else
                                        {
                                            sysMan = new SystemManager(_uiApp);
                                            // Here the chosen connector is not passed on; only the
                                            // reference and StartPoint feed the builder.
                                            root = sysMan.BuildLineTreeWithInvisiblePoints(eSystem, r, StartPoint, TreeWalkDirection.Direction.Bidirectional);
                                            AdditionalDataManager adm1 = new AdditionalDataManager(root, uiApp);
                                            if (CreateSharedParameters)
                                            {
                                                adm1.CreateSharedParameters(false, true);
                                            }
                                            adm1.CollectAdditionalDataForSystemWithInvisiblePoints();
                                            // With ShowData off, as Init4Tree sets it, the method
                                            // returns OK with the tree left in root for GetRoot
                                            // and no form shown.
                                            if (this.ShowData == false)
                                            {
                                                return DialogResult.OK;
                                            }
                                            SystemElementsForm sef = new SystemElementsForm(uiApp, false, eSystem.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM).AsString());                                            
                                            // InitOnlyTree fills the form here, whereas the other
                                            // branches use Init.
                                            sef.InitOnlyTree(root);
                                            if (Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Hide(true);
                                            }
                                            sef.ShowDialog();
                                            if (sef.DialogResult == DialogResult.OK)
                                            {
                                                return DialogResult.OK;
                                            }
                                            else
                                            {
                                                return DialogResult.Cancel;
                                            }
                                        }
                                        if (!this.UseNearestConnectorToLookFrom)
                                        {
                                            if (!this.SelectOnlyInModel)
                                            {
                                                SystemElementsForm sef = new SystemElementsForm(uiApp, false, eSystem.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM).AsString());
                                                sef.DesignPointMode = this.DesignPointMode;
                                                if (this.DesignPointMode)
                                                {
                                                    AdditionalDataManager adm1 = new AdditionalDataManager(root, uiApp);
                                                    if (!justRoot)
                                                    {
                                                        adm1.CreateSharedParameters(false, false);
                                                    }
                                                    adm1.CollectAdditionalData();
                                                    if (!justRoot)
                                                    {
                                                        adm1.SetDesignPoints(true, true);
                                                    }
                                                    else
                                                    {
                                                        adm1.SetDesignPoints(false, true);
                                                    }
                                                    root = adm1.GetSystemRoot;
                                                    if (adm1.setElements != null)
                                                    {
                                                        if (adm1.setElements.Count > 0)
                                                        {
                                                            SelectionUtils.ClearSelection(this._uiApp.ActiveUIDocument);
                                                            SelectionUtils.SelectElementsInDocument(this._uiApp.ActiveUIDocument, adm1.setElements);
                                                        }
                                                    }
                                                    if (!this.HideProgress)
                                                    {
                                                        if (Ac.ProgressBar.Progress.IsShown)
                                                        {
                                                            Ac.ProgressBar.Progress.Hide(true);
                                                        }
                                                    }
                                                }
                                                if(justRoot)
                                                {
                                                    return DialogResult.OK;
                                                }
                                                sef.Init(root);
                                                Ac.ProgressBar.Progress.Hide(true);
                                                sef.ShowDialog();
                                                if (sef.DialogResult == DialogResult.OK)
                                                {
                                                    return DialogResult.OK;
                                                }
                                                else
                                                {
                                                    return DialogResult.Cancel;
                                                }
                                            }
                                            else
                                            {
                                                // Selection-only in this branch as well. After it
                                                // the loop breaks and the method returns Cancel.
                                                SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
                                                List<Element> eModSet = new List<Element>();
                                                this.SelectElementsFromBuildTreeInModel(root, ref eModSet);
                                                if (!eModSet.IsNullOrEmptyIList())
                                                {
                                                    SelectionUtils.SelectElements(uiApp.ActiveUIDocument, eModSet);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No usable end connector: the pick is cleared and the
                                        // user is asked again.
                                        r = null;
                                        eSystem = null;
                                        continue;
                                    }
                                }
                                catch
                                {
                                    // An exception hides the progress display. The break that
                                    // follows leaves the loop without another prompt, and the
                                    // method returns Cancel.
                                    if (Ac.ProgressBar.Progress.IsShown)
                                    {
                                        Ac.ProgressBar.Progress.Hide(true);
                                    }
                                }
                                // Reached after one completed pass, successful or failed, so the
                                // retry loop runs its build at most once.
                                break;
                            }
                        }
                        // Exit for the selection-only and exception paths of either branch.
                        return DialogResult.Cancel;
                    }
                }
                // Reached only when no element came from the pick or from StartElement.
                break;
            }
            return DialogResult.Cancel;
        }

        /// <summary>
        /// Builds the invisible-point tree in both directions from the reference and StartPoint,
        /// then creates shared parameters if CreateSharedParameters is set and collects extra data.
        /// It returns OK unless a call throws. SystemManager gets _uiApp while
        /// AdditionalDataManager gets the uiApp argument, and these match when
        /// ShowSelectedElementsSystem received a non-null application.
        /// </summary>
        private DialogResult BuildTreeWithAdditionalData(UIApplication uiApp, Element eSystem, Reference r)
        {
            SystemManager sysMan = new SystemManager(_uiApp);
            root = sysMan.BuildLineTreeWithInvisiblePoints(eSystem, r, StartPoint, TreeWalkDirection.Direction.Bidirectional);
            AdditionalDataManager adm1 = new AdditionalDataManager(root, uiApp);
            if (CreateSharedParameters)
            {
                adm1.CreateSharedParameters(false, true);
            }
            adm1.CollectAdditionalDataForSystemWithInvisiblePoints();
            return DialogResult.OK;
        }

        /// <summary>
        /// Depth-first walk that adds each node's element in pre-order, depending on two flags.
        /// With both flags false, every element with a readable category is added. With only
        /// withoutEquipment, end-category nodes are dropped. With only onlyEquipment, just
        /// end-category leaves are kept. With both flags, leaves outside the end categories are
        /// kept and every node with children is dropped. For example, a pipe leaf is kept and a
        /// leaf in an end category is dropped.
        /// </summary>
        private void SelectElementsFromBuildTreeInModel(SystemTreeElement ste, ref List<Element> newSelectedElementSet
            , bool onlyEquipment, bool withoutEquipment)
        {
            // The progress display is hidden at every node visit, before the caller selects the
            // result.
            if (Ac.ProgressBar.Progress.IsShown)
            {
                Ac.ProgressBar.Progress.Hide(true);
            }
            // A node without an element adds nothing, but its children are still visited below.
            if (ste.Element != null)
            {
                try
                {
                    if (ste != null && ste.Element != null
                        && ste.Element.Category != null && ste.Element.Category.Id != null)
                    {
                        bool isAdding = true;
                        // Leaf case: a node with no children is dropped under withoutEquipment
                        // when its category is an end category.
                        if (withoutEquipment && (ste.Childs == null || (ste.Childs != null && ste.Childs.Count == 0)))
                        {
                            if (this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                            {
                                isAdding = false;
                            }
                        }
                        else if (!onlyEquipment & withoutEquipment && ste.Childs != null && ste.Childs.Count > 0)
                        {
                            // Node with children under withoutEquipment alone: end-category
                            // elements are dropped here as well.
                            if (this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                            {
                                isAdding = false;
                            }
                        }
                        else if (onlyEquipment)
                        {
                            // onlyEquipment keeps a node only when it is an end-category leaf;
                            // branching nodes and non-end categories are dropped.
                            if (!this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue)
                                || (this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue) && ste.Childs != null && ste.Childs.Count > 0))
                            {
                                isAdding = false;
                            }
                        }
                        if (isAdding)
                        {
                            newSelectedElementSet.Add(ste.Element);
                        }
                    }
                }
                catch { }
            }
            // Children are visited after their parent, so the list follows the tree from root to
            // leaves.
            foreach (SystemTreeElement stec in ste.Childs)
            {
                this.SelectElementsFromBuildTreeInModel(stec, ref newSelectedElementSet
                    , onlyEquipment, withoutEquipment);
            }
        }

        /// <summary>
        /// Depth-first walk with pre-order adding, driven by omitEnds and justEnds instead of
        /// arguments. Elements whose category cannot be read are always added, because every
        /// exclusion test requires a category.
        /// </summary>
        private void SelectElementsFromBuildTreeInModel(SystemTreeElement ste, ref List<Element> newSelectedElementSet)
        {
            if (Ac.ProgressBar.Progress.IsShown)
            {
                Ac.ProgressBar.Progress.Hide(true);
            }
            if (ste.Element != null)
            {
                try
                {
                    bool isAdding = true;
                    // The omitEnds tests, this one and the one below, cover leaves and branching
                    // nodes respectively, so together they drop every end-category element.
                    if (this.omitEnds && ste != null && ste.Element != null
                        && (ste.Childs == null || (ste.Childs != null && ste.Childs.Count == 0)))
                    {
                        if (ste.Element.Category != null && ste.Element.Category.Id != null && this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                        {
                            isAdding = false;
                        }
                    }
                    if (this.omitEnds && ste != null && ste.Element != null
                        && ste.Childs != null && ste.Childs.Count > 0)
                    {
                        if (ste.Element.Category != null && ste.Element.Category.Id != null && this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                        {
                            isAdding = false;
                        }
                    }
                    // justEnds drops any element whose category is outside the end set,
                    // independently of the omitEnds tests above.
                    if (this.justEnds && ste != null && ste.Element != null)
                    {
                        if (ste.Element.Category != null && ste.Element.Category.Id != null && !this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                        {
                            isAdding = false;
                        }
                    }
                    if (isAdding)
                    {
                        newSelectedElementSet.Add(ste.Element);
                    }
                }
                catch { }
            }
            // Children are visited whether or not the parent was added.
            foreach (SystemTreeElement stec in ste.Childs)
            {
                this.SelectElementsFromBuildTreeInModel(stec, ref newSelectedElementSet);
            }
        }

        /// <summary>
        /// Considers only connectors lying within 0.0001 of either curve endpoint and picks the one
        /// closest to StartPoint, or to the picked point when StartPoint is null. If that connector
        /// has at most one reference, another end connector with more than one reference is
        /// preferred. If it is unconnected, a connected end connector is preferred. Otherwise the
        /// closest connector is returned. For example, with end A nearer the point and one
        /// reference, and end B with two references, B is returned. Non-curve elements return the
        /// passed value unchanged, and any exception returns null.
        /// </summary>
        private Connector GetNearestConnectorToReferenceGlobalPoint(Element eSystem, Reference r, Connector nearestConnector)
        {
            if (eSystem is MEPCurve)
            {
                try
                {
                    MEPCurve mepCurve = (MEPCurve)eSystem;
                    Curve mepCurveCurve = null;
                    // The endpoints used to recognise end connectors come from the element's
                    // location curve.
                    if (mepCurve.Location != null)
                    {
                        mepCurveCurve = (mepCurve.Location as LocationCurve).Curve;
                    }
                    ConnectorManager cm1 = mepCurve.ConnectorManager;
                    // Starting at double.MaxValue lets the first end connector found always become
                    // the current minimum.
                    double minimalDistance = double.MaxValue;
                    if (cm1 != null)
                    {
                        Connector miniminalConnector = null;
                        foreach (Connector c2 in cm1.Connectors)
                        {
                            if (c2.Origin.DistanceTo(CurveUtils.GetEndPoint(mepCurveCurve, 0)) < 0.0001
                                || c2.Origin.DistanceTo(CurveUtils.GetEndPoint(mepCurveCurve, 1)) < 0.0001)
                            {
                                // The placeholder -10 is overwritten in both branches below before
                                // it is compared.
                                double distance = -10;
                                if (this.StartPoint != null)
                                {
                                    distance = c2.Origin.DistanceTo(this.StartPoint);
                                }
                                else
                                {
                                    distance = c2.Origin.DistanceTo(r.GlobalPoint);
                                }
                                // A strict comparison keeps the first of two equally distant
                                // connectors.
                                if (distance < minimalDistance)
                                {
                                    minimalDistance = distance;
                                    miniminalConnector = c2;
                                }
                            }
                        }
                        // The closest connector is treated as the network edge when it has no
                        // reference set or at most one reference.
                        if (miniminalConnector != null && (miniminalConnector.AllRefs == null //If it is an edge of network
                            || (miniminalConnector.AllRefs != null && miniminalConnector.AllRefs.Size == 0
                                    || (miniminalConnector.AllRefs != null && miniminalConnector.AllRefs.Size == 1))))
                        {
                            // Takes the first end connector with more than one reference. The
                            // closest one cannot match this test, because it has at most one.
                            foreach (Connector c2 in cm1.Connectors)
                            {
                                if (c2.Origin.DistanceTo(CurveUtils.GetEndPoint(mepCurveCurve, 0)) < 0.0001
                                    || c2.Origin.DistanceTo(CurveUtils.GetEndPoint(mepCurveCurve, 1)) < 0.0001)
                                {
                                    if (c2.AllRefs != null && c2.AllRefs.Size > 1)
                                    {
                                        nearestConnector = c2;
                                        break;
                                    }
                                }
                            }
                            // When no end connector qualifies, the fallback is the closest
                            // connector.
                            if (nearestConnector == null)
                            {
                                nearestConnector = miniminalConnector;
                            }
                        }
                        else
                            if (miniminalConnector != null && miniminalConnector.IsConnected == false)//If it is a unconnected connector
                        {
                            // The closest connector is unconnected, so the first connected end
                            // connector takes its place.
                            foreach (Connector c2 in cm1.Connectors)
                            {
                                if (c2.Origin.DistanceTo(CurveUtils.GetEndPoint(mepCurveCurve, 0)) < 0.0001
                                    || c2.Origin.DistanceTo(CurveUtils.GetEndPoint(mepCurveCurve, 1)) < 0.0001)
                                {
                                    if (c2.IsConnected == true)
                                    {
                                        nearestConnector = c2;
                                        break;
                                    }
                                }
                            }
                            if (nearestConnector == null)
                            {
                                nearestConnector = miniminalConnector;
                            }
                        }
                        else
                        {
                            // A connected connector with several references is used as found.
                            nearestConnector = miniminalConnector;
                        }
                    }
                }
                catch
                {
                    // Any failure reading the curve or its connectors returns null, which makes
                    // the caller prompt again.
                    return null;
                }
            }
            return nearestConnector;
        }

        /// <summary>
        /// Tree from the last build, or null before any build has run.
        /// </summary>
        public SystemTreeElement GetRoot() 
        {
            return root;
        }

        /// <summary>
        /// Presets a silent tree-only run of ShowSelectedElementsSystem: the invisible-point
        /// builder is used, no shared parameters are created, no progress is shown, and OK is
        /// returned without a form, leaving the tree for GetRoot.
        /// </summary>
        public void Init4Tree()
        {
            try
            {
                UseNearestConnectorToLookFrom = true;
                CreateSharedParameters = false;
                ShowData = false;
                HideProgress = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Prompts through PromptUserToSelectPipe, then builds the invisible-point tree, either
        /// directionally or in both directions, and selects its elements filtered by onlyEquipment
        /// and withoutEquipment. It needs _uiApp to be set beforehand and returns Cancel when the
        /// pick is cancelled.
        /// </summary>
        public DialogResult SelectSystem(bool onlyEquipment = false, bool withoutEquipment = false
            , string transactionName = "System Element Walker")
        {
            Element eSystem = null;
            Reference r = null;
            this.PromptUserToSelectPipe(ref eSystem, ref r);

            // Stays true unless the picked curve has a connector that is not bidirectional. A null
            // element keeps it true.
            bool bothBidirectional = true;
            bothBidirectional = DefineIfSelectedMepCurveIsBidirectional(eSystem, bothBidirectional);
            // Both outputs are null after a cancelled pick, which leads to the Cancel return.
            if (eSystem != null && r != null)
            {
                if (bothBidirectional == false)
                {
                    return this.AnalyzeAndSelectInModelDirectionalSelectedMepCurve(onlyEquipment, withoutEquipment, eSystem, r);
                }
                else
                {
                    return this.AnalyzeAndSelectInModelBidirectionalSelectedMepCurve(onlyEquipment, withoutEquipment, eSystem, r);
                }
            }
            return DialogResult.Cancel;
        }

        /// <summary>
        /// Returns the passed direction unless the element's classification contains
        /// SystemGlobalParameters.returnDirection, in which case it returns Return. For example, in
        /// a Russian session a classification containing "Обратная" gives Return, while anything
        /// else keeps the Supply value that callers pass in. A missing parameter or a null string
        /// also keeps the input.
        /// </summary>
        private static TreeWalkDirection.Direction DefineDirectionOfSystemBySelectedMepCurve(Element eSystem, TreeWalkDirection.Direction direction)
        {
            Parameter p1 = eSystem.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            if (p1 != null)
            {
                // IndexOf is case-sensitive, so the classification must contain the return text
                // exactly as stored.
                if (p1.AsString() != null && p1.AsString().IndexOf(SystemGlobalParameters.returnDirection) >= 0)
                {
                    direction = TreeWalkDirection.Direction.Return;
                }
            }
            return direction;
        }

        /// <summary>
        /// Builds the invisible-point tree and, inside a transaction, collects data and applies the
        /// design-point rules from DesignPointRulesSetDT. It then prepares a modeless tree form,
        /// which revitApp_Idling shows on a later idle call. It returns OK once the form is
        /// prepared, and Cancel when the pick is cancelled or no tree is built.
        /// </summary>
        public DialogResult ShowFormWithJustTreeModless()
        {
            Element eSystem = null;
            Reference r = null;
            this.PromptUserToSelectPipe(ref eSystem, ref r);

            bool bothBidirectional = true;
            bothBidirectional = DefineIfSelectedMepCurveIsBidirectional(eSystem, bothBidirectional);
            if (eSystem != null && r != null)
            {
                // The stored application is used to subscribe here and to unsubscribe in
                // revitApp_Idling, so both act on the same object.
                this.revitApp = this._uiApp;
                if (!Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                }
                // Curves with a directional connector use the classification-based direction;
                // fully bidirectional curves walk both ways.
                if (bothBidirectional == false)
                {
                    TreeWalkDirection.Direction direction = TreeWalkDirection.Direction.Supply;
                    direction = DefineDirectionOfSystemBySelectedMepCurve(eSystem, direction);
                    SystemManager sysMan = new SystemManager(this._uiApp);
                    root = sysMan.BuildLineTreeWithInvisiblePoints(eSystem, r, StartPoint, direction);
                }
                else
                {
                    SystemManager sysMan = new SystemManager(this._uiApp);
                    root = sysMan.BuildLineTreeWithInvisiblePoints(eSystem, r, StartPoint, TreeWalkDirection.Direction.Bidirectional);
                }
                // A null tree returns Cancel without opening a transaction.
                if (root != null)
                {
                    // The data collection and design-point writes run in one transaction. Errors
                    // inside it are swallowed, and the transaction is still committed with
                    // whatever was done before the error.
                    Transaction t1 = new Transaction(this._uiApp.ActiveUIDocument.Document);
                    t1.Start(Ac.Mui.Localization.GetString("menuItemShowElementsSystem"));
                    try
                    {
                        AdditionalDataManager adm1 = new AdditionalDataManager(root, this._uiApp);
                        adm1.CollectAdditionalDataForSystemWithInvisiblePoints();

                        //Передаем данные по назначению расчетных точек из формы
                        List<string> keys = new List<string>();

                        // Design points are set only when a rule table with at least one row is
                        // present; otherwise only the collected data is written.
                        if (this.DesignPointRulesSetDT != null 
                            && this.DesignPointRulesSetDT.Rows != null && this.DesignPointRulesSetDT.Rows.Count > 0)
                        {
                            // The manager receives the same DataTable object, so the DefaultView
                            // sort set below is visible through it as well.
                            adm1.DesignPointRulesSetDT = this.DesignPointRulesSetDT;

                            ///Считаем максимальное количество спринклеров в данном правиле
                            //По умолчанию сортирует по возрастанию, но вдруг что, то мы выполняем сортировку по данному столбцу
                            this.DesignPointRulesSetDT.DefaultView.Sort = "MaxSprinklerCount";
                            try
                            {
                                foreach (DataRow row in this.DesignPointRulesSetDT.Rows)
                                {
                                    // A row with SprinklerCount -1 and a centred junction sets the
                                    // cap from the last row of the sorted view. Several matching rows
                                    // all write the same value. An invalid cast in any row ends
                                    // the loop through the empty catch, and the cap keeps whatever
                                    // it had.
                                    if ((int)row["SprinklerCount"] == -1 
                                        && (RangeConnectionType)row["JunctionType"] == RangeConnectionType.Centerd)
                                    {
                                        adm1.MaxSprinklerCount = (int)this.DesignPointRulesSetDT.DefaultView[this.DesignPointRulesSetDT.DefaultView.Count - 1]["MaxSprinklerCount"];
                                    }
                                }
                            }
                            catch { }

                            // Runs after the sprinkler cap loop, so the manager uses whatever cap
                            // that loop left.
                            adm1.SetDesignPointsForTreeWithInvisiblePoints(root, ref keys);
                        }
                    }
                    catch 
                    { }
                    t1.Commit();

                    // The handler shows the prepared form on a later idle call, not inside this
                    // method.
                    this.revitApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.revitApp_Idling);
                    // The grid panel is disposed and the second split panel collapsed, so only the
                    // tree panel remains, 500 wide with a 125 by 125 minimum.
                    _modlessSystemElementsForm = new SystemElementsForm(this._uiApp, false, Ac.Mui.Localization.GetString("labelElementsSystem"));
                    _modlessSystemElementsForm.tableLayoutPanelGrid.Dispose();
                    _modlessSystemElementsForm.MinimumSize = new System.Drawing.Size(125, 125);
                    _modlessSystemElementsForm.Width = 500;
                    _modlessSystemElementsForm.splitContainer1.FixedPanel = FixedPanel.Panel2;
                    _modlessSystemElementsForm.splitContainer1.SplitterDistance = _modlessSystemElementsForm.Width;
                    _modlessSystemElementsForm.splitContainer1.Panel2Collapsed = true;
                    _modlessSystemElementsForm.splitContainer1.Panel2MinSize = 0;

                    _modlessSystemElementsForm.InitOnlyTree(root);

                    if (Ac.ProgressBar.Progress.IsShown)
                    {
                        Ac.ProgressBar.Progress.Hide(true);
                    }

                    // Tells the Idling handler to show this form once.
                    this.CanShowForm = true;

                    return DialogResult.OK;
                }
            }
            return DialogResult.Cancel;
        }

        /// <summary>
        /// Same flow as ShowFormWithJustTreeModless but for a range pipe. The pick is limited to
        /// pipes through a RangePipeFilter, only pipe-type data is collected, and no transaction or
        /// design points are involved. With ShowData off, it returns OK with the tree in root and
        /// no form.
        /// </summary>
        public DialogResult ShowFormWithJustTreeModlessForRangePipe()
        {
            Reference r = null;
            Element eSystem = null;
            // This replaces the instance's filter for all later picks as well.
            this.selectionFilter = new RangePipeFilter(new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves }, false);
            // PromptUserToSelectPipe builds its own prompt text, so this value is read only by
            // later ShowSelectedElementsSystem calls on this instance.
            this.StatusPromptText = Ac.Mui.Localization.GetString("messageSelectRangePipe");
            this.PromptUserToSelectPipe(ref eSystem, ref r);

            bool bothBidirectional = true;
            bothBidirectional = DefineIfSelectedMepCurveIsBidirectional(eSystem, bothBidirectional);
            // Both values are filled by the range builder through its ref parameters.
            RangeConnectionType rangeType = RangeConnectionType.Unknown;
            bool untilBending = false;
            if (eSystem != null && r != null)
            {
                this.revitApp = this._uiApp;
                if (!Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                }
                if (bothBidirectional == false)
                {
                    TreeWalkDirection.Direction direction = TreeWalkDirection.Direction.Supply;
                    direction = DefineDirectionOfSystemBySelectedMepCurve(eSystem, direction);
                    SystemManager sysMan = new SystemManager(this._uiApp);
                    root = sysMan.BuildLineTreeWithInvisiblePointsForRange(eSystem, r, ref rangeType, ref untilBending, StartPoint, direction);
                }
                else
                {
                    SystemManager sysMan = new SystemManager(this._uiApp);
                    root = sysMan.BuildLineTreeWithInvisiblePointsForRange(eSystem, r, ref rangeType, ref untilBending, StartPoint, TreeWalkDirection.Direction.Bidirectional);
                }
                if (root != null)
                {
                    AdditionalDataManager adm1 = new AdditionalDataManager(root, this._uiApp);
                    // Only pipe-type data is collected for this tree.
                    adm1.CollectAdditionalDataForSystemOnlyForPipeTypes();
                    // When the builder reports untilBending, the range connection type is stored
                    // on the root's additional info, which is created first if it is missing.
                    if (untilBending)
                    {
                        if (root.SystemTreeElementAdditionalInfo == null)
                        {
                            root.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                        }
                        root.SystemTreeElementAdditionalInfo.RangeConnectionType = rangeType;
                    }
                    // Without ShowData no Idling handler is added and no form is prepared, but the
                    // method still returns OK.
                    if (this.ShowData == true)
                    {
                        this.revitApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.revitApp_Idling);
                        _modlessSystemElementsForm = new SystemElementsForm(this._uiApp, false, Ac.Mui.Localization.GetString("labelRangePipeElementSystem"));
                        _modlessSystemElementsForm.tableLayoutPanelGrid.Dispose();
                        _modlessSystemElementsForm.MinimumSize = new System.Drawing.Size(125, 125);
                        _modlessSystemElementsForm.Width = 500;
                        _modlessSystemElementsForm.splitContainer1.FixedPanel = FixedPanel.Panel2;
                        _modlessSystemElementsForm.splitContainer1.SplitterDistance = _modlessSystemElementsForm.Width;
                        _modlessSystemElementsForm.splitContainer1.Panel2Collapsed = true;
                        _modlessSystemElementsForm.splitContainer1.Panel2MinSize = 0;

                        _modlessSystemElementsForm.InitOnlyTree(root);

                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            Ac.ProgressBar.Progress.Hide(true);
                        }

                        this.CanShowForm = true;
                    }

                    return DialogResult.OK;
                }
            }
            return DialogResult.Cancel;
        }

        private void DrawInvisiblePoints(SystemTreeElement root)
        {
            foreach (SystemTreeElement ste1 in root.Childs)
            {
                if (ste1.InvisiblePoint)
                {
                    try
                    {
                        DrawUtils.DrawVector(this._uiApp.ActiveUIDocument.Document, ste1.InvisiblePointLocation, new XYZ(0, 0, 1), 0);
                    }
                    catch { }
                }
                if (ste1.Childs != null)
                {
                    this.DrawInvisiblePoints(ste1);
                }
            }
        }

        /// <summary>
        /// The idling event
        /// </summary>
        /// <param name="sender">idling event sender</param>
        /// <param name="e">idling event arguments</param>
        private void revitApp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // While a prepared form is hidden, the first idle call with CanShowForm set shows it,
            // owned by a FormWrapper, and clears the flag. A later idle call that finds the form
            // hidden again drops the reference and unsubscribes. While the form is visible, idle
            // calls do nothing.
            if (_modlessSystemElementsForm != null)
            {
                if (_modlessSystemElementsForm.Visible == false)
                {
                    if (CanShowForm == true)
                    {
                        CanShowForm = false;
                        _modlessSystemElementsForm.Show(new BelveTra.Revit.Extentions.Utilities.FormWrapper());
                    }
                    else
                    {
                        // With the reference cleared, the outer null check makes any further idle
                        // call return at once.
                        _modlessSystemElementsForm = null;

                        //Отписываемся от события, чтобы форма больше не сработала
                        this.revitApp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.revitApp_Idling);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the invisible-point tree in both directions, replaces the selection with the
        /// filtered elements, and hides progress. A selection error or any other exception is shown
        /// in a message box and returns Cancel; otherwise it returns OK, including when nothing
        /// matched.
        /// </summary>
        private DialogResult AnalyzeAndSelectInModelBidirectionalSelectedMepCurve(bool onlyEquipment, bool withoutEquipment
            , Element eSystem, Reference r)
        {
            try
            {
                if (!Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                }
                SystemManager sysMan = new SystemManager(this._uiApp);
                // The result replaces root before the selection step, so GetRoot returns it even
                // if selecting fails.
                root = sysMan.BuildLineTreeWithInvisiblePoints(eSystem, r, StartPoint, TreeWalkDirection.Direction.Bidirectional);
                SelectionUtils.ClearSelection(this._uiApp.ActiveUIDocument);
                List<Element> eSet = new List<Element>();
                // onlyEquipment and withoutEquipment are passed straight to the three-argument
                // filter.
                this.SelectElementsFromBuildTreeInModel(root, ref eSet, onlyEquipment, withoutEquipment);
                if (!eSet.IsNullOrEmptyIList())
                {
                    try
                    {
                        SelectionUtils.SelectElements(this._uiApp.ActiveUIDocument, eSet, true);
                    }
                    catch (Exception ex)
                    {
                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            Ac.ProgressBar.Progress.Hide(true);
                        }
                        MessageBoxUtilities.ShowMessage(ex.Message, MessageBoxIcon.Error);
                        return DialogResult.Cancel;
                    }
                }
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }
                return DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Any failure in the build or the filter lands here: the progress display is
                // hidden, the message is shown, and Cancel is returned.
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }
                MessageBoxUtilities.ShowMessage(ex.Message, MessageBoxIcon.Error);
                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Same steps as the bidirectional variant, except that the walk direction is Supply unless
        /// the classification contains the return text.
        /// </summary>
        private DialogResult AnalyzeAndSelectInModelDirectionalSelectedMepCurve(bool onlyEquipment, bool withoutEquipment
            , Element eSystem, Reference r)
        {
            try
            {
                if (!Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                }
                TreeWalkDirection.Direction direction = TreeWalkDirection.Direction.Supply;
                direction = DefineDirectionOfSystemBySelectedMepCurve(eSystem, direction);
                SystemManager sysMan = new SystemManager(this._uiApp);
                root = sysMan.BuildLineTreeWithInvisiblePoints(eSystem, r, StartPoint, direction);
                SelectionUtils.ClearSelection(this._uiApp.ActiveUIDocument);
                List<Element> eSet = new List<Element>();
                this.SelectElementsFromBuildTreeInModel(root, ref eSet, onlyEquipment, withoutEquipment);
                if (!eSet.IsNullOrEmptyIList())
                {
                    try
                    {
                        SelectionUtils.SelectElements(this._uiApp.ActiveUIDocument, eSet, true);
                    }
                    catch (Exception ex)
                    {
                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            Ac.ProgressBar.Progress.Hide(true);
                        }
                        MessageBoxUtilities.ShowMessage(ex.Message, MessageBoxIcon.Error);
                        return DialogResult.Cancel;
                    }
                }
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }
                return DialogResult.OK;
            }
            catch (Exception ex)
            {
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }
                MessageBoxUtilities.ShowMessage(ex.Message, MessageBoxIcon.Error);
                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Returns the passed value unless the element is an MEPCurve with a connector whose flow
        /// direction is not Bidirectional, in which case it returns false. Null, non-curve elements
        /// and errors while reading connectors return the input unchanged.
        /// </summary>
        private static bool DefineIfSelectedMepCurveIsBidirectional(Element eSystem, bool bothBidirectional)
        {
            try
            {
                if (eSystem is MEPCurve)
                {
                    try
                    {
                        MEPCurve mepCurve = (MEPCurve)eSystem;
                        ConnectorManager cm1 = mepCurve.ConnectorManager;
                        if (cm1 != null)
                        {
                            foreach (Connector c2 in cm1.Connectors)
                            {
                                if (c2.Direction != FlowDirectionType.Bidirectional)
                                {
                                    bothBidirectional = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return bothBidirectional;
        }

        /// <summary>
        /// Loops until an element of predefinedCategoryIds is picked. On cancel both outputs
        /// are null.
        /// </summary>
        private void PromptUserToSelectPipe(ref Element eSystem, ref Reference r)
        {
            // _uiApp must already be set, since it is read here without a check.
            if (_uiApp.Application.Language == LanguageType.Russian)
            {
                SystemGlobalParameters.supplyDirection = "Приточная";
                SystemGlobalParameters.returnDirection = "Обратная";
            }
            // A failure to clear the selection does not stop the prompt.
            try
            {
                SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
            }
            catch { }
            // A non-null eSystem passed in by the caller is checked without prompting. After the
            // first rejection eSystem is null, so every later pass prompts.
            while (true)
            {
                bool cancelled = false;
                if (eSystem == null)
                {
                    string prompt = Ac.Mui.Localization.GetString("messageSelectPipeDuct");
                    cancelled = false;
                    r = SelectionUtils.PromptUserToSelectInModelReference(_uiApp.ActiveUIDocument
                                        , ObjectType.Element, selectionFilter, prompt, ref cancelled);
                    if (cancelled)
                    {
                        eSystem = null;
                        r = null;
                        return;
                    }
                    // A null reference without cancel leaves eSystem null; it fails the check
                    // below, and the loop prompts again.
                    if (r != null)
                    {
                        eSystem = _uiApp.ActiveUIDocument.Document.GetElement(r);
                    }
                }
                // Rejects elements without a category or with a category id outside
                // predefinedCategoryIds.
                if (eSystem == null || eSystem.Category == null || eSystem.Category.Id == null
                    || !this.predefinedCategoryIds.Contains(eSystem.Category.Id.IntegerValue)
                    || eSystem.Category == null || eSystem.Category.Id == null)
                {
                    eSystem = null;
                    continue;
                }
                if (eSystem == null)
                {
                    continue;
                }
                // Leaves only with an element whose category id is in predefinedCategoryIds; r is
                // the reference it came from.
                break;
            }
        }

        /// <summary>
        /// Set when a modeless form is ready, and cleared by revitApp_Idling once it has shown the
        /// form.
        /// </summary>
        private bool CanShowForm;

        /// <summary>
        /// Application whose Idling event revitApp_Idling is attached to. The modeless methods set
        /// it from _uiApp.
        /// </summary>
        private UIApplication revitApp;

        /// <summary>
        /// Form prepared by the modeless methods. It is shown by revitApp_Idling and set to null
        /// there once it is found hidden after being shown.
        /// </summary>
        private SystemElementsForm _modlessSystemElementsForm;
        #endregion Methods
        #endregion
    }
}
