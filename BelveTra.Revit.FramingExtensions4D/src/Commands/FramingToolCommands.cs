/*
 * Builds the framing commands that Revit runs. Each command class hands its StartCommand base a
 * delegate made by FramingTool.Run, which wraps one tool call on the active UIDocument in
 * ToolTransaction.Run. That opens a single transaction captioned with the localized command name,
 * publishes it as GlobalTransaction.Transaction, and commits it after the tool returns if it is
 * still started. Most commands differ from a neighbour only by an enum value or a flag passed to
 * the same service. A few hand a fresh updater's or deleter's method to a prompt service as a
 * delegate. FramingTool.ShowFramingConfiguration reloads the global beam cache and a details cache
 * before it opens the configuration window.
 */
using System;
using Ac.Mui;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.AdditionalOpeningUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Frames.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Mirror;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Calculation;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Commands
{
    /// <summary>
    /// The framing tools work in the tools' shared transaction (GlobalTransaction), as the production
    /// tools do: a framing command runs its tool on the active document in ToolTransaction.
    /// </summary>
    internal static class FramingTool
    {
        /// <summary>
        /// Run builds the command body rather than running it: StartCommand later calls the
        /// returned delegate with the UIApplication. The active UIDocument is read only at that
        /// call, so it is the document active when the command runs, not when the class was
        /// constructed. The caption key is the command's class name passed by nameof, so
        /// cFrameLayerNailer looks up "cFrameLayerNailer", and renaming a class changes its caption
        /// key. The Transaction argument t is not passed on; tools reach the transaction through
        /// GlobalTransaction instead.
        /// </summary>
        public static Func<UIApplication, Result> Run(string command, Func<UIDocument, Result> tool) =>
            a => ToolTransaction.Run(a, ToolTransaction.Caption(command), t => tool(a.ActiveUIDocument));

        /// <summary>The framing configuration window with the document's framing and detail types, as the details window is shown.</summary>
        public static Result ShowFramingConfiguration(Document doc)
        {
            // The shared GlobalBeamsCache is rebuilt from the document every time the window
            // opens, before any check below. So a failed check still leaves the cache replaced.
            // The second call differs from the first only in its last flag, and its result stays
            // local to this method.
            GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(doc, true, true);
            BeamTypesCahce globalDetails = DefaultSettingsUtilities.InitMaterialClassTypes(doc, true, false);
            // globalDetails is passed by ref, so this call may replace the cache built on the line
            // above. When it returns false, the window is never created and the command reports
            // Failed. The caller's transaction is still committed, because ToolTransaction commits
            // regardless of the result.
            if (!GLOBAL_SETTINGS.IsAnyBeamPresentIfNoPromptToLoadAlsoInitDetails(doc, ref globalDetails))
                return Result.Failed;
            // The window takes the value of GLOBAL_STATE.FRAME_HOST_TYPE at the moment of this
            // call. Later changes to that global do not reach an already built window.
            var window = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);
            // Init hands the window both caches and must come before ShowDialog, so the dialog
            // opens with the freshly loaded types.
            window.Init(doc, GLOBAL_SETTINGS.GlobalBeamsCache, globalDetails);
            // ShowDialog is modal and blocks until the window closes. The command's transaction
            // stays open all that time, so any document change the window makes is committed
            // together with it afterwards.
            window.ShowDialog();
            // Succeeded is returned however the dialog was closed, because the dialog's own result
            // is not read.
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// TransactionMode.Manual is required on every command here because ToolTransaction opens its
    /// own Revit Transaction. The eight layer commands that start here all call
    /// MultiHostFramingService.FrameLayers and differ only in the FrameLayerType they pass.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerFrame : StartCommand { public cFrameLayerFrame() : base(FramingTool.Run(nameof(cFrameLayerFrame), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.Frame))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerSecondaryFrame : StartCommand { public cFrameLayerSecondaryFrame() : base(FramingTool.Run(nameof(cFrameLayerSecondaryFrame), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.SecondaryFrame))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerNailer : StartCommand { public cFrameLayerNailer() : base(FramingTool.Run(nameof(cFrameLayerNailer), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.Nailer))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerSiding : StartCommand { public cFrameLayerSiding() : base(FramingTool.Run(nameof(cFrameLayerSiding), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.Siding))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerVerticalSiding : StartCommand { public cFrameLayerVerticalSiding() : base(FramingTool.Run(nameof(cFrameLayerVerticalSiding), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.VerticalSiding))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerWoodLog : StartCommand { public cFrameLayerWoodLog() : base(FramingTool.Run(nameof(cFrameLayerWoodLog), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.WoodLog))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerBatting : StartCommand { public cFrameLayerBatting() : base(FramingTool.Run(nameof(cFrameLayerBatting), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.Batting))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFrameLayerPaneling : StartCommand { public cFrameLayerPaneling() : base(FramingTool.Run(nameof(cFrameLayerPaneling), ui => new MultiHostFramingService(ui).FrameLayers(FrameLayerType.Paneling))) { } }

    /// <summary>
    /// A new MultiHostFrameUpdater is built for each run, so no updater state carries over between
    /// invocations.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cUpdateFrame : StartCommand { public cUpdateFrame() : base(FramingTool.Run(nameof(cUpdateFrame), ui => new MultiHostFrameUpdater(ui).UpdateFrame())) { } }

    /// <summary>
    /// The deleter is given only the Document and not the UIDocument, unlike the updater above.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cDeleteFrame : StartCommand { public cDeleteFrame() : base(FramingTool.Run(nameof(cDeleteFrame), ui => new MultiHostFrameDeleter(ui.Document).DeleteFrame())) { } }

    /// <summary>
    /// Hosts and frames are gathered first from the current selection, which may be a stud or a
    /// host. They are then passed on with FrameActionUtils.FrameHostStructureChanged as a callback,
    /// handed over as a method group rather than being called here.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cResetFrameToDefault : StartCommand { public cResetFrameToDefault() : base(FramingTool.Run(nameof(cResetFrameToDefault), ui => FrameDefaultUtilities.ChangeWallFramingToDefault(FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(ui.Document, ui), ui, FrameActionUtils.FrameHostStructureChanged))) { } }

    /// <summary>
    /// The configuration window also runs inside the command's transaction, which stays open while
    /// the modal dialog is shown.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cFramingConfiguration : StartCommand { public cFramingConfiguration() : base(FramingTool.Run(nameof(cFramingConfiguration), ui => FramingTool.ShowFramingConfiguration(ui.Document))) { } }

    /// <summary>
    /// The delete, restore, flip and add commands from here on are static prompt services that take
    /// the whole UIDocument and do their own picking.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cDeleteStuds : StartCommand { public cDeleteStuds() : base(FramingTool.Run(nameof(cDeleteStuds), ui => DeleteStudService.PromtToDeleteStuds(ui))) { } }

    /// <summary>
    /// The restore commands for studs and for plates and nogging share DeletedStudRestoreService
    /// and differ only in the method they call.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cRestoreDeletedStuds : StartCommand { public cRestoreDeletedStuds() : base(FramingTool.Run(nameof(cRestoreDeletedStuds), ui => DeletedStudRestoreService.PromtToRestoreDeletedStuds(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cRestoreDeletedPlatesAndNogging : StartCommand { public cRestoreDeletedPlatesAndNogging() : base(FramingTool.Run(nameof(cRestoreDeletedPlatesAndNogging), ui => DeletedStudRestoreService.PromtToRestoreDeletedPlatesAndNogging(ui))) { } }

    /// <summary>
    /// Moved studs are restored through a separate service from deleted studs.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cRestoreMovedStuds : StartCommand { public cRestoreMovedStuds() : base(FramingTool.Run(nameof(cRestoreMovedStuds), ui => MovedStudsRestoreService.PromtToRestoreMovedStuds(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFlipStuds : StartCommand { public cFlipStuds() : base(FramingTool.Run(nameof(cFlipStuds), ui => FlipStudService.PromtToFlipStuds(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAddCopiedElement : StartCommand { public cAddCopiedElement() : base(FramingTool.Run(nameof(cAddCopiedElement), ui => AddCopiedElementService.PromtToAddCopiedElement(ui))) { } }

    /// <summary>
    /// Unlike the static services around it, the free external element service is an instance built
    /// around the UIDocument for this one run.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cAddFreeExternalFrameElement : StartCommand { public cAddFreeExternalFrameElement() : base(FramingTool.Run(nameof(cAddFreeExternalFrameElement), ui => new AddFreeExternalFrameElementService(ui).PromtToAddExternalFreeFrameElement())) { } }

    /// <summary>
    /// The five stud alignment commands from here call static MultiHostAllignService methods. They
    /// differ in what the user picks as the reference: a selected stud, an external stud, faces, or
    /// two studs.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cAllignStudsBySelectedStud : StartCommand { public cAllignStudsBySelectedStud() : base(FramingTool.Run(nameof(cAllignStudsBySelectedStud), ui => MultiHostAllignService.AllignStudsBySelectedStud(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAllignStudsByExternalStud : StartCommand { public cAllignStudsByExternalStud() : base(FramingTool.Run(nameof(cAllignStudsByExternalStud), ui => MultiHostAllignService.AllignStudsByExternalStud(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAllignStudsByExternalFaceAndStudFace : StartCommand { public cAllignStudsByExternalFaceAndStudFace() : base(FramingTool.Run(nameof(cAllignStudsByExternalFaceAndStudFace), ui => MultiHostAllignService.AllignStudsByExternalFaceAndStudFace(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAllignStudsByTwoFaces : StartCommand { public cAllignStudsByTwoFaces() : base(FramingTool.Run(nameof(cAllignStudsByTwoFaces), ui => MultiHostAllignService.AllignStudsByTwoFaces(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAllignStudsByTwoExternalStuds : StartCommand { public cAllignStudsByTwoExternalStuds() : base(FramingTool.Run(nameof(cAllignStudsByTwoExternalStuds), ui => MultiHostAllignService.AllignStudsByTwoExternalStuds(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAllignVerticalSiding : StartCommand { public cAllignVerticalSiding() : base(FramingTool.Run(nameof(cAllignVerticalSiding), ui => MultiHostAllignService.AllignVerticalSiding(ui))) { } }

    /// <summary>
    /// cAllignCripples and cUnAllignCripples call the same AllignCripples method, passing true to
    /// align and false to undo it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cAllignCripples : StartCommand { public cAllignCripples() : base(FramingTool.Run(nameof(cAllignCripples), ui => MultiHostAllignService.AllignCripples(ui, true))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUnAllignCripples : StartCommand { public cUnAllignCripples() : base(FramingTool.Run(nameof(cUnAllignCripples), ui => MultiHostAllignService.AllignCripples(ui, false))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAllignNoggings : StartCommand { public cAllignNoggings() : base(FramingTool.Run(nameof(cAllignNoggings), ui => MultiHostAllignService.AllignNoggings(ui))) { } }

    /// <summary>
    /// The frame is aligned to the main frame by FrameAllignUtils, not by MultiHostAllignService
    /// like the commands around it.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cAllignFrameByMainFrame : StartCommand { public cAllignFrameByMainFrame() : base(FramingTool.Run(nameof(cAllignFrameByMainFrame), ui => FrameAllignUtils.AllignFrameByMainFrame(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cSetFrameMaxSpacing : StartCommand { public cSetFrameMaxSpacing() : base(FramingTool.Run(nameof(cSetFrameMaxSpacing), ui => MultiHostAllignService.SetFrameMaxSpacing(ui))) { } }

    /// <summary>
    /// The four corner brace commands share PromptToAddCornerBrace and differ only in the
    /// BraceAddPossiton value: external side, center, internal side, or center sided.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cAddCornerBraceToExternalSide : StartCommand { public cAddCornerBraceToExternalSide() : base(FramingTool.Run(nameof(cAddCornerBraceToExternalSide), ui => MultiHostBracingService.PromptToAddCornerBrace(ui, BraceAddPossiton.ToExternalSide))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAddCornerBraceToCenter : StartCommand { public cAddCornerBraceToCenter() : base(FramingTool.Run(nameof(cAddCornerBraceToCenter), ui => MultiHostBracingService.PromptToAddCornerBrace(ui, BraceAddPossiton.ToCenter))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAddCornerBraceToInternalSide : StartCommand { public cAddCornerBraceToInternalSide() : base(FramingTool.Run(nameof(cAddCornerBraceToInternalSide), ui => MultiHostBracingService.PromptToAddCornerBrace(ui, BraceAddPossiton.ToInternalSide))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAddCornerBraceToCenterSided : StartCommand { public cAddCornerBraceToCenterSided() : base(FramingTool.Run(nameof(cAddCornerBraceToCenterSided), ui => MultiHostBracingService.PromptToAddCornerBrace(ui, BraceAddPossiton.ToCenterSided))) { } }

    /// <summary>
    /// The localized command name is passed in as well, looked up with the same key that names the
    /// transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cModifyBrace : StartCommand { public cModifyBrace() : base(FramingTool.Run(nameof(cModifyBrace), ui => MultiHostBracingService.PromptToModifyBrace(ui, Localization.GetString(nameof(cModifyBrace))))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cDeleteBrace : StartCommand { public cDeleteBrace() : base(FramingTool.Run(nameof(cDeleteBrace), ui => MultiHostBracingService.PromptToDeleteBrace(ui))) { } }

    /// <summary>
    /// Cut and uncut come as pairs for whole beams and for beam ends, all on the static
    /// MultiHostCutBeamsService.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cCutBeams : StartCommand { public cCutBeams() : base(FramingTool.Run(nameof(cCutBeams), ui => MultiHostCutBeamsService.CutBeams(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUnCutBeams : StartCommand { public cUnCutBeams() : base(FramingTool.Run(nameof(cUnCutBeams), ui => MultiHostCutBeamsService.UnCutBeams(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cCutBeamEnds : StartCommand { public cCutBeamEnds() : base(FramingTool.Run(nameof(cCutBeamEnds), ui => MultiHostCutBeamsService.CutBeamEnds(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUnCutBeamEnds : StartCommand { public cUnCutBeamEnds() : base(FramingTool.Run(nameof(cUnCutBeamEnds), ui => MultiHostCutBeamsService.UnCutBeamEnds(ui))) { } }

    /// <summary>
    /// The join, auto join and disjoin opening commands all go through the static
    /// JoinedOpeningManager.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cJoinOpenings : StartCommand { public cJoinOpenings() : base(FramingTool.Run(nameof(cJoinOpenings), ui => JoinedOpeningManager.PromtToJoinOpenings(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAutoJoinOpenings : StartCommand { public cAutoJoinOpenings() : base(FramingTool.Run(nameof(cAutoJoinOpenings), ui => JoinedOpeningManager.PromtToAutoJoinOpenings(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cDisJoinOpenings : StartCommand { public cDisJoinOpenings() : base(FramingTool.Run(nameof(cDisJoinOpenings), ui => JoinedOpeningManager.PromtToDisJoinOpenings(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cChangeOpeningParameters : StartCommand { public cChangeOpeningParameters() : base(FramingTool.Run(nameof(cChangeOpeningParameters), ui => new OpeningModifyer(ui).PromptToChangeOpeningParameters())) { } }

    /// <summary>
    /// The two additional element commands build the same AditionalElementCreator and differ only
    /// in the AdditionalElementType passed, Horizontal or VerticalBlock, and in the localized name
    /// given to the creator.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cChageAdditionalElements : StartCommand { public cChageAdditionalElements() : base(FramingTool.Run(nameof(cChageAdditionalElements), ui => new AditionalElementCreator(ui, Localization.GetString(nameof(cChageAdditionalElements))).AddAdditionalElements(AdditionalElementType.Horizontal))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cChageVerticalBlockElements : StartCommand { public cChageVerticalBlockElements() : base(FramingTool.Run(nameof(cChageVerticalBlockElements), ui => new AditionalElementCreator(ui, Localization.GetString(nameof(cChageVerticalBlockElements))).AddAdditionalElements(AdditionalElementType.VerticalBlock))) { } }

    /// <summary>
    /// The same localized string is passed for both text arguments of ShowAddDetails.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cAddDetails : StartCommand { public cAddDetails() : base(FramingTool.Run(nameof(cAddDetails), ui => AddDetailsShow.ShowAddDetails(ui.Document, Localization.GetString(nameof(cAddDetails)), Localization.GetString(nameof(cAddDetails))))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAddDetailsOnFace : StartCommand { public cAddDetailsOnFace() : base(FramingTool.Run(nameof(cAddDetailsOnFace), ui => AdditionalDetailsService.PromptToAddDetails(ui, Localization.GetString(nameof(cAddDetailsOnFace))))) { } }

    /// <summary>
    /// CopyFrameOptions.GetDefaultOptions is evaluated at run time for the current UIDocument, so
    /// each run starts from the default options rather than from a previous run's choices.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cCopyFramesToSimilar : StartCommand { public cCopyFramesToSimilar() : base(FramingTool.Run(nameof(cCopyFramesToSimilar), ui => CopyFramesToSimilar.PromptToCopyToSimilar(ui, Localization.GetString(nameof(cCopyFramesToSimilar)), CopyFrameOptions.GetDefaultOptions(ui)))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cMirrorFrame : StartCommand { public cMirrorFrame() : base(FramingTool.Run(nameof(cMirrorFrame), ui => MirrorFrames.PromptToMirrorFrame(ui))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cFindWithSameProfile : StartCommand { public cFindWithSameProfile() : base(FramingTool.Run(nameof(cFindWithSameProfile), ui => FrameHostSameProfileFinder.FindWithSameProfile(ui))) { } }

    /// <summary>
    /// UpdateFrame of a freshly built MultiHostFrameUpdater is passed as a delegate. The
    /// identical-host service decides when, and how often, that method is invoked.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cUpdateIdenticalHosts : StartCommand { public cUpdateIdenticalHosts() : base(FramingTool.Run(nameof(cUpdateIdenticalHosts), ui => SimilarHostUpdater.PrompToUpdateIdenticalHosts(ui, new MultiHostFrameUpdater(ui).UpdateFrame, Localization.GetString(nameof(cUpdateIdenticalHosts))))) { } }

    /// <summary>
    /// DeleteFrame is handed over as a delegate in the same way, from a deleter bound to the
    /// current document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cDeleteIdenticalFrames : StartCommand { public cDeleteIdenticalFrames() : base(FramingTool.Run(nameof(cDeleteIdenticalFrames), ui => SimilarHostDelter.PromptToDeleteIdenticalFrames(ui, new MultiHostFrameDeleter(ui.Document).DeleteFrame, Localization.GetString(nameof(cDeleteIdenticalFrames))))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cCreateFramingGroup : StartCommand { public cCreateFramingGroup() : base(FramingTool.Run(nameof(cCreateFramingGroup), ui => new GroupCreater(ui, Localization.GetString(nameof(cCreateFramingGroup))).PromtToCreateGroup())) { } }

    /// <summary>
    /// The group deleter receives the same DeleteFrame delegate, and its PromptToCopyGroup method
    /// is what runs this command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cDeleteFramingGroup : StartCommand { public cDeleteFramingGroup() : base(FramingTool.Run(nameof(cDeleteFramingGroup), ui => new GroupDeleter(ui, new MultiHostFrameDeleter(ui.Document).DeleteFrame).PromptToCopyGroup(Localization.GetString(nameof(cDeleteFramingGroup))))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cAddToFramingGroup : StartCommand { public cAddToFramingGroup() : base(FramingTool.Run(nameof(cAddToFramingGroup), ui => new AddToGroup(ui, Localization.GetString(nameof(cAddToFramingGroup))).PromptToAddFramingHostsToGroup())) { } }

    [Transaction(TransactionMode.Manual)]
    public class cSplitStud : StartCommand { public cSplitStud() : base(FramingTool.Run(nameof(cSplitStud), ui => new StudSplitUiService(ui, Localization.GetString(nameof(cSplitStud))).PromptToSplitStud())) { } }

    /// <summary>
    /// FrameActionUtils.FrameHostStructureChanged is passed as a callback here too, as in
    /// cResetFrameToDefault.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cSplitNogging : StartCommand { public cSplitNogging() : base(FramingTool.Run(nameof(cSplitNogging), ui => NoggingSplitManager.PromptToSplitNogging(ui, FrameActionUtils.FrameHostStructureChanged))) { } }

    [Transaction(TransactionMode.Manual)]
    public class cTrimExtendFrameElement : StartCommand { public cTrimExtendFrameElement() : base(FramingTool.Run(nameof(cTrimExtendFrameElement), ui => new TrimExtendFrameElementService(ui).PromtToTrimExtendFrameElement())) { } }

    [Transaction(TransactionMode.Manual)]
    public class cTrimExtendToFace : StartCommand { public cTrimExtendToFace() : base(FramingTool.Run(nameof(cTrimExtendToFace), ui => new TrimExtendToFace(ui).PromptToTrim())) { } }

    [Transaction(TransactionMode.Manual)]
    public class cCalculateFrameElementsMass : StartCommand { public cCalculateFrameElementsMass() : base(FramingTool.Run(nameof(cCalculateFrameElementsMass), ui => FrameElementMassCalculatorService.PromptToCalculalateMassForFrameElements(ui, Localization.GetString(nameof(cCalculateFrameElementsMass))))) { } }

    /// <summary>
    /// MarkWallLogs takes the UIApplication and returns a bool, mapped to Succeeded or Cancelled. A
    /// Cancelled result does not roll anything back, because ToolTransaction commits whenever the
    /// transaction is still started.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cMarkWallLogs : StartCommand { public cMarkWallLogs() : base(FramingTool.Run(nameof(cMarkWallLogs), ui => WallLocationMarker.MarkWallLogs(ui.Application) ? Result.Succeeded : Result.Cancelled)) { } }

    /// <summary>
    /// The validation prompt receives the localized command name, the same text used as the
    /// transaction caption.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cValidateFrames : StartCommand { public cValidateFrames() : base(FramingTool.Run(nameof(cValidateFrames), ui => FrameHostValidationRunner.PromptToValidate(ui, Localization.GetString(nameof(cValidateFrames))))) { } }
}
