/*
 * Declares the element tools' Revit external commands, each a subclass of StartCommand that hands
 * one start function to the base constructor. Revit creates the command and calls Execute, which
 * runs that function through LicencingManager.LaunchProtectedTool and returns the function's
 * Result. ElementTools holds what several starts share: a transaction wrapper for tools that
 * change the model, the library path, the Modify elements hub controller and the library's
 * parameter definitions. The two network licence commands implement IExternalCommand directly and
 * call LicencingManager themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.BID.AnalyzeQuantities;
using BelveTra.Revit.Extentions.BID.Controllers;
using BelveTra.Revit.Extentions.BIDGUI.Forms;
using BelveTra.Revit.Extentions.Calculate.Areas;
using BelveTra.Revit.Extentions.CommandExecuteExtentions;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers.ModifyModlessFormControls;
using BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Forms.Moddles;
using BelveTra.Revit.Extentions.Forms.SharedParameterCreationManager;
using BelveTra.Revit.Extentions.IFC;
using BelveTra.Revit.Extentions.InsertElements.HiddenGroup;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid;
using BelveTra.Revit.Extentions.Licencing;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using ParameterDefinitions = BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions.ParameterDefinitions;

namespace BelveTra.Revit.Extentions.Commands
{
    /// <summary>
    /// The element tools' commands (BelveTra.Revit.Extentions.addin): each runs its tool only
    /// through the licence gate of the product's protected tools; refused, the tool does not run and the
    /// command fails.
    /// </summary>
    public abstract class StartCommand : IExternalCommand
    {
        /// <summary>
        /// Set once in the constructor; it receives the Revit application and gives the Result that
        /// Execute returns.
        /// </summary>
        private readonly Func<UIApplication, Result> _start;

        protected StartCommand(Func<UIApplication, Result> start)
        {
            _start = start;
        }

        /// <summary>
        /// For tools that return nothing: once the call returns, the command reports Succeeded.
        /// </summary>
        protected StartCommand(Action<UIApplication> start) : this(a => { start(a); return Result.Succeeded; })
        {
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The closure below overwrites this local; if LaunchProtectedTool never calls it,
            // Failed is what Execute returns.
            Result result = Result.Failed;
            // commandData.Application is read inside the closure, so it is read only when the gate
            // actually calls it.
            LicencingManager.LaunchProtectedTool(() => result = _start(commandData.Application));
            return result;
        }
    }

    /// <summary>
    /// What the element tools' starts share: a tool that changes the model and opens no transaction of its
    /// own runs in one (010's CommandExecutorWithTransaction), kept only when the tool succeeds; the library
    /// is read where the component stored it.
    /// </summary>
    internal static class ElementTools
    {
        /// <summary>
        /// The tool's Result is captured from inside the executor's delegate; the document the
        /// delegate receives is not used.
        /// </summary>
        public static Result InTransaction(UIApplication a, Func<Result> tool)
        {
            // Cancelled is returned if the executor never calls the delegate.
            Result result = Result.Cancelled;
            new CommandExecutorWithTransaction(d => result = tool()).Execute(a.ActiveUIDocument);
            return result;
        }

        /// <summary>
        /// Void tools are reported as Succeeded whenever they return.
        /// </summary>
        public static Result InTransaction(UIApplication a, Action tool) => InTransaction(a, () => { tool(); return Result.Succeeded; });

        /// <summary>
        /// Computed on every access rather than stored, so each command reads the path at the time
        /// it runs.
        /// </summary>
        public static string Library => ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial();

        /// <summary>The Modify elements hub's controller with its sort mark, Uniformat and CCS items.</summary>
        public static Modify2CommonCommandsCntroller HubController() => new Modify2CommonCommandsCntroller { initSortMark = true, createClassificationMenu = true, createClassificationMenuCuneco = true };

        /// <summary>The library's parameter definitions and its shared parameter file.</summary>
        public static ParameterDefinitions LibraryParameterDefinitions(UIApplication a) => ParameterDefinitions.DeserializeXml(a, Library, "iModelParameters.xml", "T4R_SharedParameters.txt");
    }

    /// <summary>
    /// Manual mode applies to every command here: Revit opens no transaction around Execute. A tool
    /// that edits the model must open its own or go through ElementTools.InTransaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cModifyElements : StartCommand
    {
        /// <summary>
        /// Each run builds a new hub controller, so no menu state carries over between runs. The
        /// modeless command differs only in the Runner method it calls.
        /// </summary>
        public cModifyElements() : base(a => new Runner(a, "Modify elements").ModifyElementsModal(ElementTools.HubController(), ElementTools.Library)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cModifyElementsModeless : StartCommand
    {
        public cModifyElementsModeless() : base(a => new Runner(a, "Modify elements").ModifyElementsModless(ElementTools.HubController(), ElementTools.Library)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cModifyElementsBIMView : StartCommand
    {
        /// <summary>
        /// The category passed is that of the first selected element that has one, with its id
        /// value cast to BuiltInCategory. With nothing selected, or no element that has a category,
        /// BuiltInCategory.INVALID is passed.
        /// </summary>
        public cModifyElementsBIMView() : base(a => new Runner(a, "BIM view").ModifyElementsModlessBIMView(new Modless_MulticonfigurationController("BID_MEMC02"), new Modify2BidCntroller(), ElementTools.Library,
            (BuiltInCategory)(SelectionUtils.GetSelectionElements(a.ActiveUIDocument).FirstOrDefault(e => e.Category != null)?.Category.Id.IntegerValue ?? (int)BuiltInCategory.INVALID), true)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cBidData : StartCommand
    {
        public cBidData() : base(a =>
        {
            // The dialog type is set in the initializer, so it is in place before InitBidDataForm
            // and ShowBidData run.
            var manager = new BidDataShowManger(a) { FormDialogType = BelveTra.Global.FormDialogType.ModlessForm };
            // The second argument is true when anything is selected. If InitBidDataForm returns
            // false, the form is not shown and the command gives Cancelled.
            return manager.InitBidDataForm(ElementTools.Library, a.ActiveUIDocument.Selection.GetElementIds().Count > 0) ? manager.ShowBidData() : Result.Cancelled;
        }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cFilterElements : StartCommand { public cFilterElements() : base(a => ElementsFilter.ElementsFilter.FilterElements(a)) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUpdateAreas : StartCommand { public cUpdateAreas() : base(a => ElementTools.InTransaction(a, () => new AreasCalculator(a, "Update areas").CommandUpdateArea())) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUpdateFloorElevations : StartCommand { public cUpdateFloorElevations() : base(a => ElementTools.InTransaction(a, () => new AreasCalculator(a, "Update floor elevations").CommandUpdateFloorElevations())) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAreasConfiguration : StartCommand { public cAreasConfiguration() : base(a => new AreasCalculator(a, "Areas rules").Configuration()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cCreateParameters4BuildingEnergy : StartCommand
    {
        /// <summary>
        /// If the library's definitions come back null, ?. skips the call, nothing is created and
        /// the wrapper still reports Succeeded.
        /// </summary>
        public cCreateParameters4BuildingEnergy() : base(a => ElementTools.InTransaction(a, () => ElementTools.LibraryParameterDefinitions(a)?.CreateParameters4BuildingEnergy(a))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCreateParametersFromXml : StartCommand
    {
        public cCreateParametersFromXml() : base(a => ElementTools.InTransaction(a, () => ElementTools.LibraryParameterDefinitions(a)?.CreateParametersFromXml(a))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCreateParametersFromTxt : StartCommand
    {
        public cCreateParametersFromTxt() : base(a => ElementTools.InTransaction(a, () => ElementTools.LibraryParameterDefinitions(a)?.CreateParametersFromTxt(a, true))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cSystemElementsWalker : StartCommand
    {
        /// <summary>
        /// Only DialogResult.OK counts as Succeeded; any other result from the walker gives
        /// Cancelled.
        /// </summary>
        public cSystemElementsWalker() : base(a => new MEP.SystemElementsWalker.SystemElementsWalkerManager(false, a).ShowSelectedElementsSystem(a, "System Element Walker") == DialogResult.OK ? Result.Succeeded : Result.Cancelled) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCompleteSystemElementsWalker : StartCommand
    {
        /// <summary>
        /// Same as cSystemElementsWalker, but with the manager from the
        /// CompleteSystemElementsWalker namespace.
        /// </summary>
        public cCompleteSystemElementsWalker() : base(a => new MEP.CompleteSystemElementsWalker.SystemElementsWalkerManager(false, a).ShowSelectedElementsSystem(a, "System Element Walker") == DialogResult.OK ? Result.Succeeded : Result.Cancelled) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cSystemTree : StartCommand
    {
        /// <summary>
        /// The tree views use that same manager; only a return of DialogResult.OK gives Succeeded.
        /// </summary>
        public cSystemTree() : base(a => new MEP.CompleteSystemElementsWalker.SystemElementsWalkerManager(false, a).ShowFormWithJustTreeModless() == DialogResult.OK ? Result.Succeeded : Result.Cancelled) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cRangePipeTree : StartCommand
    {
        public cRangePipeTree() : base(a => new MEP.CompleteSystemElementsWalker.SystemElementsWalkerManager(false, a).ShowFormWithJustTreeModlessForRangePipe() == DialogResult.OK ? Result.Succeeded : Result.Cancelled) { }
    }

    /// <summary>
    /// Returns whatever ShowFamilyBrowser returns, unlike the browsers that compare a DialogResult.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cFamilyBrowser : StartCommand { public cFamilyBrowser() : base(a => ModlessProjectBrowserManager.ShowFamilyBrowser(a)) { } }

    [Transaction(TransactionMode.Manual)]
    public class cElementTypeBrowser : StartCommand { public cElementTypeBrowser() : base(a => new ModlessElementTypeBrowserManager(a).ShowModlesProjecBrowser()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUniversalTypeBrowser : StartCommand
    {
        // The browser groups the types of each family under what the grouping gives for the family's name (it
        // has no default); without a custom grouping that is the family's name itself.
        public cUniversalTypeBrowser() : base(a => new Forms.Moddles.UniversalBrowser2.ModlessProjectBrowserManager(a) { getCustomGroupingFieldFromTypeName = name => name }
            .ShowModlesProjecBrowser(familyIdHash: new HashSet<ElementId>(new FilteredElementCollector(a.ActiveUIDocument.Document).OfClass(typeof(FamilySymbol)).ToElementIds()))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cWindowAssemblyBrowser : StartCommand
    {
        public cWindowAssemblyBrowser() : base(a =>
        {
            var form = new CategoryBrowserFormAssemblyForm();
            // Limits the browser to the Windows category, the only id in the set.
            form.Initialize(a, new HashSet<ElementId> { new ElementId(BuiltInCategory.OST_Windows) });
            return form.ShowDialog() == DialogResult.OK ? Result.Succeeded : Result.Cancelled;
        }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cReplaceType : StartCommand { public cReplaceType() : base(a => BID.ReplaceType.ReplaceType.ReplaceTypeForSelection(a)) { } }

    /// <summary>
    /// Pipes and ducts go through the same IfcInsertElements call and differ only in the MEP curve
    /// category.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cIfcToPipes : StartCommand { public cIfcToPipes() : base(a => new IfcInsertElements(a).InsertMepCurves(BuiltInCategory.OST_PipeCurves, "IFC objects to pipes")) { } }

    [Transaction(TransactionMode.Manual)]
    public class cIfcToDucts : StartCommand { public cIfcToDucts() : base(a => new IfcInsertElements(a).InsertMepCurves(BuiltInCategory.OST_DuctCurves, "IFC objects to ducts")) { } }

    [Transaction(TransactionMode.Manual)]
    public class cIfcRules : StartCommand { public cIfcRules() : base(a => new IfcInsertElements(a).Configure("IFC objects rules")) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUValue : StartCommand
    {
        public cUValue() : base(a =>
        {
            // Each selected element is wrapped once. The same wrapped objects go in as a list and
            // as two separate sets, one for the form's constructor and one for ShowDialog.
            var elements = SelectionUtils.GetSelectionElements(a.ActiveUIDocument).Select(e => new ElementInfoCS(e, true)).ToList();
            var documents = a.ActiveUIDocument.Document.GetAllDocuments();
            // The constructor and ShowDialog get the same application, documents and elements. The
            // ElementInfoControlerModify2 is made for this run only, and only OK counts as
            // Succeeded.
            return new UValue.ModifyForm(a, documents, elements, new HashSet<ElementInfoCS>(elements), "spuv_Default.xml")
                .ShowDialog(a, documents, elements, new HashSet<ElementInfoCS>(elements), new ElementInfoControlerModify2("groupinguv_spuv_Default.xml", "spuv_Default.xml")) == DialogResult.OK ? Result.Succeeded : Result.Cancelled;
        }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cAnalyseQuantities : StartCommand { public cAnalyseQuantities() : base(a => new AnalyseQuantities1().Proceed(a)) { } }

    [Transaction(TransactionMode.Manual)]
    public class cSharedParameterPicker : StartCommand
    {
        public cSharedParameterPicker() : base(a => new SharedParameterCreationManagerForm(a, true).ShowDialog() == DialogResult.OK ? Result.Succeeded : Result.Cancelled) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cSharedParameterCreationSettings : StartCommand
    {
        /// <summary>
        /// The settings are opened anew on each run and passed to the form with the active
        /// document.
        /// </summary>
        public cSharedParameterCreationSettings() : base(a => new FormSharedParameterCreationSettings(SharedParametersSettings.OpenSettings(), a.ActiveUIDocument.Document).ShowDialog() == DialogResult.OK ? Result.Succeeded : Result.Cancelled) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertElementsByCategory : StartCommand
    {
        public cInsertElementsByCategory() : base(a => new InsertElements.ByCategory.InsertElements().ShowDialog(a, "") == DialogResult.OK ? Result.Succeeded : Result.Cancelled) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertToVirtualGrid : StartCommand
    {
        /// <summary>
        /// Both virtual grid placements change the model and run inside ElementTools.InTransaction.
        /// </summary>
        public cInsertToVirtualGrid() : base(a => ElementTools.InTransaction(a, () => new VGFamilyInstanceInsertionManager(a).InsertToVirtualGrid(a.ActiveUIDocument.Document, true, "Virtual grid placement"))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertSprinklersToVirtualGrid : StartCommand
    {
        public cInsertSprinklersToVirtualGrid() : base(a => ElementTools.InTransaction(a, () => new VGFamilyInstanceInsertionManager(a).InsertToVirtualGridSprinkler(a.ActiveUIDocument.Document, true, "Sprinkler placement"))) { }
    }

    /// <summary>
    /// This call is not wrapped in ElementTools.InTransaction, unlike the schema manager and
    /// parameter tooltips below.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cSelectHiddenGroup : StartCommand { public cSelectHiddenGroup() : base(a => HidenGroupSelection.SelectElementsWithSameHiddenGroup(a.ActiveUIDocument, false)) { } }

    [Transaction(TransactionMode.Manual)]
    public class cManageSchemas : StartCommand { public cManageSchemas() : base(a => ElementTools.InTransaction(a, () => new MySchemaManager().ManageSchemas(a.ActiveUIDocument.Document))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cParameterToolTips : StartCommand { public cParameterToolTips() : base(a => ElementTools.InTransaction(a, () => ParameterDataManager.ShowToolTips(a))) { } }

    /// <summary>The network licence configuration: not gated, it is where a licence is set up.</summary>
    [Transaction(TransactionMode.Manual)]
    public class cNetworkLicenceConfiguration : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Anything but true from the dialog gives Cancelled.
            return LicencingManager.ShowNetworkLicenceConfigurationDialog() == true ? Result.Succeeded : Result.Cancelled;
        }
    }

    /// <summary>The network licence checkout: not gated, it is where a licence is borrowed.</summary>
    [Transaction(TransactionMode.Manual)]
    public class cNetworkLicenceCheckOut : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The checkout dialog's outcome is not read; the command always reports Succeeded.
            LicencingManager.ShowCheckOutDialog();
            return Result.Succeeded;
        }
    }
}
