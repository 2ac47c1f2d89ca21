/*
 * Keeps the copies of a main Revit assembly in line with that main assembly after it changes.
 * Copies that would gain members are detected first, and the user is asked whether to split each
 * one off into its own new assembly or to delete the new members. Every remaining copy is then
 * switched to the main assembly's type, and its free views, mark and secondary detail views are
 * restored. The work runs inside the caller's transaction or, if none was given, inside one
 * created and committed here. Progress cancellation is checked between steps, and any exception
 * ends the current step without being reported.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.MessageBoxWpfTemplates;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.ProgressBar;
using Ac.Mui;
using BelveTra.Common.UI;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils.SmartAssemblySpecific;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager
{
    public class SmartAssembliesAssemblyManager : MainAssemblyManagerBase
    {
        /// <summary>
        /// Called for a copy that the user chose to split off. It returns true when that step was
        /// cancelled, and MakeNew then stops the conflict check.
        /// </summary>
        public static Func<AssemblyInstance, Transaction, bool> MakeNewAssemblyCallback;

        public static Func<AssemblyInstance, Transaction, bool> RecalculateAssemblyCallback;

        /// <summary>
        /// params(UIApplication uiapp)
        /// </summary>
        public static Action<UIApplication> SetUiAplication;

        /// <summary>
        /// params(List<SmartAssembliesSettingsVM> selectedDimensioningSettings, Transaction tr, Document doc)
        /// ev result is lambda of: params(DefaultWorkShopmanager context, List<Element> assemblyViewContents, Element mainAssemblyElem, List<View> viewsToAssembly, AssemblyInstance ai, bool dontMoveViewsIfPossible, bool fromTransactionUnsafeMethod)
        /// </summary>
        public static Func<List<SmartAssembliesSettingsVM>, Transaction, Document, Action<DefaultWorkShopmanager, List<Element>, Element, List<View>, AssemblyInstance, bool, bool>> GenerateCreateDimensionsCallBack;


        /// <summary>
        /// May be null when passed in; InitIfEmptyTransaction then fills it before
        /// MainAssemblyChanged does any work.
        /// </summary>
        private Transaction _tr;

        /// <summary>
        /// Static, so one value is shared by every manager. It is passed to the member gathering in
        /// WouldAssemblyChangeInThisUpdate.
        /// </summary>
        public static bool CurrentConfigIsT4R;

        /// <summary>
        /// False runs the conflict check from the constructor. True defers it into
        /// MainAssemblyChanged, after a transaction has been made sure of.
        /// </summary>
        private bool _checkForChangedCopiesAfteMmainAssemblyUpdate;

        /// <summary>
        /// Set only by InitIfEmptyTransaction. It decides whether this class commits _tr itself at
        /// the end of MainAssemblyChanged or on a cancel.
        /// </summary>
        private bool _transactionWasEmptyAndWasInitalizedHere = false;

        /// <summary>
        /// Becomes true as soon as any copy would gain members, whatever the user then answers.
        /// </summary>
        public bool HadConflictsAndWasResolved = false;

        public SmartAssembliesAssemblyManager(
            MainAssemblyAndCopies main,
            Transaction tr,
            ISmartDimensionsAvailableParameterFilters documentParametersProvider,
            bool checkForChangedCopiesAfterMainAssemblyUpdate = false) : base(main)
        {
            // The check below uses whatever transaction was passed in, which may still be null at
            // this point.
            _checkForChangedCopiesAfteMmainAssemblyUpdate = checkForChangedCopiesAfterMainAssemblyUpdate;

            _tr = tr;

            if (!_checkForChangedCopiesAfteMmainAssemblyUpdate)
            {
                CheckForChangedCopies();
            }
        }

        /// <summary>
        /// Walks the copies, asks about each one that would gain members, and either hands it to
        /// MakeNew or deletes its new members. Copies handed to MakeNew are removed from the list,
        /// so MainAssemblyChanged will not retype them.
        /// </summary>
        private void CheckForChangedCopies()
        {
            try
            {
                // Becomes true once the user ticks the "use for next conflict" box. After that,
                // the stored makeNewOrEqualize answer is applied to every later conflict without
                // asking again.
                bool cancelAllActions = false;
                bool makeNewOrEqualize = false;
                
                // Runs backwards because RemoveAt(i) below would otherwise shift the copies that
                // have not been visited yet.
                for (int i = _mainAssemblyAndCopies.AllAssembliesOfMainType.Count - 1; i >= 0; i--)
                {
                    var ass = _mainAssemblyAndCopies.AllAssembliesOfMainType[i];

                    // The main assembly is the reference for the comparison, so it is never
                    // checked against itself.
                    if (ass.Id != _mainAssemblyAndCopies.MainAssemblie.Id)
                    {
                        if (WouldAssemblyChangeInThisUpdate(ass, out var newMembers))
                        {
                            HadConflictsAndWasResolved = true;

                            bool wasMakeOrEqualize = false;
                            if (!cancelAllActions)
                            {
                                // True means the user answered Yes, which makes a new assembly. No
                                // and Cancel both return false.
                                wasMakeOrEqualize = PromtUserToMakeNewOrEqualizeToMain(ass, out cancelAllActions);
                                if (cancelAllActions)
                                {
                                    // The answer is only stored when the box was ticked, so later
                                    // copies reuse exactly this choice.
                                    makeNewOrEqualize = wasMakeOrEqualize;
                                }
                            }
                            else
                            {
                                wasMakeOrEqualize = makeNewOrEqualize;
                            }

                            if (wasMakeOrEqualize)
                            {
                                _mainAssemblyAndCopies.AllAssembliesOfMainType.RemoveAt(i);
                                // A true result from the callback ends the whole check, leaving
                                // the remaining copies unvisited.
                                bool wasCanceled = MakeNew(ass);
                                if (wasCanceled)
                                {
                                    return;
                                }
                                continue;
                            }
                            else
                            {
                                // After a Cancel that terminated the progress, the new members are
                                // kept and the loop stops here.
                                if (Progress.IsShown && Progress.WasTerminatedByUser)
                                {
                                    return;
                                }

                                // On No, the elements that would join the copy are deleted from
                                // the document, so the copy's member set stays as it was.
                                DocumentUtils.DeleteElements(newMembers, ass.Document);
                            }
                        }

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the callback's cancel flag, or false when no callback is set or it throws.
        /// Renaming and storing assembly info only happen after a callback that was not cancelled.
        /// </summary>
        private bool MakeNew(AssemblyInstance ass)
        {
            bool wasCanceled = false;
            try
            {
                if (MakeNewAssemblyCallback != null)
                {
                    wasCanceled = MakeNewAssemblyCallback(ass, _tr);
                    if (!wasCanceled)
                    {
                        FrameAssemblyUpdater.UpdateAssemblyName(ass, ass.GetMainElementOfAssembly(), true);
                        SmartAssembliesChangeTypeUtils.SetAssemblyInfo(AssemblyInfo.Get(ass), ass);
                    }
                }
            }
            catch (Exception)
            {
            }
            return wasCanceled;
        }

        /// <summary>
        /// The order matters here. First the main assembly is re-resolved, then a transaction is
        /// made sure of, then the optional conflict check runs, and only then is each copy retyped
        /// to the main type.
        /// </summary>
        public override void MainAssemblyChanged()
        {
            try
            {
                CheckAndFixSituationWhenMainAssemblieJumpedToOtherAssembly();

                if (_mainAssemblyAndCopies.MainAssemblie != null && _mainAssemblyAndCopies.AllAssembliesOfMainType.Any())
                {
                    InitIfEmptyTransaction(_mainAssemblyAndCopies);

                    if (_checkForChangedCopiesAfteMmainAssemblyUpdate)
                    {
                        CheckForChangedCopies();

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            // This return is outside the inner try, so the transaction started
                            // here has to be committed explicitly rather than by the finally
                            // block.
                            if (_transactionWasEmptyAndWasInitalizedHere)
                            {
                                TransactionUtilities.Commit(_tr);
                            }
                            return;
                        }
                    }

                    if (_mainAssemblyAndCopies.AllAssembliesOfMainType.Any())
                    {
                        try
                        {
                            // A progress bar opened by a caller is reused as it is, and only a new
                            // one gets a title and a cancel button.
                            if (!Progress.IsShown)
                            {
                                Progress.Show(Localization.GetString("messageManagingAssemblieCopies"), true);
                                Progress.SetStatus(string.Format(Localization.GetString("messageUpdatingMainAssembly"), _mainAssemblyTypeName));
                                Progress.ShowCancelButton();
                            }

                            SmartAssembliesAssemblyReplacer ch = new SmartAssembliesAssemblyReplacer(_mainAssemblyAndCopies.MainAssemblie, _tr);

                            SmartAssembliesAssemblyReplacer change = ch;

                            // The main assembly goes through the same pre-change step as the
                            // copies, before any copy is retyped.
                            change.PreChangeType(_mainAssemblyAndCopies.MainAssemblie);

                            AssemblyInstanceLocationState locationAfter = new AssemblyInstanceLocationState(_mainAssemblyAndCopies.MainAssemblie);
                            XYZ delta = _mainAssemblieLocationStateBefore.GetDelata(locationAfter);

                            delta = XYZ.Zero;

                            change.SetMainAssemblyDelta(delta);

                            var typeId = _mainAssemblyAndCopies.MainAssemblie.GetTypeId();
                            // The counter also counts the main assembly. With one main and two
                            // copies, the status reads 1, 2 and 3 of 3 even though only two copies
                            // change.
                            int counter = 0;
                            for (int i = 0; i < _mainAssemblyAndCopies.AllAssembliesOfMainType.Count; i++)
                            {
                                var ass = _mainAssemblyAndCopies.AllAssembliesOfMainType[i];
                                Progress.SetStatus($"Managing {++counter} of {_mainAssemblyAndCopies.AllAssembliesOfMainType.Count} assemblies of type: {_mainAssemblyTypeName}");

                                if (ass.Id != _mainAssemblyAndCopies.MainAssemblie.Id)
                                {
                                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                                    {
                                        // Returning inside the try still runs the finally block,
                                        // which commits the transaction if it was started here and
                                        // hides the progress bar.
                                        return;
                                    }

                                    change.PreChangeType(ass);

                                    // Free views are collected before ChangeType, because the
                                    // returned instance is a different object whose views must be
                                    // reattached afterwards.
                                    change.PreChangeGetFreeViews(ass);

                                    // The mark is read before the type change and written back
                                    // after it, so each copy keeps its own mark.
                                    string mark = ass.GetMainElementOfAssembly().GetMark();
                                    ass = change.ChangeType(ass, typeId);
                                    // ChangeType returns the instance that now stands for the
                                    // copy. Storing it back keeps the list valid for later steps
                                    // such as PostChangeType.
                                    _mainAssemblyAndCopies.AllAssembliesOfMainType[i] = ass;

                                    // The type change is committed before the views are
                                    // reattached. The transaction is then restarted so the rest of
                                    // the loop still has an open one.
                                    TransactionUtilities.CommitAndStartAgain(_tr);

                                    change.PostChangeSetFreeViews(ass);

                                    // A retyped copy gets the main flag cleared, so only the real
                                    // main assembly carries it.
                                    ass.SetParameterValue(GLOBAL_PARAMETERS.IS_ASSEMBLY_INSTANCE_MAIN_ASSEMBLY, false);
                                    ass.GetMainElementOfAssembly().SetMark(mark);

                                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                                    {
                                        return;
                                    }
                                }
                            }

                            // Runs only after all copies are retyped, so the secondary detail
                            // views are built against the new type.
                            UpdateFreeDetailViewsForSecondaryAssemblies();

                            TransactionUtilities.CommitAndStartAgain(_tr);

                            FrameAssemblyUpdater.UpdateAssemblyName(_mainAssemblyAndCopies.MainAssemblie, _mainAssemblyAndCopies.MainAssemblie.GetMainElementOfAssembly(), true);

                            // Receives the whole list, including the main assembly and the
                            // replaced copy instances.
                            change.PostChangeType(_mainAssemblyAndCopies.AllAssembliesOfMainType);
                        }
                        finally
                        {
                            // A transaction this class started in InitIfEmptyTransaction is
                            // committed here, also after a user cancel; one from the caller is
                            // left open for the caller to handle.
                            if (_transactionWasEmptyAndWasInitalizedHere)
                            {
                                TransactionUtilities.Commit(_tr);
                            }

                            if (Progress.IsShown)
                            {
                                Progress.Hide(true);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the detail views of every copy, but not of the main assembly, using the main
        /// assembly's configuration.
        /// </summary>
        private void UpdateFreeDetailViewsForSecondaryAssemblies()
        {
            try
            {
                var assInfo = AssemblyInfo.GetInstanceConfiguration(_mainAssemblyAndCopies.MainAssemblie);
                // An instance-specific configuration supplies its own dimension settings.
                // Otherwise the full set of dimensioning configs cached for the document is used.
                List<SmartAssembliesSettingsVM> dims = assInfo != null && assInfo.IsInstanceConfiguration
                    ? assInfo.DimensionConfigurations
                    : SmartAssembliesCache.GetAllDimensioningConfigsFull(_mainAssemblyAndCopies.MainAssemblie.Document);

                DefaultWorkShopmanager context = assInfo != null ? assInfo.Configuration : AssemblyInfo.GetAssemblyConfiguration(_mainAssemblyAndCopies.MainAssemblie);

                // Skipped when the configuration leaves detail views to a separate command.
                // Nothing is done either when no configuration is found.
                if (context != null && !context.AssemblyViewsConfig.CreateDetailViewsLaterWithOtherCommand)
                {
                    // GenerateCreateDimensionsCallBack is invoked directly here. If it is unset,
                    // the catch below ends this step with no views updated.
                    SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager multiAssemblyPlusFreeDetailViewsManager
                        = new SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager(
                            new UIDocument(_mainAssemblyAndCopies.MainAssemblie.Document),
                            _mainAssemblyAndCopies.MainAssemblie,
                            context,
                            GenerateCreateDimensionsCallBack(dims, _tr, _mainAssemblyAndCopies.MainAssemblie.Document));


                    multiAssemblyPlusFreeDetailViewsManager.UpdateSecondaryOnly((from x in _mainAssemblyAndCopies.AllAssembliesOfMainType
                                                                                 where x.Id != _mainAssemblyAndCopies.MainAssemblie.Id
                                                                                 select x).ToList());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A main assembly that owns no assembly views is taken to have moved onto another
        /// assembly's member. The main assembly and its copies are then resolved again by owning
        /// views, and the cached type name is refreshed.
        /// </summary>
        private void CheckAndFixSituationWhenMainAssemblieJumpedToOtherAssembly()
        {
            try
            {
                bool jumpedToMemberOfDifferentAssemblyNoColumn = _mainAssemblyAndCopies.MainAssemblie.GetAllAssemblyViews().Count == 0;

                if (jumpedToMemberOfDifferentAssemblyNoColumn)
                {
                    _mainAssemblyAndCopies = new MainAssemblyAndCopies(
                            _mainAssemblyAndCopies.MainAssemblie,
                            FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews);

                    _mainAssemblyTypeName = _mainAssemblyAndCopies.MainAssemblie.AssemblyTypeName;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Shows a Yes/No/Cancel dialog for a copy whose main element gained members, and returns
        /// true only for Yes. The out flag reports whether the user ticked the box to reuse this
        /// answer for later conflicts.
        /// </summary>
        public static bool PromtUserToMakeNewOrEqualizeToMain(AssemblyInstance ass, out bool useAnswerForNextConflicts)
        {
            Element otherMemberOfMoved = ass.GetMainElementOfAssembly();
            string otherMemberOfMovedMark = otherMemberOfMoved.GetMark();

            string message = string.Format(
                Localization.GetString("globalMessageSecondaryAssemblyChangedBase"),
                ass.AssemblyTypeName, otherMemberOfMoved.Category.Name, otherMemberOfMoved.GetFamilyAndTypeName(false), otherMemberOfMovedMark);

            message = message + "\n\n" + string.Format(Localization.GetString("globalMessageSecondaryAssemblyChangedDetail"), otherMemberOfMovedMark);

            SmartAssembliesMessageData vm = new SmartAssembliesMessageData();
            vm.Zero = ass.AssemblyTypeName;
            vm.One = otherMemberOfMoved.Category.Name;
            vm.Two = otherMemberOfMoved.GetFamilyAndTypeName(false);
            vm.Three = otherMemberOfMovedMark;

            vm.Four = "has new members.";
            vm.Five = otherMemberOfMovedMark;

            // Tells the dialog whether the main element's mark is still free to use as an assembly
            // type name.
            vm.AssemblyNameCanBeSetToDesired = AssemblyUtils.IsAssemblyTypeNameUnocuppied(ass.Document, otherMemberOfMovedMark);

            useAnswerForNextConflicts = false;
            
            bool wasShownprogressBarByUs = false;
            
            // A progress bar that is already visible is hidden so the dialog is not covered, and
            // it is shown again after the answer.
            if (Progress.IsShown)
            {
                wasShownprogressBarByUs = true;
                Progress.Hide(false);
            }

            Brite.Controls.MessageBoxExInfo info = new Brite.Controls.MessageBoxExInfo();
            info.FormOwner = new RevitOwnerWindowHandler();
            info.Text = message;
            info.Title = ConfigAppDomain.GetComponentDisplayName();
            info.Icon = Brite.Controls.MessageBoxExIcons.Question;
            info.Buttons = new List<Brite.Controls.MessageBoxExButton>()
                            {
                                new Brite.Controls.MessageBoxExButton("Yes", "_" + Localization.GetString("globalCaptionYes")),
                                new Brite.Controls.MessageBoxExButton("No", "_" + Localization.GetString("globalCaptionNo")),
                                new Brite.Controls.MessageBoxExButton("Cancel", "_" + Localization.GetString("buttonCancel")),
                            };

            info.UseOptionCheck = true;

            info.OptionCheckValue = false;
            info.OptionCheckText = Localization.GetString("globalCaptionUseForNextConflict");

            string answer = MessageBoxExWPF.Show(info, vm);

            // Read after the dialog closes, because the dialog writes the checkbox state back into
            // info.
            useAnswerForNextConflicts = info.OptionCheckValue.Value;

            // An empty answer, such as from closing the dialog, counts as Cancel and always marks
            // the progress as terminated.
            if (string.IsNullOrWhiteSpace(answer))
            {
                answer = "Cancel";
                Progress.WasTerminatedByUser = true;
            }

            if (wasShownprogressBarByUs)
            {
                Progress.Show(false);

                // A clicked Cancel marks the progress as terminated only when a progress bar was
                // visible before the dialog.
                if (answer == "Cancel")
                {
                    Progress.WasTerminatedByUser = true;
                }
            }

            return answer == "Yes";
        }

        /// <summary>
        /// Picks the main assembly from the current list by which assembly owns views, the same
        /// rule used for the re-resolve above.
        /// </summary>
        public override AssemblyInstance GetMainAssemblie()
        {
            return FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews(_mainAssemblyAndCopies.AllAssembliesOfMainType);
        }

        /// <summary>
        /// Example: current members {A, B} and gathered elements {A, B, C} give newMembers {C}, so
        /// the result is true. Any failure while gathering gives an empty list, so the result is
        /// false.
        /// </summary>
        public static bool WouldAssemblyChangeInThisUpdate(AssemblyInstance assembly, out List<Element> newMembers)
        {
            bool includeOpenings = GetIncludeOpeningsToAssembly(assembly);

            newMembers = GetSmartAssembliesNewMembers(assembly, CurrentConfigIsT4R, includeOpenings);

            return newMembers.Count > 0;
        }

        /// <summary>
        /// Falls back to false for a null assembly, a missing configuration or a thrown exception.
        /// </summary>
        public static bool GetIncludeOpeningsToAssembly(AssemblyInstance assembly)
        {
            bool includeOpenings = false;

            DefaultWorkShopmanager configMan = null;
            try
            {
                if (assembly != null)
                {
                    configMan = AssemblyInfo.GetAssemblyConfiguration(assembly);

                    if (configMan != null)
                    {
                        includeOpenings = configMan.AssemblyViewsConfig.IncludeOpeningsToAssembly;
                    }
                }
            }
            catch (Exception)
            {
            }

            return includeOpenings;
        }

        /// <summary>
        /// Gathers what a create or update of this assembly would include, starting from its main
        /// elements. It then keeps only the gathered elements whose Id matches no current member;
        /// duplicates are compared by Id, not by reference.
        /// </summary>
        public static List<Element> GetSmartAssembliesNewMembers(AssemblyInstance assembly, bool currentConfigIsT4R, bool includeOpeningsToAssembly)
        {
            List<Element> newMembers = new List<Element>();
            try
            {
                List<Element> assemblyMembers = new List<Element>();
                List<Element> mainElements = assembly.GetMainElementsOfAssembly(out assemblyMembers);

                List<Element> assemblyElements = mainElements.GetAssemblyElementsForCreateUpdateAssembly(currentConfigIsT4R, includeOpeningsToAssembly, assembly.Id, true);

                newMembers = (from x in assemblyElements where assemblyMembers.All(y => y.Id != x.Id) select x).ToList();
            }
            catch (Exception)
            {
            }

            return newMembers;
        }

        /// <summary>
        /// Acts only when no transaction was supplied. The new transaction gets the framing failure
        /// preprocessor and is started, and the flag is set so this class commits it later.
        /// </summary>
        private void InitIfEmptyTransaction(MainAssemblyAndCopies main)
        {
            if (_tr == null)
            {
                try
                {
                    _tr = new Transaction(_mainAssemblyAndCopies.MainAssemblie.Document, "Smart Assemblies");

                    FramingFailuresPreprocessor failures = new FramingFailuresPreprocessor();
                    FailureHandlingUtilities.SetFailureHandling(ref _tr, failures);

                    _tr.Start();
                    // Leaves the transaction open after this commit, so the later
                    // CommitAndStartAgain and Commit calls have an active transaction to work on.
                    TransactionUtilities.CommitAndStartAgain(_tr);

                    _transactionWasEmptyAndWasInitalizedHere = true;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
