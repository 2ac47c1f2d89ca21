/*
 * Prompts the user to pick a duct, pipe, cable tray, flex or placeholder curve, builds a system
 * tree from it through SystemManager, and then shows the tree in SystemElementsForm, writes design
 * points, or selects the tree's elements in the model. ShowSelectedElementsSystem drives the whole
 * flow. It repeats the pick until an element of an allowed category arrives, then checks whether
 * any connector of the curve has a defined flow direction. With a direction, the tree is built as
 * supply or return from the flow-direction parameter; without one, a neutral branch asks for a
 * start end and resolves it with GetNearestConnectorToReferenceGlobalPoint. The constructor flags
 * SelectOnlyInModel, omitEnds and justEnds, together with the public DesignPointMode field, choose
 * which outcome runs, and SelectElementsFromBuildTreeInModel filters the tree by end categories. A
 * progress bar is shown before the tree is built, and every exit path has to hide it.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ElementCategoryFilter = BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter;
using Autodesk.Revit.ApplicationServices;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.MEP.SystemElementsWalker
{
    /// <summary>
    /// Main class to organaize system items walking 
    /// </summary>
    public class SystemElementsWalkerManager
    {
        /// <summary>
        /// Set by the two-argument constructor or by ShowSelectedElementsSystem whenever its
        /// argument is non-null. The design-point branches clear and set the selection through this
        /// field rather than through the method's uiApp argument.
        /// </summary>
        private UIApplication _uiApp;
        /// <summary>
        /// Integer category ids that a picked element must match. They are the same seven
        /// categories as in selectionFilter, and the id is checked again after the pick because the
        /// element is read back from the reference.
        /// </summary>
        private HashSet<int> predefinedCategoryIds = new HashSet<int>();
        /// <summary>
        /// End-of-system categories: terminals, equipment, accessories, fixtures and sprinklers.
        /// Only SelectElementsFromBuildTreeInModel reads them, for the omitEnds and justEnds
        /// filters.
        /// </summary>
        private HashSet<int> predefinedSystemEndCategories = new HashSet<int>();
        /// <summary>
        /// Category filter for the first prompt. The constructor builds it, and the neutral branch
        /// uses its own narrower filter for re-prompts.
        /// </summary>
        private ElementCategoryFilter selectionFilter = null;
        /// <summary>
        /// When true, the built tree becomes a model selection and no form is shown. The value is
        /// also passed into BuildLineTree.
        /// </summary>
        private bool SelectOnlyInModel = false;
        /// <summary>
        /// When true, end-category elements are left out of the model selection. Only the
        /// three-argument constructor sets it.
        /// </summary>
        private bool omitEnds = false;
        /// <summary>
        /// When true, only end-category elements go into the model selection. Only the
        /// three-argument constructor sets it.
        /// </summary>
        private bool justEnds = false;
        public static int FireRatingMaxValue = 18;

        /// <summary>
        /// Public switch that callers set before ShowSelectedElementsSystem. When SelectOnlyInModel
        /// is false, it replaces the form dialog with fixture calculation, design-point writing and
        /// a message box. It is also handed to BuildLineTree and to the form.
        /// </summary>
        public bool DesignPointMode = false;


        /// <summary>
        /// Fills both category sets and the pick filter. The other two constructors chain here
        /// through this(), so every instance has them before any walk starts.
        /// </summary>
        public SystemElementsWalkerManager()
        {
            // Replaces the set created by the field initializer, so the set always starts empty
            // before the ids are added.
            predefinedCategoryIds = new HashSet<int>();
            predefinedCategoryIds.Add((int)BuiltInCategory.OST_CableTray);
            predefinedCategoryIds.Add((int)BuiltInCategory.OST_DuctCurves);
            predefinedCategoryIds.Add((int)BuiltInCategory.OST_PipeCurves);
            predefinedCategoryIds.Add((int)BuiltInCategory.OST_FlexDuctCurves);
            predefinedCategoryIds.Add((int)BuiltInCategory.OST_FlexPipeCurves);
            predefinedCategoryIds.Add((int)BuiltInCategory.OST_PlaceHolderDucts);
            predefinedCategoryIds.Add((int)BuiltInCategory.OST_PlaceHolderPipes);
            // The end categories are kept apart from the curve categories, so an element from this
            // set is never accepted as the starting pick.
            predefinedSystemEndCategories = new HashSet<int>();
            predefinedSystemEndCategories.Add((int)BuiltInCategory.OST_DuctTerminal);
            predefinedSystemEndCategories.Add((int)BuiltInCategory.OST_MechanicalEquipment);
            predefinedSystemEndCategories.Add((int)BuiltInCategory.OST_DuctAccessory);
            predefinedSystemEndCategories.Add((int)BuiltInCategory.OST_PipeAccessory);
            predefinedSystemEndCategories.Add((int)BuiltInCategory.OST_PlumbingFixtures);
            predefinedSystemEndCategories.Add((int)BuiltInCategory.OST_Sprinklers);

            // Lists the same categories as predefinedCategoryIds, so a pick that passes this
            // filter normally passes the id check after the pick as well.
            selectionFilter = new ElementCategoryFilter(
                new BuiltInCategory[]
                {
                    BuiltInCategory.OST_CableTray,
                    BuiltInCategory.OST_DuctCurves,
                    BuiltInCategory.OST_PipeCurves,
                    BuiltInCategory.OST_FlexDuctCurves,
                    BuiltInCategory.OST_FlexPipeCurves,
                    BuiltInCategory.OST_PlaceHolderDucts,
                    BuiltInCategory.OST_PlaceHolderPipes
                }
                 , false);
        }



        /// <summary>
        /// Used for selecting in the model with end filtering. _uiApp stays null here until
        /// ShowSelectedElementsSystem assigns it.
        /// </summary>
        public SystemElementsWalkerManager(bool selectOnlyInModel, bool omitEnds = false, bool justEnds = false)
            : this()
        {
            // Stored before the walk because both BuildLineTree and the final branch choice read
            // it.
            SelectOnlyInModel = selectOnlyInModel;
            this.omitEnds = omitEnds;
            this.justEnds = justEnds;
        }


        /// <summary>
        /// omitEnds and justEnds keep their false defaults here, so a selection built this way
        /// includes every tree element.
        /// </summary>
        public SystemElementsWalkerManager(bool selectOnlyInModel, UIApplication uiApp)
            : this()
        {
            SelectOnlyInModel = selectOnlyInModel;
            _uiApp = uiApp;
        }



        /// <summary>
        /// Returns OK only when the form closes with OK or the design-point message box is answered
        /// with OK. Every other path returns Cancel, including a cancelled pick, a model selection,
        /// a caught failure and a failed message box, mostly through the final return.
        /// </summary>
        public DialogResult ShowSelectedElementsSystem(
            UIApplication uiApp, string transactionName = "System Element Walker")
        {
            if (uiApp != null)
            {
                // Stored so the design-point branches, which select through _uiApp, act on the
                // same document as the prompt.
                _uiApp = uiApp;
                // On a Russian UI the direction labels are overwritten with the literal strings
                // that the flow-direction parameter shows there, because the return-direction
                // check below compares against the parameter's text.
                if (uiApp.Application.Language == LanguageType.Russian)
                {
                    SystemGlobalParameters.supplyDirection = "Приточная";
                    SystemGlobalParameters.returnDirection = "Обратная";
                }
                // A failure while clearing the selection is swallowed, so the pick prompt still
                // appears.
                try
                {
                    SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
                }
                catch
                { }
            }
            // eSelected controls the outer loop. r is kept after the loop because the neutral
            // branch reuses its click point to choose a start connector.
            Element eSelected = null;
            Reference r = null;

            //Selection
            while (eSelected == null)
            {
                // Reset on every pass, because the prompt reports a cancel through this ref flag.
                bool canceled = false;
                if (eSelected == null)
                {
                    // Localized prompt text, read again on each pass of the loop.
                    string message = Ac.Mui.Localization.GetString("messageSelectPipeDuct");
                    canceled = false;
                    // Returns the picked reference. A cancelled prompt sets canceled through the
                    // ref argument, not through the return value.
                    r = SelectionUtils.PromptUserToSelectInModelReference(
                        uiApp.ActiveUIDocument, ObjectType.Element, selectionFilter, message, ref canceled);
                    // Cancelling the pick ends the whole command before any tree is built or any
                    // progress bar is shown.
                    if (canceled)
                    {
                        return DialogResult.Cancel;
                    }
                    // A null reference that is not a cancel leaves eSelected null, so the category
                    // test below loops back to the prompt.
                    if (r != null)
                    {
                        eSelected = uiApp.ActiveUIDocument.Document.GetElement(r);
                    }
                }
                // Anything picked outside the predefined categories is discarded and the prompt
                // repeats. An element whose Category is null passes this test and goes on.
                if ((eSelected == null) ||
                    (eSelected != null && eSelected.Category != null && eSelected.Category.Id != null
                            && !predefinedCategoryIds.Contains(eSelected.Category.Id.IntegerValue)) ||
                    (eSelected != null && eSelected.Category != null && eSelected.Category.Id == null))
                {
                    // Clearing eSelected keeps the while condition true, so continue re-prompts.
                    eSelected = null;
                    continue;
                }
                if (eSelected != null)
                {
                    // Stays true when the curve has no connector with a defined flow direction, or
                    // when reading the connectors throws. That sends the element to the neutral
                    // branch, where the user picks a start end instead of the walk following
                    // supply or return.
                    bool selectConn = true;
                    // Elements that are not MEPCurve skip the connector scan, so selectConn stays
                    // true and they go to the neutral branch, which rejects them.
                    if (eSelected is MEPCurve)
                    {
                        try
                        {
                            MEPCurve mCurve = eSelected as MEPCurve;
                            ConnectorManager connectorManager = mCurve.ConnectorManager;
                            if (connectorManager != null)
                            {
                                // One connector with a defined direction is enough, so the scan
                                // stops at the first one.
                                foreach (Connector connector in connectorManager.Connectors)
                                {
                                    if (connector.Direction != FlowDirectionType.Undefined)
                                    {
                                        selectConn = false;
                                        break;
                                    }
                                }
                            }

                        }
                        catch
                        {
                        }
                    }
                    // The progress bar is shown before any branch runs, so every exit path below
                    // has to hide it. That is why each return first checks IsShown.
                    Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                    Ac.ProgressBar.Progress.ProgressMargue();
                    // Directed branch: the tree is walked along supply or return from the picked
                    // curve, with no start connector chosen by the user.
                    if (!selectConn)
                    {
                        // Stays Supply when the parameter is missing, has no text, or its text
                        // does not contain the return label.
                        TreeWalkDirection.Direction direction = TreeWalkDirection.Direction.Supply;
                        if (eSelected != null)
                        {
                            // Supply is the default. It switches to Return only when the parameter
                            // text contains the localized return label, so the label must match
                            // the model's language.
                            Parameter pFlowDirection = eSelected.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM);
                            if (pFlowDirection != null)
                            {
                                // AsString can return null here, so it is checked before the
                                // text is searched.
                                if (pFlowDirection.AsString() != null && pFlowDirection.AsString().IndexOf(SystemGlobalParameters.returnDirection) >= 0)
                                {
                                    direction = TreeWalkDirection.Direction.Return;                                    
                                }
                            }
                            try
                            {
                                // This SystemManager gets uiApp. The neutral branch builds its
                                // manager without it.
                                SystemManager systemManager = new SystemManager(uiApp);
                                // The tree root comes back as ste. SelectOnlyInModel and
                                // DesignPointMode are passed in so the build can differ per mode.
                                SystemTreeElement ste = systemManager.BuildLineTree(eSelected, direction, this.SelectOnlyInModel, DesignPointMode);
                                if (!SelectOnlyInModel)
                                {

                                    // The form receives the raw flow-direction text, or null when
                                    // the parameter is absent.
                                    SystemElementsForm ratingForm = new SystemElementsForm(uiApp, false,
                                            pFlowDirection != null ? pFlowDirection.AsString() : null);
                                    ratingForm.DesignPointMode = DesignPointMode;
                                    // Design-point path: fixtures are computed, design points are
                                    // written and selected, and a message box replaces the form
                                    // dialog.
                                    if (DesignPointMode)
                                    {
                                        // The new object is passed in and then replaced by what
                                        // CalculateTreeFixtures returns, so the returned value is
                                        // what gets stored.
                                        PipeFixtureInformation pfi = new PipeFixtureInformation();
                                        // Fixture totals have to be computed on the tree before
                                        // design points are set, because SetDesignPoints works on
                                        // the tree that carries this information.
                                        pfi = ratingForm.CalculateTreeFixtures(ste, pfi);
                                        ste.PipeFixtureInformation = pfi;
                                        // Runs after the totals are stored on ste, so it can work
                                        // from the tree's PipeFixtureInformation.
                                        ratingForm.CalculateFixtureElements(ste);
                                        // Filled through the ref argument of SetDesignPoints with
                                        // the elements that received a design point.
                                        List<Element> designPoints = new List<Element>();

                                        Extentions.MEP.CompleteSystemElementsWalker.AdditionalDataManager
                                            additionalDataManager = new Extentions.MEP.CompleteSystemElementsWalker.AdditionalDataManager(
                                                 null, uiApp);
                                        // Shared parameters are created first so that the
                                        // design-point parameter exists on the fixtures before
                                        // SetDesignPoints tries to write it.
                                        additionalDataManager.CreateSharedParameters(true, false);
                                        // Passed by ref to SetDesignPoints, but its value
                                        // afterwards is not read in this method.
                                        bool selected = true;
                                        ratingForm.SetDesignPoints(ste, ref designPoints, ref selected);
                                        // The selection is replaced only when design points were
                                        // found. Otherwise it stays as cleared at the start.
                                        if (designPoints != null && designPoints.Count > 0)
                                        {
                                            SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                                            SelectionUtils.SelectElementsInDocument(_uiApp.ActiveUIDocument, designPoints, false);
                                        }
                                        if (Ac.ProgressBar.Progress.IsShown)
                                        {
                                            Ac.ProgressBar.Progress.Hide(true);
                                        }
                                        try
                                        {
                                            // The message box reports how many design points were
                                            // set. Its OK or Cancel result becomes the method's
                                            // result; the parameter values are already written
                                            // either way.
                                            if (MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageSetDesignPoints"),
                                                designPoints.Count.ToString()),
                                              AppDomainUtils.ConfigAppDomain.GetComponentName(),
                                              MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                                            { return DialogResult.OK; }
                                            else { return DialogResult.Cancel; }
                                        }
                                        catch
                                        { }
                                    }
                                    // DesignPointMode does not change during the call. If the
                                    // message box above threw, this block is skipped too, and
                                    // control falls through to the final Cancel.
                                    if (!DesignPointMode)
                                    {

                                        // The form is filled from the tree while the progress bar
                                        // is still up, and the bar is hidden just before the modal
                                        // dialog opens.
                                        ratingForm.Init(ste);
                                        if (Ac.ProgressBar.Progress.IsShown)
                                        {
                                            Ac.ProgressBar.Progress.Hide(true);
                                        }
                                        // Modal dialog. The method's result is read from the
                                        // form's DialogResult after it closes.
                                        ratingForm.ShowDialog();
                                        if (ratingForm.DialogResult == DialogResult.OK)
                                        {
                                            return DialogResult.OK;                                            
                                        }
                                        else
                                        {
                                            return DialogResult.Cancel;
                                        }
                                    }
                                }
                                else
                                {
                                    // Select items from model
                                    SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);

                                    // Filled by the recursive walk and then handed to
                                    // SelectionUtils in one call.
                                    List<Element> newSelectedElementSet = new List<Element>();

                                    // Walks the whole tree recursively and applies the omitEnds
                                    // and justEnds filters. The list may come back empty, and then
                                    // the current selection simply stays cleared.
                                    SelectElementsFromBuildTreeInModel(ste, ref newSelectedElementSet);

                                    // The selection call is made only when the walk added at least
                                    // one element.
                                    if (!CollectionUtils.IsNullOrEmptyIList(newSelectedElementSet))
                                    {
                                        try
                                        {
                                            // A failure while selecting is swallowed. The method
                                            // then leaves the loop and returns Cancel.
                                            SelectionUtils.SelectElements(uiApp.ActiveUIDocument,
                                                newSelectedElementSet, true);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Any exception from building the tree, the form or the selection
                                // is swallowed here. The bar is hidden and the method ends with
                                // Cancel.
                                Ac.ProgressBar.Progress.Hide(true);
                            }
                        }
                    }
                    else // neutral process
                    {
                        // This loop exists only to restart the prompt with continue. A single pass
                        // that ends normally or throws reaches the break below.
                        while (true)
                        {
                            try
                            {
                                // Starts null on every pass, so the connector search below picks
                                // from scratch rather than keeping a connector from an earlier
                                // pass.
                                Connector selectedDuctConnector = null;
                                // The first pass reuses the reference from the outer prompt.
                                // Setting r to null forces a fresh prompt, and that prompt does
                                // not allow placeholder categories.
                                if (r == null)
                                {
                                    // The bar was shown before this branch, and it must be hidden
                                    // before the user is prompted again.
                                    if (Ac.ProgressBar.Progress.IsShown)
                                    {
                                        Ac.ProgressBar.Progress.Hide(true);
                                    }
                                    // Cleared so that a prompt which returns no reference leaves
                                    // eSelected null and fails the test below.
                                    eSelected = null;
                                    // Same curve categories as selectionFilter without the two
                                    // placeholder categories, built fresh for each re-prompt.
                                    ElementCategoryFilter selectionFilter2 = new ElementCategoryFilter(
                                         new BuiltInCategory[]
                                         {
                                    BuiltInCategory.OST_CableTray,
                                    BuiltInCategory.OST_DuctCurves,
                                    BuiltInCategory.OST_PipeCurves,
                                    BuiltInCategory.OST_FlexDuctCurves,
                                    BuiltInCategory.OST_FlexPipeCurves
                                         }
                                          , false);
                                    string message = Ac.Mui.Localization.GetString("messageSelectPipeDuct");
                                    canceled = false;
                                    r = SelectionUtils.PromptUserToSelectInModelReference(
                                        uiApp.ActiveUIDocument, ObjectType.Element, selectionFilter2, message, ref canceled);
                                    // The bar is already hidden at this point, so the cancel can
                                    // return straight away.
                                    if (canceled)
                                    {
                                        return DialogResult.Cancel;
                                    }
                                    if (r != null)
                                    {
                                        eSelected = uiApp.ActiveUIDocument.Document.GetElement(r);
                                    }
                                }
                                // Same category test as the outer loop. On the first pass it
                                // checks the element that was already accepted there.
                                if ((eSelected == null) ||
                                    (eSelected != null && eSelected.Category != null && eSelected.Category.Id != null
                                            && !predefinedCategoryIds.Contains(eSelected.Category.Id.IntegerValue)) ||
                                    (eSelected != null && eSelected.Category != null && eSelected.Category.Id == null))
                                {
                                    eSelected = null;
                                    // Clearing r makes the next pass prompt again instead of
                                    // reusing the rejected reference.
                                    r = null;
                                    continue;
                                }
                                // Only MEPCurve elements have a connector manager, so cable trays
                                // and other non-curve picks are rejected and the user is prompted
                                // again.
                                if (eSelected == null || (eSelected != null && !(eSelected is MEPCurve)))
                                {
                                    // Same reset as above, so the next pass shows a fresh prompt.
                                    eSelected = null;
                                    r = null;
                                    continue;
                                }
                                // Chooses which end of the curve the walk starts from, based on
                                // where the user clicked. If neither end gives a connector, the
                                // user has to pick again.
                                selectedDuctConnector = GetNearestConnectorToReferenceGlobalPoint(eSelected, r, selectedDuctConnector);
                                // A null connector means no usable end was found. The else below
                                // clears r and re-prompts.
                                if (selectedDuctConnector != null)
                                {
                                    // The bar is shown again only after a re-prompt hid it. On the
                                    // first pass it is still visible.
                                    if (!Ac.ProgressBar.Progress.IsShown)
                                    {
                                        Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                                        Ac.ProgressBar.Progress.ProgressMargue();
                                    }
                                    // Unlike the directed branch, this SystemManager is built
                                    // without uiApp.
                                    SystemManager systemManager = new SystemManager();
                                    // This overload starts the walk from the chosen connector
                                    // rather than from a flow direction.
                                    SystemTreeElement ste = systemManager.BuildLineTree(eSelected, selectedDuctConnector, this.SelectOnlyInModel, DesignPointMode);
                                    if (!SelectOnlyInModel)
                                    {
                                        // Read only to pass its text to the form. It plays no part
                                        // in choosing the direction here.
                                        Parameter pNeutralDirection = eSelected.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM);
                                        SystemElementsForm ratingForm = new SystemElementsForm(uiApp, false,
                                            pNeutralDirection != null ? pNeutralDirection.AsString() : null);
                                        ratingForm.DesignPointMode = DesignPointMode;
                                        // Fixture information is filled here whenever the tree
                                        // lacks it, so the same check inside DesignPointMode only
                                        // runs if this calculation left it null.
                                        if (ste.PipeFixtureInformation == null)
                                        {
                                            PipeFixtureInformation pfi = new PipeFixtureInformation();
                                            pfi = ratingForm.CalculateTreeFixtures(ste, pfi);
                                            ste.PipeFixtureInformation = pfi;
                                            ratingForm.CalculateFixtureElements(ste);
                                        }
                                        if (DesignPointMode)
                                        {
                                            if (ste.PipeFixtureInformation == null)
                                            {
                                                PipeFixtureInformation pfi = new PipeFixtureInformation();
                                                pfi = ratingForm.CalculateTreeFixtures(ste, pfi);
                                                ste.PipeFixtureInformation = pfi;
                                                ratingForm.CalculateFixtureElements(ste);
                                            }
                                            // Receives through ref the elements that got a design
                                            // point. Its count is shown in the message box.
                                            List<Element> designPoints = new List<Element>();

                                            Extentions.MEP.CompleteSystemElementsWalker.AdditionalDataManager
                                                additionalDataManager = new Extentions.MEP.CompleteSystemElementsWalker.AdditionalDataManager(
                                                     null, uiApp);
                                            // Creates the shared parameters before SetDesignPoints
                                            // writes to them, as in the directed branch.
                                            additionalDataManager.CreateSharedParameters(true, false);
                                            bool selected = true;
                                            ratingForm.SetDesignPoints(ste, ref designPoints, ref selected);
                                            // Selection is replaced only when at least one design
                                            // point was set.
                                            if (designPoints != null && designPoints.Count > 0)
                                            {
                                                SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                                                SelectionUtils.SelectElementsInDocument(_uiApp.ActiveUIDocument, designPoints, false);
                                            }
                                            if (Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Hide(true);
                                            }
                                            try
                                            {
                                                if (MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageSetDesignPoints"),
                                                    designPoints.Count.ToString()),
                                                  AppDomainUtils.ConfigAppDomain.GetComponentName(),
                                                  MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                                                { return DialogResult.OK; }
                                                else { return DialogResult.Cancel; }
                                            }
                                            catch
                                            { }
                                        }
                                        // Same fall-through as in the directed branch: if the
                                        // message box threw, neither block runs and the loop ends
                                        // with break.
                                        if (!DesignPointMode)
                                        {
                                            // The form is filled before the bar is hidden and the
                                            // modal dialog opens.
                                            ratingForm.Init(ste);
                                            if (Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Hide(true);
                                            }
                                            // Modal dialog. Its DialogResult becomes the method's
                                            // result.
                                            ratingForm.ShowDialog();
                                            if (ratingForm.DialogResult == DialogResult.OK)
                                            {
                                                return DialogResult.OK;
                                            }
                                            else
                                            {
                                                return DialogResult.Cancel;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Select items from model
                                        SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);

                                        // Filled by the recursive walk, with omitEnds and justEnds
                                        // applied.
                                        List<Element> newSelectedElementSet = new List<Element>();

                                        // The walk also hides the progress bar, so this path needs
                                        // no separate Hide call.
                                        SelectElementsFromBuildTreeInModel(ste, ref newSelectedElementSet);

                                        // If the list is empty, the selection stays cleared.
                                        if (!CollectionUtils.IsNullOrEmptyIList(newSelectedElementSet))
                                        {
                                            try
                                            {
                                                SelectionUtils.SelectElements(uiApp.ActiveUIDocument,
                                                    newSelectedElementSet, true);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No start connector was found on the curve, so r is cleared
                                    // and the user picks again.
                                    r = null;
                                    continue;
                                }
                            }
                            catch
                            {
                                // An exception in the neutral pass hides the bar, and break then
                                // leads to the final Cancel.
                                if (Ac.ProgressBar.Progress.IsShown)
                                {
                                    Ac.ProgressBar.Progress.Hide(true);
                                }
                            }
                            // Reached after a model selection, a swallowed failure, or a
                            // design-point message box that threw. The outer loop then ends
                            // because eSelected is non-null.
                            break;
                        }
                    }
                }
            }
            // Reached by every path that does not return from inside the loop, including completed
            // model selections.
            return DialogResult.Cancel;
        }



        /// <summary>
        /// Adds the element of each tree node to the list depth-first, parents before children.
        /// With omitEnds, elements in end categories are skipped whether or not they have children.
        /// With justEnds, only end-category elements are kept. When both flags are set, nothing
        /// passes both tests.
        /// </summary>
        private void SelectElementsFromBuildTreeInModel(SystemTreeElement ste, ref List<Element> newSelectedElementSet)
        {
            // Hidden before the selection is built; the recursion repeats this check harmlessly at
            // every node.
            if (Ac.ProgressBar.Progress.IsShown)
            {
                // Nothing is shown while the selection is built, so the bar is closed at the first
                // node.
                Ac.ProgressBar.Progress.Hide(true);
            }
            // A node without an element adds nothing, but its children are still walked below.
            if (ste.Element != null)
            {
                try
                {
                    // Starts true, so an element whose Category is null passes every filter and is
                    // added, even with justEnds.
                    bool selectAllowed = true;
                    // This test and the next one cover leaf and non-leaf nodes. Together they drop
                    // any end-category element under omitEnds.
                    if (omitEnds && ste != null && ste.Element != null && (ste.Childs == null || (
                        ste.Childs != null && ste.Childs.Count == 0)))
                    {
                        if (ste.Element.Category != null && ste.Element.Category.Id != null
                            && this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                        {
                            selectAllowed = false;
                        }
                    }
                    if (omitEnds && ste != null && ste.Element != null && (ste.Childs != null && ste.Childs.Count > 0))
                    {
                        if (ste.Element.Category != null && ste.Element.Category.Id != null
                            && this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                        {
                            selectAllowed = false;
                        }
                    }
                    // Example: with justEnds, a duct segment is dropped, while a duct terminal at
                    // the end of it is kept.
                    if (justEnds && ste != null && ste.Element != null)
                    {
                        if (ste.Element.Category != null && ste.Element.Category.Id != null
                            && !this.predefinedSystemEndCategories.Contains(ste.Element.Category.Id.IntegerValue))
                        {
                            selectAllowed = false;
                        }
                    }
                    // Parents are added before the children are visited, so the list follows the
                    // tree from the root down.
                    if (selectAllowed)
                    { newSelectedElementSet.Add(ste.Element); }
                }
                catch
                {
                }
            }
            // Childs is assumed to be non-null here, even though the checks above allow for a null
            // value.
            foreach (SystemTreeElement item in ste.Childs)
            {
                // Recursion depth equals the tree depth. Each child repeats the same filters and
                // the progress-bar check.
                SelectElementsFromBuildTreeInModel(item, ref newSelectedElementSet);
            }
        }

        /// <summary>
        /// Among connectors lying on the curve's end points (within 0.0001 model units), finds the
        /// one nearest the click point. If that one has no more than one reference, an end
        /// connector with more than one reference is preferred over it. Otherwise, if the nearest
        /// connector is unconnected, a connected end connector is preferred. The nearestConnector
        /// argument is returned unchanged when the element is not an MEPCurve, and it also takes
        /// precedence over the buffered candidate when it is already non-null. Returns null if
        /// anything throws.
        /// </summary>
        public static Connector GetNearestConnectorToReferenceGlobalPoint(Element eSystem, Reference r,
            Connector nearestConnector)
        {
            // Elements that are not MEPCurve skip the whole search and get the nearestConnector
            // argument back.
            if (eSystem is MEPCurve)
            {
                try
                {
                    MEPCurve mCurve = eSystem as MEPCurve;
                    // The curve is used only to find the two end points. The connectors themselves
                    // come from the connector manager.
                    Autodesk.Revit.DB.Curve curve = null;
                    if (mCurve.Location != null)
                    {
                        // A curve without a LocationCurve leaves curve null. The end-point tests
                        // then throw or fail depending on CurveUtils, and a throw ends in the
                        // catch, which returns null.
                        curve = (mCurve.Location as LocationCurve).Curve;
                    }
                    // A null connector manager leaves nearestConnector as passed in.
                    ConnectorManager connectorManager = mCurve.ConnectorManager;
                    // Starting at MaxValue means the first end connector found always becomes the
                    // first candidate.
                    double distance = double.MaxValue;
                    if (connectorManager != null)
                    {
                        Connector nearestConnectorBuffer = null;
                        // First pass: finds the end connector closest to the user's click point.
                        foreach (Connector item in connectorManager.Connectors)
                        {
                            // Only connectors at the curve ends are considered, which skips any
                            // connectors that sit partway along the curve.
                            if (item.Origin.DistanceTo(CurveUtils.GetEndPoint(curve, 0)) < 0.0001 || item.Origin.DistanceTo(CurveUtils.GetEndPoint(curve, 1)) < 0.0001)
                            {
                                // r.GlobalPoint is the point where the user clicked. That point
                                // decides which end is preferred.
                                double d = item.Origin.DistanceTo(r.GlobalPoint);
                                if (d < distance)
                                {
                                    distance = d;
                                    nearestConnectorBuffer = item;
                                }
                            }
                        }
                        // Example: the click is near end A, which has one reference, while end B
                        // has two. This branch is taken, and the loop below returns B.
                        if (nearestConnectorBuffer != null &&
                            (nearestConnectorBuffer.AllRefs == null ||
                            (nearestConnectorBuffer.AllRefs != null && nearestConnectorBuffer.AllRefs.Size == 0) ||
                            (nearestConnectorBuffer.AllRefs != null && nearestConnectorBuffer.AllRefs.Size == 1)
                            )
                            )
                        {
                            // Takes the first end connector in manager order that has more than
                            // one reference. The buffered candidate has at most one, so it never
                            // matches here.
                            foreach (Connector item in connectorManager.Connectors)
                            {
                                if (item.Origin.DistanceTo(CurveUtils.GetEndPoint(curve, 0)) < 0.0001 || item.Origin.DistanceTo(CurveUtils.GetEndPoint(curve, 1)) < 0.0001)
                                {
                                    // More than one reference means the end joins something
                                    // besides this curve, so the walk starts where the network
                                    // continues.
                                    if (item.AllRefs != null && item.AllRefs.Size > 1)
                                    {
                                        nearestConnector = item;
                                        break;
                                    }
                                }
                            }
                            // A non-null argument survives this branch only when no end connector
                            // has more than one reference. Otherwise the loop above has replaced
                            // it.
                            if (nearestConnector == null)
                            {
                                nearestConnector = nearestConnectorBuffer;
                            }
                        }
                        else
                        {
                            // Reached when the nearest end has more than one reference, or when no
                            // end connector was found at all.
                            if (nearestConnectorBuffer != null && nearestConnectorBuffer.IsConnected == false)
                            {
                                // An unconnected nearest end is replaced by the first connected
                                // end connector, if there is one.
                                foreach (Connector item in connectorManager.Connectors)
                                {
                                    if (item.Origin.DistanceTo(CurveUtils.GetEndPoint(curve, 0)) < 0.0001 || item.Origin.DistanceTo(CurveUtils.GetEndPoint(curve, 1)) < 0.0001)
                                    {
                                        if (item.IsConnected)
                                        {
                                            nearestConnector = item;
                                            break;
                                        }
                                    }
                                }
                                // If no end is connected, the nearest end is kept, unless a
                                // non-null argument is already present.
                                if (nearestConnector == null)
                                {
                                    nearestConnector = nearestConnectorBuffer;
                                }
                            }
                            else
                            {
                                // When no end connector was found, this assigns null and discards
                                // any connector that was passed in.
                                nearestConnector = nearestConnectorBuffer;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception, including one caused by a null curve, gives null rather than
                    // the argument, so the caller re-prompts.
                    return null;
                }
            }
            // For an MEPCurve this is the chosen connector. For any other element it is the
            // argument unchanged.
            return nearestConnector;
        }


        /// <summary>
        /// A plain nearest-connector search over all connectors with no preference for end points.
        /// Returns null for a non-MEPCurve element or when there are no connectors. Ties keep the
        /// first connector found, because the comparison is strict.
        /// </summary>
        public static Connector GetNearestConnectorToReferenceGlobalPoint(Element element, XYZ point)
        {
            // Stays null for elements that are not MEPCurve and for curves without connectors.
            Connector nearestConnector = null;
            if (element is MEPCurve)
            {
                try
                {
                    MEPCurve mCurve = element as MEPCurve;
                    ConnectorManager connectorManager = mCurve.ConnectorManager;
                    // MaxValue makes the first connector examined the first candidate.
                    double distance = double.MaxValue;
                    if (connectorManager != null)
                    {
                        foreach (Connector item in connectorManager.Connectors)
                        {
                            // Every connector is compared, including any that are not at the curve
                            // ends.
                            double d = item.Origin.DistanceTo(point);
                            if (d < distance)
                            {
                                distance = d;
                                // Because the comparison is strict, a later connector at the same
                                // distance does not replace this one.
                                nearestConnector = item;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception gives null, not a partly searched result.
                    return null;
                }
            }
            // The connector nearest the given point, or null.
            return nearestConnector;
        }
    }
}
