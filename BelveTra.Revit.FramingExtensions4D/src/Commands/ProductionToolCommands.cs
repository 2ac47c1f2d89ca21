/*
 * ToolTransaction.Run gives each tool one Revit transaction, published as
 * GlobalTransaction.Transaction while the tool runs and committed afterwards if it is still
 * started. The production commands in this file either run their tool through it, sometimes
 * passing the transaction in directly, or run with no transaction at all when they only show a
 * form, a configuration window or a selection. Captions come from Localization, keyed by the
 * command class name written as a literal string. The framing commands in FramingToolCommands.cs
 * share this same Run method.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.Transfer;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Select;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Commands
{
    /// <summary>
    /// The numbering, CNC, sheathing and parts, roof and assembly tools change the model in the
    /// command's transaction, named by the command's caption. It is the transaction the tools share as
    /// GlobalTransaction (they commit it and start it again between their steps) and the one handed to
    /// those that take one. It is committed once the tool returns, so what a tool did before a cancel
    /// stays, as the tools' own comments say.
    /// </summary>
    internal static class ToolTransaction
    {
        /// <summary>
        /// Run opens a transaction, runs the tool, commits if needed, and always restores the
        /// previous GlobalTransaction value. The tool's Result is returned unchanged, so Cancelled
        /// or Failed from a tool still leaves its committed work in the model.
        /// </summary>
        public static Result Run(UIApplication uiApp, string caption, Func<Transaction, Result> tool)
        {
            // The previous value is saved so that a nested Run, or an outer caller, gets its own
            // transaction back once this one ends.
            var previous = GlobalTransaction.Transaction;
            // The using block disposes the transaction on every exit path. If the tool throws
            // before a commit, disposing a still started Revit transaction rolls it back.
            using (var transaction = new Transaction(uiApp.ActiveUIDocument.Document, caption))
            {
                // The transaction is started before it is published, so tools that read
                // GlobalTransaction always find it already started.
                transaction.Start();
                GlobalTransaction.Transaction = transaction;
                try
                {
                    var result = tool(transaction);
                    // Tools may commit and restart the transaction between their steps, or end it
                    // themselves. A Revit Commit is valid only on a started transaction, so it
                    // happens only while the status is Started.
                    if (transaction.GetStatus() == TransactionStatus.Started)
                        transaction.Commit();
                    return result;
                }
                finally
                {
                    // This runs in finally so an exception from the tool cannot leave
                    // GlobalTransaction pointing at a disposed transaction.
                    GlobalTransaction.Transaction = previous;
                }
            }
        }

        /// <summary>
        /// The command name itself is the localization key, so the literal strings below must match
        /// the resource keys.
        /// </summary>
        public static string Caption(string command) => Ac.Mui.Localization.GetString(command);
    }

    [Transaction(TransactionMode.Manual)]
    public class cMarkAllFramesByNumberingSetup : StartCommand
    {
        /// <summary>
        /// The caption is looked up twice, once to name the transaction and once for SortMark. The
        /// library location is resolved from the document's display unit system and the configured
        /// component library path.
        /// </summary>
        public cMarkAllFramesByNumberingSetup() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cMarkAllFramesByNumberingSetup"), t =>
            new SortMarkAllFramesByNumberingSetup(a.ActiveUIDocument.Document, LibraryUtilities.GetLibraryLocation(a.ActiveUIDocument.Document.DisplayUnitSystem, ConfigAppDomain.GetComponentLibaryPath(), true))
                .SortMark(ToolTransaction.Caption("cMarkAllFramesByNumberingSetup")))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cNumberFrameElements : StartCommand
    {
        /// <summary>
        /// Nothing here opens a transaction; the numbering form is shown directly with the
        /// UIApplication.
        /// </summary>
        public cNumberFrameElements() : base(a => { NumberingSetupView.ShowForm(a, ToolTransaction.Caption("cNumberFrameElements")); }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCncExportSettings : StartCommand
    {
        /// <summary>
        /// The CNC export settings window is shown modally with no transaction opened by this
        /// command.
        /// </summary>
        public cCncExportSettings() : base(a => { new WPFCNCExportSettings(a).ShowDialog(); }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCncNailingConfiguration : StartCommand
    {
        /// <summary>
        /// The nailing configuration form gets the localized caption, a null second argument, the
        /// UIApplication and a help URL from ConfigAppDomain, all without a transaction.
        /// </summary>
        public cCncNailingConfiguration() : base(a => { TMainWindow2CncNailingConfigurationShower.ShowForm(ToolTransaction.Caption("cCncNailingConfiguration"), null, a, ConfigAppDomain.GetHelpUrl("")); }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cDrawNailingLines : StartCommand
    {
        /// <summary>
        /// The nailing line prompt runs inside ToolTransaction and does not receive the transaction
        /// object t.
        /// </summary>
        public cDrawNailingLines() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cDrawNailingLines"), t => CncNailingCalculator.PromptToDrawNailingLines(a.ActiveUIDocument))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cApplySheathing : StartCommand
    {
        /// <summary>
        /// The four sheathing commands each build a new SheathingManager on the active document.
        /// Only ApplySheathing also receives the caption.
        /// </summary>
        public cApplySheathing() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cApplySheathing"), t =>
            new SheathingManager(a.ActiveUIDocument.Document).ApplySheathing(a.ActiveUIDocument, ToolTransaction.Caption("cApplySheathing")))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cResetSheathing : StartCommand
    {
        public cResetSheathing() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cResetSheathing"), t => new SheathingManager(a.ActiveUIDocument.Document).ResetParts(a.ActiveUIDocument))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cResetAllParts : StartCommand
    {
        public cResetAllParts() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cResetAllParts"), t => new SheathingManager(a.ActiveUIDocument.Document).ResetAllParts(a.ActiveUIDocument))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cResetPartsNotPredefinedToBeFramed : StartCommand
    {
        public cResetPartsNotPredefinedToBeFramed() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cResetPartsNotPredefinedToBeFramed"), t =>
            new SheathingManager(a.ActiveUIDocument.Document).ResetPartsNotPredefinedToBeFramed(a.ActiveUIDocument))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cSplitParts : StartCommand
    {
        /// <summary>
        /// Splitting all parts and splitting one selected part share a PartSplitter built on the
        /// document, and only SplitParts receives the caption.
        /// </summary>
        public cSplitParts() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cSplitParts"), t =>
            new PartSplitter(a.ActiveUIDocument.Document).SplitParts(a.ActiveUIDocument, ToolTransaction.Caption("cSplitParts")))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cSplitSelectedPart : StartCommand
    {
        public cSplitSelectedPart() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cSplitSelectedPart"), t => new PartSplitter(a.ActiveUIDocument.Document).SplitSelectedPart(a.ActiveUIDocument))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cModifyPartSplit : StartCommand
    {
        public cModifyPartSplit() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cModifyPartSplit"), t => new ModifyPartSplit(a.ActiveUIDocument).PromptToModifyPartSplit())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cSelectAssembliesByLayer : StartCommand
    {
        /// <summary>
        /// Selecting assemblies by layer changes only the selection, so it runs with no
        /// transaction.
        /// </summary>
        public cSelectAssembliesByLayer() : base(a => new SelectAssembliesByLayer(a.ActiveUIDocument).Select()) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cPartConfiguration : StartCommand
    {
        /// <summary>
        /// Part and sheathing configuration both open through a static ShowPartConfigurationWindow,
        /// each on its own view model type, without a transaction.
        /// </summary>
        public cPartConfiguration() : base(a => PartConfigurationVM.ShowPartConfigurationWindow(a)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cSheathingConfiguration : StartCommand
    {
        public cSheathingConfiguration() : base(a => SheathingConfigurationVM.ShowPartConfigurationWindow(a)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertHipValley : StartCommand
    {
        /// <summary>
        /// Hips, valleys and ridges share HipValleyInserterForMultiRoofs and are always inserted on
        /// the Frame layer type.
        /// </summary>
        public cInsertHipValley() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cInsertHipValley"), t =>
            new HipValleyInserterForMultiRoofs(a).InsertHipValley(FrameLayerType.Frame, ToolTransaction.Caption("cInsertHipValley")))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertRidge : StartCommand
    {
        public cInsertRidge() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cInsertRidge"), t =>
            new HipValleyInserterForMultiRoofs(a).InsertRidge(FrameLayerType.Frame, ToolTransaction.Caption("cInsertRidge")))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cConfigureHipValley : StartCommand
    {
        /// <summary>
        /// Configuring hips and valleys uses the same inserter type but runs with no transaction.
        /// </summary>
        public cConfigureHipValley() : base(a => new HipValleyInserterForMultiRoofs(a).PromptToConfigureHipValley()) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertSleepers : StartCommand
    {
        /// <summary>
        /// The command reports Succeeded only when Insert returned at least one item, and Cancelled
        /// when the count is zero. Either way the transaction is committed if it is still started.
        /// </summary>
        public cInsertSleepers() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cInsertSleepers"), t =>
            new SleeperInserterProvider(new DocumentContainer(a), ToolTransaction.Caption("cInsertSleepers")).Provide().Insert().Count > 0 ? Result.Succeeded : Result.Cancelled)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCreateAssembly : StartCommand
    {
        public cCreateAssembly() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cCreateAssembly"), t => AssemblyCreatorForSimmilar.PromptToCreateAssemblyForSimilar(a))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCreateFrameHostAssemblies : StartCommand
    {
        public cCreateFrameHostAssemblies() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cCreateFrameHostAssemblies"), t => new FrameHostAssemblyCreator(a.ActiveUIDocument).CreateFrameHostAssemblies())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCreateMultiHostAssembly : StartCommand
    {
        public cCreateMultiHostAssembly() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cCreateMultiHostAssembly"), t => new MultiHostAssemblyCreatorService(a.ActiveUIDocument).Create())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cCreatePartAssembly : StartCommand
    {
        public cCreatePartAssembly() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cCreatePartAssembly"), t => new PartAssmeblyCreator(a).CreatePartAssembly())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cDisassemble : StartCommand
    {
        /// <summary>
        /// The disassembler and the assembly framer receive the transaction t directly, in addition
        /// to its being published as GlobalTransaction.
        /// </summary>
        public cDisassemble() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cDisassemble"), t => new AssemblyDissassembler(a.ActiveUIDocument, t).PrompToDisassembleAnyAssembly())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cFrameAssemblies : StartCommand
    {
        public cFrameAssemblies() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cFrameAssemblies"), t => new AssemblyFramer(a.ActiveUIDocument, t).FrameAssemlies())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cUpdateFreeDetailViews : StartCommand
    {
        /// <summary>
        /// The updater gets the UIApplication, a workshop manager for the document and the
        /// transaction t, with nulls for its other two arguments. It works on the hosts and frames
        /// taken from the current stud or host selection.
        /// </summary>
        public cUpdateFreeDetailViews() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cUpdateFreeDetailViews"), t =>
            new DetailViewMakeshiftAssemblyUpdater(a, new DefaultWorkShopmanager(a.ActiveUIDocument.Document), null, t, null)
                .UpdateVirtualAssemblies(FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(a.ActiveUIDocument.Document, a.ActiveUIDocument)))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cTransferWallTypes : StartCommand
    {
        /// <summary>
        /// The three transfer commands use one generic TransferWallFloorRoofTypes class, closed
        /// over WallType, FloorType or RoofType.
        /// </summary>
        public cTransferWallTypes() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cTransferWallTypes"), t =>
            new TransferWallFloorRoofTypes<WallType>(a.ActiveUIDocument.Document, ToolTransaction.Caption("cTransferWallTypes")).PromptToTransfer())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cTransferFloorTypes : StartCommand
    {
        public cTransferFloorTypes() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cTransferFloorTypes"), t =>
            new TransferWallFloorRoofTypes<FloorType>(a.ActiveUIDocument.Document, ToolTransaction.Caption("cTransferFloorTypes")).PromptToTransfer())) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cTransferRoofTypes : StartCommand
    {
        public cTransferRoofTypes() : base(a => ToolTransaction.Run(a, ToolTransaction.Caption("cTransferRoofTypes"), t =>
            new TransferWallFloorRoofTypes<RoofType>(a.ActiveUIDocument.Document, ToolTransaction.Caption("cTransferRoofTypes")).PromptToTransfer())) { }
    }
}
