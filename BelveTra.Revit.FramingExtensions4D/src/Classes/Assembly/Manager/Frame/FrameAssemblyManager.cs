/*
 * Carries a change made to a main framing assembly over to every other assembly of the same type,
 * and attaches a selected wall frame to a main assembly. MainAssemblyChanged walks the list held
 * in the inherited _mainAssemblyAndCopies and gives each non-main copy the main's type through a
 * FrameAssemblyRelacer. That replacer either changes the type in place, or deletes the copy and
 * puts a copy of the main at the old position. The transaction is committed and restarted after
 * each copy; when none is passed in, one is created here and committed at the end.
 * AttachFrameToAssembly adds frame members to the main assembly, commits, then runs
 * MainAssemblyChanged so the copies follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using Ac.Mui;
using Ac.ProgressBar;

using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Utilities.AppDomainUtils;
using System.Windows.Forms;



using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.Frame
{
    public class FrameAssemblyManager : MainAssemblyManagerBase
    {
        public static Func<MultiHostAssemblyInstanceInfo, UIApplication, Result> MakeNewAssemblyCallback;


        #region Private fields
        /// <summary>
        /// Transaction used for every change; it comes from the caller or is created by
        /// InitIfEmptyTransaction when null.
        /// </summary>
        private Transaction _tr;
        /// <summary>
        /// Set only when this class created _tr, so the finally block in MainAssemblyChanged
        /// commits only a transaction it opened itself.
        /// </summary>
        private bool _transactionWasEmptyAndWasInitalizedHere = false;
        #endregion


        #region constructors


        public FrameAssemblyManager(MainAssemblyAndCopies main, Transaction tr) : base(main)
        {

            this._tr = tr;

        }
        #endregion

        public override void MainAssemblyChanged()
        {
            try
            {
                // Runs first so that, if needed, the main and its copies are rebuilt before
                // anything below reads them.
                CheckAndFixSituationWhenMainAssemblieJumpedToOtherAssembly();


                if (_mainAssemblyAndCopies.MainAssemblie != null && _mainAssemblyAndCopies.AllAssembliesOfMainType.Any())
                {

                    if (_mainAssemblyAndCopies.AllAssembliesOfMainType.Any())
                    {
                        try
                        {
                            // With a caller's transaction this does nothing; otherwise it opens
                            // one, and the finally block below commits it.
                            InitIfEmptyTransaction(_mainAssemblyAndCopies);

                            if (!Progress.IsShown)
                            {
                                Progress.Show(Localization.GetString("messageManagingAssemblieCopies"), true);
                                Progress.SetStatus(string.Format(Localization.GetString("messageUpdatingMainAssembly"), _mainAssemblyTypeName));
                                Progress.ShowCancelButton();
                            }


                            var replacer = new FrameAssemblyRelacer(_mainAssemblyAndCopies.MainAssemblie, _tr);

                            IAssemlyChangeType manger = replacer;

                            // Registers the main with the replacer before any copy is touched; the
                            // replacer records its location and whether its members include host
                            // objects or parts.
                            manger.PreChangeType(_mainAssemblyAndCopies.MainAssemblie);

                            var newMainAssemblieSatateDuringChangingType = new AssemblyInstanceLocationState(_mainAssemblyAndCopies.MainAssemblie);

                            var mainDelta = this._mainAssemblieLocationStateBefore.GetDelata(newMainAssemblieSatateDuringChangingType);
                            
                          

                            mainDelta = XYZ.Zero;


                            replacer.SetMainAssemblyDelta(mainDelta);

                            // Every copy is given this type id, so after the loop all of them
                            // share the main's type.
                            var mainType = _mainAssemblyAndCopies.MainAssemblie.GetTypeId();



                            int counter = 0;
                            for (int i = 0; i < _mainAssemblyAndCopies.AllAssembliesOfMainType.Count; i++)
                            {
                                var assemblie = _mainAssemblyAndCopies.AllAssembliesOfMainType[i];

                                // counter runs from 1 to Count and includes the main, e.g. 5
                                // assemblies show "1 of 5" through "5 of 5" though only 4 are
                                // changed.
                                Progress.SetStatus($"Managing {++counter} of {_mainAssemblyAndCopies.AllAssembliesOfMainType.Count} assemblies of type: {_mainAssemblyTypeName}");


                                // The main itself is skipped but still counted, and the view is
                                // still refreshed on its pass.
                                if (assemblie.Id != _mainAssemblyAndCopies.MainAssemblie.Id)
                                {
                                    // Cancel is checked before each copy and again after its mark
                                    // is restored, so a return never falls between ChangeType and
                                    // writing the flag and mark.
                                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                                    {
                                        return;
                                    }


                                    manger.PreChangeType(assemblie);

                                    // The mark is read before ChangeType because the replace path
                                    // deletes this assembly; it is written back to the resulting
                                    // main element after the commit, on both paths.
                                    var mark = ParameterUtilsAc.GetMark(assemblie.GetMainElementOfAssembly());

                                    assemblie = manger.ChangeType(assemblie, mainType);

                                    // ChangeType can return a different instance when the copy is
                                    // deleted and replaced, so the list entry is swapped to keep
                                    // later steps and PostChangeType on a live element.
                                    _mainAssemblyAndCopies.AllAssembliesOfMainType[i] = assemblie;



                                    // Moves the assembly 0.01 along its own Y axis and then
                                    // straight back, so its net position is unchanged.
                                    TransformationUtils.MoveElement(assemblie, assemblie.GetTransform().BasisY * 0.01);
                                    TransformationUtils.MoveElement(assemblie, assemblie.GetTransform().BasisY.Negate() * 0.01);

                                    // Commits the type change and starts the transaction again
                                    // before the flag and mark are written onto the resulting
                                    // assembly.
                                    _tr.CommitAndStartAgain();


                                    // Whether changed in place or made from the main, the copy is
                                    // flagged as not being the main assembly.
                                    ParameterUtilsAc.SetParameterValue(assemblie, GLOBAL_PARAMETERS.IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY, false);
                                    ParameterUtilsAc.SetMark(assemblie.GetMainElementOfAssembly(), mark);

                                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                                    {
                                        return;
                                    }


                                }

                                _mainAssemblyAndCopies.MainAssemblie.Document.RefreshActiveView();


                            }

                            // Commits the last copy's changes before the main's name is updated
                            // and the post step runs.
                            _tr.CommitAndStartAgain();

                            // Updates the main's assembly name from the info read off the main and
                            // from its main element, as a Frame assembly.
                            FrameAssemblyUpdater.UpdateAssemblyNameFramingTools(MultiHostAssemblyInstanceInfo.GetFromAssembly(_mainAssemblyAndCopies.MainAssemblie, FrameAssemblyType.Frame), _mainAssemblyAndCopies.MainAssemblie.GetMainElementOfAssembly(), true, FrameAssemblyType.Frame);
                            // For FrameAssemblyRelacer this moves the in-place copies by the
                            // main's delta, then writes the main's stored info onto every assembly
                            // in the list, the main included.
                            manger.PostChangeType(_mainAssemblyAndCopies.AllAssembliesOfMainType);

                        }
                        finally
                        {
                            // A transaction opened here is committed in this block, also after a
                            // user cancel, so the copies handled so far stay changed.
                            if (_transactionWasEmptyAndWasInitalizedHere)
                            {
                                TransactionUtilities.Commit(_tr);
                            }


                            // Hides the progress window even when it was already shown by a caller
                            // before this method ran.
                            if (Progress.IsShown)
                            {
                                Progress.Hide(true);
                            }

                        }
                    }
                }
            }
            catch
            { }

        }

        /// <summary>
        /// When the main assembly has no assembly views, the main-and-copies set is rebuilt from
        /// the current main with GetMainAssemblieByOwningViews as the selector, and the cached type
        /// name is refreshed from the new main.
        /// </summary>
        private void CheckAndFixSituationWhenMainAssemblieJumpedToOtherAssembly()
        {
            try
            {
                var assVies = _mainAssemblyAndCopies.MainAssemblie.GetAllAssemblyViews();
                if (assVies.Count == 0)
                {
                    _mainAssemblyAndCopies = new MainAssemblyAndCopies(_mainAssemblyAndCopies.MainAssemblie, FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews);
                    _mainAssemblyTypeName = _mainAssemblyAndCopies.MainAssemblie.AssemblyTypeName;
                }

            }
            catch
            { }
        }

        public void UpdateMainAssembly()
        {
            FrameAssemblyUpdater.UpdateFrameAssembly(_mainAssemblyAndCopies.MainAssemblie);
        }

        /// <summary>
        /// Leaves the manager with no main and no copies; a later MainAssemblyChanged then changes
        /// nothing.
        /// </summary>
        public void Clear()
        {
            _mainAssemblyAndCopies.MainAssemblie = null;
            _mainAssemblyAndCopies.AllAssembliesOfMainType = new List<AssemblyInstance>();
        }

        /// <summary>
        /// Takes the frame from the selected stud and lets the user pick an assembly, which must be
        /// valid and the main of its type; the single frame host of its members must also be the
        /// frame's parent host. Only then are the frame elements added, the configuration
        /// persisted, the global transaction committed and the copies updated. The not-main or
        /// not-valid case shows a message; other mismatches end silently.
        /// </summary>
        public static void AttachFrameToAssembly(UIDocument uiDoc)
        {
            try
            {


                var frameFromStuds = WallStudSelectionManager.GetSingleFrameFromStud(uiDoc);

                if (frameFromStuds != null && frameFromStuds.Frames.Any())
                {


                    var select = uiDoc.PromptUserToSelectInModel(Autodesk.Revit.UI.Selection.ObjectType.Element,
                          new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(BuiltInCategory.OST_Assemblies), FramingLocalizationUtils.GetString("messageSelectAssembly"));

                    if (select is AssemblyInstance assemblyInstance)
                    {


                        var mass = new MainAssemblyAndCopies(assemblyInstance, GLOBAL_SETTINGS.FramingMainAssemblyCallback);

                        if (mass.IsValid() && mass.MainAssemblie.Id == assemblyInstance.Id)
                        {


                            var hostOfFrames = GLOBAL_STATE.GetSingleFrameHostFromElements(assemblyInstance.GetMembers());

                            if (hostOfFrames != null)
                            {
                                var framingHost = frameFromStuds.Frames[0].CommonWallFrameInfo.GetFrameHost(uiDoc.Document);

                                if (framingHost != null && framingHost.ParentHost.Id == hostOfFrames.Id)
                                {

                                    // Uses the global transaction, so InitIfEmptyTransaction only
                                    // creates one if that is null.
                                    var a = new FrameAssemblyManager(mass, GlobalTransaction.Transaction);
                                    var members = FrameAssemblyUtilities.GetAllFrameElementsAsInFramingAssembly(frameFromStuds.FrameHost, true, true);

                                    AssemblyUtils.AddMembers(ref assemblyInstance, members);

                                    var info = assemblyInstance.Get().AssemblyConfiguration;
                                    // The assembly's configuration is read and persisted back onto
                                    // it after the new members are added.
                                    FrameAssemblyInfo.PeristStatic(assemblyInstance, info);

                                    // Commits before MainAssemblyChanged so the added members are
                                    // already in the document when the copies are brought in line
                                    // with the main.
                                    GlobalTransaction.CommitTransactionWallPlus();


                                    a.MainAssemblyChanged();
                                }
                            }
                        }
                        else
                        {
                            MessageBoxUtilities.ShowMessage1("Selected Assembly is not Main Assembly", MessageBoxIcon.Exclamation);
                        }
                    }
                }


            }
            catch
            { }
        }

        /// <summary>
        /// Creates, starts and restarts a transaction on the main's document, with
        /// FramingFailuresPreprocessor attached, only when none exists. The flag is set last, so if
        /// any step throws it stays false and the finally block in MainAssemblyChanged commits
        /// nothing.
        /// </summary>
        private void InitIfEmptyTransaction(MainAssemblyAndCopies main)
        {
            if (_tr == null)
            {
                try
                {

                    _tr = new Transaction(main.MainAssemblie.Document, "Assembly - " + ConfigAppDomain.GetComponentDisplayName());


                    IFailuresPreprocessor preproccess = new FramingFailuresPreprocessor();

                    FailureHandlingUtilities.SetFailureHandling(ref _tr, preproccess);

                    _tr.Start();

                    _tr.CommitAndStartAgain();

                    _transactionWasEmptyAndWasInitalizedHere = true;
                }
                catch
                { }
            }
        }
    }
}
