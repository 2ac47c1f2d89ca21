/*
 * Builds the roof split tools' floating menu and the commands behind its entries. cSplitTools
 * gives its base a factory that shows the menu from CreateMenu, and every entry but Split Settings
 * goes through Add, which opens one transaction per click and keeps or drops it by the tool's
 * bool. The tools pick roofs or layout lines, rebuild a HostSplitM for the picked roof from the
 * roof and curve schemas, change its split and write its host info back through Save. EditCurve
 * and the EditSide, EditMainPanel and EditPanel wrappers share that pick, rebuild, edit and save
 * order. They differ only in the pick filter and in how the side or panel is found from guids on
 * the picked lines.
 */
using System;
using System.Linq;
using Ac.Mui;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Providers;
using BelveTra.SplitExtentions.Persistance.Providers.RoofHost;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.SplitExtentions.Providers;
using BelveTra.SplitExtentions.Selection;
using BelveTra.SplitExtentions.Utilities;
using BelveTra.SplitExtentions.View.ProfileSplitSettings;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Commands
{
    /// <summary>
    /// The split tools' menu, shown as the framing add-in shows a command provider.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cSplitTools : StartCommand
    {
        public cSplitTools() : base(a => new MainAndCopiesShowManager().ShowFloatingMenu(a, SplitTools.CreateMenu(), Localization.GetString("cSplitTools", "Split Tools")))
        {
        }
    }

    /// <summary>
    /// The roof split tools, registered on the split menu through AddToolCommandAction. The menu runs
    /// them outside a command, so each tool changes the model in a transaction of its own, rolled back
    /// when the tool does nothing.
    /// </summary>
    public static class SplitTools
    {
        /// <summary>
        /// Both schemas are expression-bodied, so every read calls its Create method again when a
        /// tool runs, instead of keeping one instance from type load.
        /// </summary>
        private static HostInfoPersistanceSchema RoofData => HostInfoPersistanceSchema.CreateRoofSplitHostDataSchema();
        private static LayoutCurvePersistanceSchema CurveData => LayoutCurvePersistanceSchema.CreatePanelingLayoutCurveDataSchema();

        public static SplitMenuCommandProvider CreateMenu()
        {
            var menu = new SplitMenuCommandProvider();
            // Only Result.Succeeded counts as done, so a Cancelled or Failed split leaves the
            // transaction to be rolled back.
            Add(menu, "cRoofToPanelsTop", "Roof to Panels (Top Layer)", d => RoofToPanelsSplit.Split(d, LayerType.Top) == Result.Succeeded);
            Add(menu, "cRoofToPanelsBottom", "Roof to Panels (Bottom Layer)", d => RoofToPanelsSplit.Split(d, LayerType.Bottom) == Result.Succeeded);
            Add(menu, "cSplitRoof", "Split Roof", SplitRoof);
            // Split Settings skips Add and so runs without a transaction; ShowSplitSettings hands
            // the menu its Result directly.
            menu.AddToolCommandAction(ShowSplitSettings, "cSplitSettings", Localization.GetString("cSplitSettings", "Split Settings"), Localization.GetString("cSplitSettings", "Split Settings"));
            Add(menu, "cModifySplit", "Modify Split", d => EditSide(d, (roof, side) => roof.ModifySplit(side, new RoofSplitSettingFactory(d).Provide())));
            Add(menu, "cModifyRoofSidePanelsLayout", "Modify Panel Layout", d => EditMainPanel(d, (roof, panel) => roof.ModifySplitForMainPanel(
                PanelWindowVisibility.CreateDefaultPanelWindowVisibilityForRoofSplit(), panel, new PanelLayoutSplitSettingsProvider(d, new RoofDefaultPanelLayoutSplitSettingsProvider(d)))));
            // Split Panel splits between the two picked lines; Split Panel to Panels asks for the
            // same two picks but splits the whole panel by spacing.
            Add(menu, "cSplitPanel", "Split Panel", d => EditPanel(d, (roof, first, second, panel) => roof.SplitPanelByFirstToSecond(first, second, new RoofSplitSettingFactory(d).Provide(), panel)));
            Add(menu, "cSplitPanelToPanels", "Split Panel to Panels", d => EditPanel(d, (roof, first, second, panel) => roof.SplitPanelToPanels(new RoofSplitSettingFactory(d).Provide(), panel, SplitBy.Spacing)));
            Add(menu, "cJoinPanels", "Join Panels", d => EditCurve(d, new ProfileLayoutCurveSelectionFilterForJoin(CurveData), (roof, curve) => roof.JoinPanelsByEdge(curve)));
            Add(menu, "cAlignSplits", "Align Splits", AlignSplits);
            // Both layout deletes return void, so the lambda reports true for every roof and the
            // transaction commits whenever at least one roof was picked.
            Add(menu, "cDeleteRoofLayout", "Delete Layout", d => EditRoofs(d, roof => { roof.DeleteLayout(true); return true; }));
            Add(menu, "cDeleteRoofLayoutWithoutPanels", "Delete Layout without Panels", d => EditRoofs(d, roof => { roof.DeleteLayoutWithoutPanelsOnly(); return true; }));
            // Here the delete's own bool decides, so the change is kept only if it returns true
            // for at least one roof.
            Add(menu, "cDeleteCreatedPanels", "Delete Panels", d => EditRoofs(d, roof => roof.DeleteCreatedPanels()));
            // Delete Side Panels calls HostSplitM directly with both schemas and the roof
            // category, so neither the Edit helpers nor Save run around it.
            Add(menu, "cDeleteSidePanels", "Delete Side Panels", d => HostSplitM.DeleteSideCreatedPanelsBySelectedPanel(d, RoofData, CurveData, BuiltInCategory.OST_Roofs));
            Add(menu, "cDeleteSideLayout", "Delete Side Layout", d => EditSide(d, (roof, side) => roof.DeleteLayoutFromSide(side, true)));
            Add(menu, "cDeleteMainPanelLayout", "Delete Region Layout", d => EditMainPanel(d, (roof, panel) => roof.DeleteLayoutFromMainPanel(panel, true)));
            return menu;
        }

        private static void Add(SplitMenuCommandProvider menu, string name, string displayName, Func<DocumentContainer, bool> tool)
        {
            // The caption is localized once, when the menu is built, and serves as the transaction
            // name and both menu texts.
            string caption = Localization.GetString(name, displayName);
            menu.AddToolCommandAction(a =>
            {
                var docH = new DocumentContainer(a);
                docH.StartTransaction(caption);
                bool done = false;
                try
                {
                    done = tool(docH);
                }
                finally
                {
                    // finally runs even when the tool throws; done is then still false, so the
                    // transaction is rolled back and the exception travels on to the menu.
                    docH.CommitTransaction(!done);
                }
                // A cancelled pick also ends as Failed, since the tools only return a bool.
                return done ? Result.Succeeded : Result.Failed;
            }, name, caption, caption);
        }

        /// <summary>
        /// Splits the selected roofs by the saved settings: by regions where the settings split by
        /// ridges or openings, as a modified split does, else into panels.
        /// </summary>
        private static bool SplitRoof(DocumentContainer docH)
        {
            // A null or empty result ends the tool before any settings are read.
            var roofs = HostSplitMUtils.GetOrPromptToSelectRoof(docH, RoofData, CurveData, LayerType.Top);
            if (CollectionUtils.IsNullOrEmptyIList(roofs))
                return false;
            var settings = new RoofSplitSettingFactory(docH).Provide();
            // For example, SplitByTopRidges alone gives SplitType.Regions; with all three flags
            // off every side is split into panels.
            bool regions = settings.MainSplit.SplitByBottomRidges || settings.MainSplit.SplitByTopRidges || settings.MainSplit.SplitByElementsConfig.SplitByOpenings;
            foreach (HostSplitM roof in roofs)
            {
                // Each roof is saved inside the loop, but all roofs share the one transaction Add
                // opened, so an exception on a later roof rolls the earlier ones back too.
                roof.SplitSides(settings, regions ? SplitType.Regions : SplitType.Panels);
                roof.ConnectSameModelLinesToOneBetweenAllSides();
                Save(roof);
            }
            return true;
        }

        // The window opens in a method of its own: a method that names a WPF window cannot start
        // where WPF is missing.
        private static Result ShowSplitSettings(UIApplication uiApp)
        {
            var docH = new DocumentContainer(uiApp);
            var settings = new RoofSplitSettingFactory(docH).Provide();
            var window = new ProfileSplitSettingWindow(docH, settings.MainSplit, PanelWindowVisibility.CreateDefaultPanelWindowVisibilityForRoofSplit(),
                new PanelLayoutSplitSettingsProvider(docH, new RoofDefaultPanelLayoutSplitSettingsProvider(docH)));
            // ShowDialog returns bool?, so both false and null count as Cancelled.
            return window.ShowDialog() == true ? Result.Succeeded : Result.Cancelled;
        }

        private static bool AlignSplits(DocumentContainer docH)
        {
            return EditCurve(docH, new ProfileLayoutCurveSelectionFilterForAllign(CurveData), (roof, curve) =>
            {
                var filter = new LocationLineBasedElementSelectionFilter();
                Element first = docH.UiDoc.PromptUserToSelectInModel(ObjectType.Element, filter, Localization.GetString("messageSelectFirstElementToAlign", "Please select first element to align to"));
                // The second element is optional: without it the splits align to the first only.
                Element second = first == null ? null : docH.UiDoc.PromptUserToSelectInModel(ObjectType.Element, filter, Localization.GetString("messageSelectSecondElementToAlign", "Please select second element to align to"));
                // A cancelled first pick skips AlignSplits, so the tool fails and nothing is
                // saved.
                return first != null && roof.AlignSplits(curve, first, second, new LayoutSplitOptions());
            });
        }

        /// <summary>
        /// The picked split roofs; the deletes keep their saved split themselves.
        /// </summary>
        private static bool EditRoofs(DocumentContainer docH, Func<HostSplitM, bool> edit)
        {
            var roofs = HostSplitMUtils.GetSelectedRoofs(docH);
            // ToList forces edit on every roof; Any on the lazy Select alone would stop at the
            // first roof returning true and leave the rest unedited.
            return roofs != null && roofs.Select(edit).ToList().Any(x => x);
        }

        /// <summary>
        /// A picked layout line and the split roof it lies on, read back with its saved split.
        /// </summary>
        private static bool EditCurve(DocumentContainer docH, ISelectionFilter filter, Func<HostSplitM, LayoutCurve, bool> edit)
        {
            LayoutCurve curve = LayoutCurveSelectionManager.GetLayoutCurve(docH.Doc, CurveData, filter, Localization.GetString("messageSelectLayoutCurve", "Please select layout curve"));
            HostSplitM roof = curve == null ? null : SplitRoofOf(docH, curve);
            // A missing line, a host that is not a HostObject, or a roof without saved split info
            // ends here before edit runs; Save follows only an edit that returned true.
            if (roof?.HostInfoPersistance == null || !edit(roof, curve))
                return false;
            Save(roof);
            return true;
        }

        private static bool EditSide(DocumentContainer docH, Func<HostSplitM, HostSide, bool> edit)
        {
            return EditCurve(docH, new ProfileLayoutCurveSelectionFilterForSingleSide(CurveData), (roof, curve) =>
            {
                // Only the first side guid on the line is matched, so a line listing several sides
                // resolves to the first one it lists.
                HostSide side = roof.HostInfoPersistance.HostSides.Find(x => x.Guid == curve.HostSideGuids.FirstOrDefault());
                return side != null && edit(roof, side);
            });
        }

        private static bool EditMainPanel(DocumentContainer docH, Func<HostSplitM, MainPanel, bool> edit)
        {
            return EditCurve(docH, new ProfileLayoutCurveSelectionFilterForRegionModify(CurveData), (roof, curve) =>
            {
                // Main panels of all sides are searched together for the first main panel guid the
                // line carries.
                MainPanel panel = roof.HostInfoPersistance.HostSides.SelectMany(x => x.MainPanels).FirstOrDefault(x => x.GUID == curve.MainPanelGuids.FirstOrDefault());
                return panel != null && edit(roof, panel);
            });
        }

        /// <summary>
        /// The panel that two picked layout lines bound.
        /// </summary>
        private static bool EditPanel(DocumentContainer docH, Func<HostSplitM, LayoutCurve, LayoutCurve, SidePanel, bool> edit)
        {
            LayoutCurve first = null, second = null;
            // Both lines come back through ref; a false result ends the tool before the model is
            // touched.
            if (!LayoutCurveSelectionManager.GetOrSelectTwoLayoutCurvesFromSamePanel(docH.UiDoc, CurveData, ref first, ref second))
                return false;
            HostSplitM roof = SplitRoofOf(docH, first);
            // The roof is rebuilt from the first line only; the wanted side panel is the one whose
            // GUID both lines carry, and a null roof or no shared panel fails the tool.
            SidePanel panel = roof?.HostInfoPersistance?.HostSides.SelectMany(x => x.SidePanels)
                .FirstOrDefault(x => first.SidePanelGuids.Contains(x.GUID) && second.SidePanelGuids.Contains(x.GUID));
            if (panel == null || !edit(roof, first, second, panel))
                return false;
            Save(roof);
            return true;
        }

        private static HostSplitM SplitRoofOf(DocumentContainer docH, LayoutCurve curve)
        {
            Transform t = null;
            // GetElement fills t by ref alongside the element, and t goes with the host into
            // HostSplitM.Create; an element that is not a HostObject gives null.
            var host = docH.GetElement(curve.HostGuid, ref t) as HostObject;
            return host == null ? null : HostSplitM.Create(docH, host, null, RoofData, CurveData, t);
        }

        private static void Save(HostSplitM roof)
        {
            // The info is stored under the host element's UniqueId and layer, in the roof's own
            // document, with the curve schema the roof was built with.
            roof.HostInfoPersistance.SaveInfo(roof.DocH.Doc, roof.HostModel.HostElement.UniqueId, roof.HostModel.Layer, roof.CurvePersistanceSchema);
        }
    }
}
