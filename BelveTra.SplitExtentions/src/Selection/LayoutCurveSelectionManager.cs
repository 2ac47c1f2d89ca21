/*
 * Collects layout curves for Revit panel and region split commands, either from the user's current
 * selection or by prompting for picks. Every prompt goes through GetLayoutCurve, which turns a
 * picked element into a LayoutCurve using the persistence schema and attaches the element to it.
 * The pair methods first try the preselection. If it does not fit, they clear it and prompt in a
 * loop until the user picks a matching pair or cancels. Two curves match when their side panel or
 * main panel Guid lists overlap. The class keeps no state, so results come back through ref
 * parameters or the return value, and false or null means the command should stop.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities;

namespace BelveTra.SplitExtentions.Selection
{
    /// <summary>
    /// All methods are static and share nothing, so they can be called in any order and need no
    /// instance.
    /// </summary>
    public class LayoutCurveSelectionManager
    {
        /// <summary>
        /// Returns null when the user cancels, when the element has no layout data, or when any
        /// exception occurs, so callers treat null as an abort.
        /// </summary>
        public static LayoutCurve GetLayoutCurve(Document doc, LayoutCurvePersistanceSchema dataSchema, ISelectionFilter selectionFilter, string promtMessage)
        {
            try
            {
                // The filter limits which elements the prompt accepts, so the lookup below only
                // sees elements of the kind the caller asked for.
                Element element = SelectionUtils.GetElementFromSelectionOrPrompt(doc, selectionFilter, promtMessage, false);
                if (element != null)
                {
                    // The lookup reads the layout data stored through the schema, and a null
                    // result means the element carries none.
                    LayoutCurve layoutCurve = LayoutCurve.GetLayoutCurveInfoFromElement(element, dataSchema);
                    if (layoutCurve != null)
                    {
                        // Keeps the picked element on the result so callers can reach the model
                        // curve.
                        layoutCurve.ModelCurve = element;
                        return layoutCurve;
                    }
                }
            }
            catch 
            { 
            }

            // Reached on cancel, on a null element, on missing layout data, or after any exception
            // from the selection helper or the lookup is swallowed by the empty catch.
            return null;
        }

        /// <summary>
        /// Fills the two ref outputs only when true is returned. A preselection is used only if it
        /// holds exactly two curves that share a side panel.
        /// </summary>
        public static bool GetOrSelectTwoLayoutCurvesFromSamePanel(UIDocument uiDoc, LayoutCurvePersistanceSchema dataSchema, ref LayoutCurve splitLayoutCurve, ref LayoutCurve splitLayoutCurve1)
        {
            // The preselection is read through the same filter type the prompts below use, so only
            // elements that would pass a pick are counted.
            var elements = SelectionUtils.GetElementsFromSelection(uiDoc, new ProfileLayoutCurveSelectionFilterForSplit(dataSchema));
            // The null or empty guard runs before Count is read, and anything other than exactly
            // two elements skips to clearing and prompting. For example, three preselected curves
            // are never used.
            if (!CollectionUtils.IsNullOrEmptyIList(elements) && elements.Count == 2)
            {
                // Either lookup may return null, and that is checked before the Guid lists are
                // used.
                var layoutCurve = LayoutCurve.GetLayoutCurveInfoFromElement(elements[0], dataSchema);
                var layoutCurve1 = LayoutCurve.GetLayoutCurveInfoFromElement(elements[1], dataSchema);

                // Two curves belong to the same panel when their SidePanelGuids lists have at
                // least one Guid in common.
                if (layoutCurve != null && layoutCurve1 != null &&
                    layoutCurve.SidePanelGuids.Any(x => layoutCurve1.SidePanelGuids.Any(y => y == x)))
                {
                    // Here the raw elements are stored, as GetLayoutCurve does.
                    layoutCurve.ModelCurve = elements[0];
                    layoutCurve1.ModelCurve = elements[1];

                    splitLayoutCurve = layoutCurve;
                    splitLayoutCurve1 = layoutCurve1;

                    return true;
                }
            }

            // This also runs when exactly two elements were preselected but one had no layout data
            // or they share no panel.
            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                // An unusable preselection is cleared so that it does not feed into the prompts
                // that follow.
                SelectionUtils.ClearSelection(uiDoc);
            }

            // One filter instance serves both prompts and every retry.
            var filter = new ProfileLayoutCurveSelectionFilterForSplit(dataSchema);
            bool iterate = true;
            // The loop repeats only when the user chooses Retry after picking curves from
            // different panels. Cancelling a pick or the dialog returns false.
            while (iterate)
            {
                // The second prompt is only shown after the first pick succeeds, and a cancel at
                // either prompt ends the method without touching the ref outputs.
                var lc = GetLayoutCurve(uiDoc.Document, dataSchema, filter, Localization.GetString("messageSelectLayoutCurveFirsForPanelSplit", "Please select first layout curve in panel."));
                if (lc != null)
                {
                    var lc1 = GetLayoutCurve(uiDoc.Document, dataSchema, filter, Localization.GetString("messageSelectLayoutCurveSecondForPanelSplit", "Please select second layout curve in same panel."));
                    
                    if (lc1 != null)
                    {
                        // The nested Any compares every Guid of one list with every Guid of the
                        // other. For example, {A, B} and {B, C} match on B, while an empty list on
                        // either side never matches and leads to the dialog.
                        if (lc.SidePanelGuids.Any(x => lc1.SidePanelGuids.Any(y => y == x)))
                        {
                            splitLayoutCurve = lc;
                            splitLayoutCurve1 = lc1;
                            iterate = false;

                            return true;
                        }
                        else
                        {
                            // The WinForms dialog is modal and offers only Retry and Cancel, so
                            // its result decides between another loop pass and returning false.
                            var result = MessageBox.Show(
                                Localization.GetString("messageDefineDifferentPanelsPleaseReselect", "Selected layout lines belong to different Regions/Panels.\nPlease select two layout lines which belong to one Region/Panel.\nDo you want to select again?"),
                                Localization.GetString("cSplitPanel", "Split Panel"),
                                MessageBoxButtons.RetryCancel,
                                MessageBoxIcon.Information);

                            // The empty Retry branch lets the loop run again, and both curves are
                            // picked anew while the rejected pair is discarded.
                            if (result == DialogResult.Retry)
                            { }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Same flow as the panel version, except that the curves must share a Guid in
        /// MainPanelGuids, which marks a shared region.
        /// </summary>
        public static bool GetOrSelectTwoRegionLayoutCurvesFromRegion(UIDocument uiDoc, LayoutCurvePersistanceSchema dataSchema, ref LayoutCurve splitLayoutCurve, ref LayoutCurve splitLayoutCurve1)
        {
            // The region filter replaces the profile filter, and the rest of the preselection
            // check mirrors the panel version.
            var elements = SelectionUtils.GetElementsFromSelection(uiDoc, new RegionLayoutCurveSelectionFilterForSplit(dataSchema));
            if (!CollectionUtils.IsNullOrEmptyIList(elements) && elements.Count == 2)
            {
                var layoutCurve = LayoutCurve.GetLayoutCurveInfoFromElement(elements[0], dataSchema);
                var layoutCurve1 = LayoutCurve.GetLayoutCurveInfoFromElement(elements[1], dataSchema);

                // Matching uses MainPanelGuids here, so two curves that share only a side panel
                // Guid are rejected.
                if (layoutCurve != null && layoutCurve1 != null &&
                    layoutCurve.MainPanelGuids.Any(x => layoutCurve1.MainPanelGuids.Any(y => y == x)))
                {
                    layoutCurve.ModelCurve = elements[0];
                    layoutCurve1.ModelCurve = elements[1];

                    splitLayoutCurve = layoutCurve;
                    splitLayoutCurve1 = layoutCurve1;

                    return true;
                }
            }

            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                // A rejected or partial preselection is cleared before prompting, as in the panel
                // version.
                SelectionUtils.ClearSelection(uiDoc);
            }

            var filter = new RegionLayoutCurveSelectionFilterForSplit(dataSchema);
            bool iterate = true;
            while (iterate)
            {
                // GetLayoutCurve has already attached the picked element to each curve, so nothing
                // more is set on the loop results.
                var lc = GetLayoutCurve(uiDoc.Document, dataSchema, filter, Localization.GetString("messageSelectRegionLayoutCurveFirsForPanelSplit", "Please select first layout curve in region"));
                if (lc != null)
                {
                    var lc1 = GetLayoutCurve(uiDoc.Document, dataSchema, filter, Localization.GetString("messageSelectRegionLayoutCurveSecondForPanelSplit", "Please select second layout curve in same region"));

                    if (lc1 != null)
                    {
                        // An empty MainPanelGuids list on either curve never matches and always
                        // leads to the dialog.
                        if (lc.MainPanelGuids.Any(x => lc1.MainPanelGuids.Any(y => y == x)))
                        {
                            splitLayoutCurve = lc;
                            splitLayoutCurve1 = lc1;
                            iterate = false;

                            return true;
                        }
                        else
                        {
                            var result = MessageBox.Show(
                                Localization.GetString("messageDefineDifferentRegionsPanelsPleaseReselect", "Selected layout lines belong to different Regions/Panels.\nPlease select two layout lines which belong to one Region/Panel.\nDo you want to select again?"),
                                Localization.GetString("cSplitPanel", "Split Panel"),
                                MessageBoxButtons.RetryCancel,
                                MessageBoxIcon.Information);

                            // Retry re-prompts for both curves and Cancel returns false with the
                            // ref outputs untouched.
                            if (result == DialogResult.Retry)
                            { }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Always starts with an empty selection and prompts. Only the first pick is filtered by
        /// split direction, while the second accepts any split layout curve.
        /// </summary>
        public static bool SelectTwoLayoutCurvesFromSamePanelForLayoutByDirection(UIDocument uiDoc, LayoutCurvePersistanceSchema dataSchema, ref LayoutCurve splitLayoutCurve, ref LayoutCurve splitLayoutCurve1, SplitDirection splitDirection = SplitDirection.Vertical)
        {
            // Clearing first means any existing selection is ignored and never used as input,
            // unlike the other pair methods.
            SelectionUtils.ClearSelection(uiDoc);

            bool iterate = true;
            while (iterate)
            {
                // A new direction filter is built on each pass, and splitDirection defaults to
                // Vertical when the caller omits it.
                var lc = GetLayoutCurve(uiDoc.Document, dataSchema, new ProfileLayoutCurveSelectionFilterForDirectionFrom(dataSchema, splitDirection), Localization.GetString("messageSelectLayoutCurveFirsForPanelSplit", "Please select first layout curve in panel"));
                if (lc != null)
                {
                    // The second pick uses the plain split filter, so its direction is not
                    // checked.
                    var lc1 = GetLayoutCurve(uiDoc.Document, dataSchema, new ProfileLayoutCurveSelectionFilterForSplit(dataSchema), Localization.GetString("messageSelectLayoutCurveSecondForPanelSplit", "Please select second layout curve in same panel"));
                    if (lc1 != null)
                    {
                        // Only the side panel overlap is checked, so the two picks may differ in
                        // direction as long as they share a panel Guid.
                        if (lc.SidePanelGuids.Any(x => lc1.SidePanelGuids.Any(y => y == x)))
                        {
                            splitLayoutCurve = lc;
                            splitLayoutCurve1 = lc1;
                            iterate = false;

                            return true;
                        }
                        else
                        {
                            var result = MessageBox.Show(
                                Localization.GetString("messageDefineDifferentPanelsPleaseReselect", "Selected layout lines belong to different Regions/Panels.\nPlease select two layout lines which belong to one Region/Panel.\nDo you want to select again?"),
                                Localization.GetString("cSplitPanel", "Split Panel"),
                                MessageBoxButtons.RetryCancel,
                                MessageBoxIcon.Information);

                            // Retry starts over with the direction-filtered first pick.
                            if (result == DialogResult.Retry)
                            { }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// A preselection is used only if it holds exactly one matching curve. Otherwise the
        /// selection is cleared and the user is prompted once.
        /// </summary>
        public static LayoutCurve GetOrSelectPanelLayoutCurveFromRegion(UIDocument uiDoc, LayoutCurvePersistanceSchema dataSchema)
        {
            // This uses the region filter meant for panel curves, not the one used for region
            // pairs.
            var profileElements = SelectionUtils.GetElementsFromSelection(uiDoc, new RegionLayoutCurveSelectionFilterForPanel(dataSchema));
            // Exactly one element is required, so a preselection of two curves is cleared and the
            // user is prompted.
            if (!CollectionUtils.IsNullOrEmptyIList(profileElements) && profileElements.Count == 1)
            {
                var lc = LayoutCurve.GetLayoutCurveInfoFromElement(profileElements[0], dataSchema);
                // When the single element has no layout data, control falls through, the selection
                // is cleared and the user is prompted.
                if (lc != null)
                {
                    lc.ModelCurve = profileElements[0];
                    return lc;
                }
            }

            if (!CollectionUtils.IsNullOrEmptyIList(profileElements))
            {
                SelectionUtils.ClearSelection(uiDoc);
            }

            // The result is passed straight through, so a cancel or a pick without layout data
            // yields null, and a successful pick already has its element attached.
            return GetLayoutCurve(uiDoc.Document, dataSchema, new RegionLayoutCurveSelectionFilterForPanel(dataSchema), Localization.GetString("messageSelectPanelLayoutCurve", "Please select layout curve in region"));
        }
    }
}
