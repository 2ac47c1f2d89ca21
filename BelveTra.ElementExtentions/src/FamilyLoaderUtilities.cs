/*
 * Loads Revit family files into a document and reports each outcome through a ref
 * LoadFamilyResult. The path-based loaders check that the file exists, call Document.LoadFamily or
 * Document.LoadFamilySymbol (optionally with an IFamilyLoadOptions, defaulting to
 * SampleFamilyLoadOptions), and can show localized message boxes. The UIApplication overloads
 * forward to the active document, and LoadAllRFAFromLibrary runs the per-file loaders over a
 * folder listing with a progress window. LoadFamilyToOtherDocument opens a family for editing,
 * commits a dummy edit and loads that copy into another document. Caught exceptions are swallowed,
 * so failures surface as a null return.
 */
using Ac.Mui;
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions.FamilyLoaderOptions;
using BelveTra.ElementUtils;
using BelveTra.Utilities.FileUtils;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelveTra;
using System.Collections.Generic;

namespace BelveTra.ElementExtentions
{
    public class FamilyLoaderUtilities
    {
        /// <summary>
        /// Looks for an existing type whose name equals SymbolName and whose family name equals the
        /// file name without extension ("Pipe Tee.rfa" gives "Pipe Tee"). A match is returned with
        /// AlreadyExists and nothing is loaded. Otherwise only the named type is loaded from the
        /// file. ShowMessage only affects the missing-file case.
        /// </summary>
        public static FamilySymbol LoadFamilySymbol(Document doc, string fullPathToRfaFile, string SymbolName, bool ShowMessage, ref LoadFamilyResult resultCode, string messageFormTitle)
        {
            FamilySymbol ToLoadSymbol = null;

            if (File.Exists(fullPathToRfaFile))
            {
                try
                {
                    string familyName = Path.GetFileNameWithoutExtension(fullPathToRfaFile);

                    // Every FamilySymbol in the document is collected, and the name match is then
                    // done in memory.
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    List<FamilySymbol> allSymbols = collector.OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().ToList();
                    IEnumerable<FamilySymbol> selectedFamilySymbols = allSymbols.Where(symbol => symbol.Name == SymbolName && symbol.Family.Name == familyName);

                    if (selectedFamilySymbols != null &&
                        selectedFamilySymbols.Count() > 0)
                    {
                        resultCode = LoadFamilyResult.AlreadyExists;
                        return selectedFamilySymbols.First();
                    }

                    // Loading is reached only when no matching type was found. A false return from
                    // Revit falls through to AlreadyExistsOrRevitFailed and null.
                    if (ToLoadSymbol == null &&
                        doc.LoadFamilySymbol(fullPathToRfaFile, SymbolName, out ToLoadSymbol))
                    {
                        resultCode = LoadFamilyResult.Loaded;
                        return ToLoadSymbol;
                    }

                    resultCode = LoadFamilyResult.AlreadyExistsOrRevitFailed;
                    return null;
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    // A Revit InvalidOperationException gets its own code. Any other exception is
                    // swallowed, leaving resultCode as the caller passed it.
                    resultCode = LoadFamilyResult.ErrorInvalidOperationException;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                resultCode = LoadFamilyResult.FileNotFound;
                if (ShowMessage)
                {
                    MessageBox.Show(Localization.GetString("messageLoadFamily003", fullPathToRfaFile), messageFormTitle);
                }
            }

            // Reached only after a caught exception or a missing file, so ToLoadSymbol is still
            // null here.
            return ToLoadSymbol;
        }

        /// <summary>
        /// Needs an active UI document: its Document is read here, outside any try, before the call
        /// is forwarded.
        /// </summary>
        public static Family LoadFamily(
            UIApplication application,
            string FileName,
            bool ShowMessage,
            ref LoadFamilyResult resultCode,
            string messageFormTitle,
            bool showFileNotFoundMessage = false
            )
        {
            return LoadFamily(application.ActiveUIDocument.Document, FileName, ShowMessage, ref resultCode, messageFormTitle, showFileNotFoundMessage);
        }

        /// <summary>
        /// Loads the whole family without IFamilyLoadOptions. A false return from Revit, which it
        /// gives for example when the family is already loaded, becomes AlreadyExistsOrRevitFailed.
        /// ShowMessage reports success, failure and a missing file.
        /// </summary>
        public static Family LoadFamily(Document doc, string FileName, bool ShowMessage, ref LoadFamilyResult resultCode, string messageFormTitle,  bool showFileNotFoundMessage = false)
        {
            try
            {
                Family family = null;

                if (File.Exists(FileName))
                {
                    if (doc.LoadFamily(FileName, out family))
                    {
                        resultCode = LoadFamilyResult.Loaded;
                        if (ShowMessage)
                        {
                            MessageBox.Show(Localization.GetString("messageLoadFamily001", FileName), messageFormTitle);
                        }
                        return family;
                    }
                    else
                    {
                        resultCode = LoadFamilyResult.AlreadyExistsOrRevitFailed;
                        if (ShowMessage)
                        {
                            MessageBox.Show(Localization.GetString("messageLoadFamily002", FileName), messageFormTitle);
                        }
                      
                    }
                }
                else
                {
                    resultCode = LoadFamilyResult.FileNotFound;
                    // The non-short-circuit | evaluates both flags, so either one being true shows
                    // the missing-file message.
                    if (ShowMessage | showFileNotFoundMessage)
                    {
                        MessageBox.Show(Localization.GetString("messageLoadFamily003", FileName), messageFormTitle);
                    }
                 
                }
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                resultCode = LoadFamilyResult.ErrorInvalidOperationException;
            }
            catch (Exception)
            {
            }
            // Every path that does not return the loaded family ends here, including caught
            // exceptions.
            return null;
        }

        /// <summary>
        /// Forwards to the Document overload with the active document and no load options, so
        /// SampleFamilyLoadOptions is used.
        /// </summary>
        public static Family LoadFamilyOverwriteExisting(UIApplication application, string FileName, bool ShowMessage, ref LoadFamilyResult resultCode, string messageFormTitle)
        {
            return LoadFamilyOverwriteExisting(application.ActiveUIDocument.Document, FileName, ShowMessage, ref resultCode, messageFormTitle);
        }

        /// <summary>
        /// Same loading path as LoadFamilyOverwriteExisting; only the IFamilyLoadOptions handed to
        /// Revit differs.
        /// </summary>
        public static Family LoadFamilyDoNotOverwriteParameters(Document doc, string fileName, bool showMessage, ref LoadFamilyResult resultCode, string messageFormTitle)
        {
            return LoadFamilyOverwriteExisting(doc, fileName, showMessage, ref resultCode, messageFormTitle, new FamilyLoadOptionsDoNotOvewrite());
        }

        /// <summary>
        /// The IFamilyLoadOptions governs how Revit treats a family already present in the
        /// document, and null falls back to SampleFamilyLoadOptions. Unlike LoadFamily, every
        /// exception type is caught without setting a code, so resultCode keeps its prior value.
        /// </summary>
        public static Family LoadFamilyOverwriteExisting(Document doc, string FileName, bool ShowMessage, ref LoadFamilyResult resultCode, string messageFormTitle, IFamilyLoadOptions familyLoadOptions = null)
        {
            try
            {
                Family family = null;
                if (File.Exists(FileName))
                {
                    if (familyLoadOptions == null)
                    { familyLoadOptions = new SampleFamilyLoadOptions(); }
                    if (doc.LoadFamily(FileName, familyLoadOptions, out family))
                    {
                        resultCode = LoadFamilyResult.Loaded;
                        if (ShowMessage)
                        {
                            MessageBox.Show(Localization.GetString("messageLoadFamily001", FileName), messageFormTitle);
                        }
                        return family;
                    }
                    else
                    {
                        resultCode = LoadFamilyResult.AlreadyExistsOrRevitFailed;
                        if (ShowMessage)
                        {
                            MessageBox.Show(Localization.GetString("messageLoadFamily002", FileName), messageFormTitle);
                        }
                        
                    }
                }
                else
                {
                    resultCode = LoadFamilyResult.FileNotFound;
                    if (ShowMessage)
                    {
                        MessageBox.Show(Localization.GetString("messageLoadFamily003", FileName), messageFormTitle);
                    }
                  
                }
            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// The result code lives in a local and is dropped, so callers learn of failure only from a
        /// null return.
        /// </summary>
        public static FamilySymbol LoadFamilySymbolOverwriteParameters(Document doc, string fullPathToRfaFile, string typeName)
        {
            LoadFamilyResult resultCode = LoadFamilyResult.Unknown;
            return LoadFamilySymbol(
                doc,
                fullPathToRfaFile,
                typeName,
                new SampleFamilyLoadOptions(),
                ref resultCode
                );
        }

        /// <summary>
        /// Same as LoadFamilySymbolOverwriteParameters but with FamilyLoadOptionsDoNotOvewrite, and
        /// likewise only null signals failure.
        /// </summary>
        public static FamilySymbol LoadFamilySymbolDoNotOverwriteParameters(Document doc, string fullPathToRfaFile, string typeName)
        {
            LoadFamilyResult resultCode = LoadFamilyResult.Unknown;
            return LoadFamilySymbol(
                doc,
                fullPathToRfaFile,
                typeName,
                new FamilyLoadOptionsDoNotOvewrite(),
                ref resultCode
                );
        }

        /// <summary>
        /// Loads one named type from the file. Null options fall back to SampleFamilyLoadOptions.
        /// Any exception is swallowed, leaving resultCode unchanged and returning null.
        /// </summary>
        public static FamilySymbol LoadFamilySymbol(Document doc, string fullPathToRfaFile, string typeName, IFamilyLoadOptions familyLoadOptions, ref LoadFamilyResult resultCode)
        {
            try
            {
                if (File.Exists(fullPathToRfaFile))
                {
                    if (familyLoadOptions == null)
                    { familyLoadOptions = new SampleFamilyLoadOptions(); }

                    FamilySymbol loadedFamilySymbol;
                    if (doc.LoadFamilySymbol(fullPathToRfaFile, typeName, familyLoadOptions, out loadedFamilySymbol))
                    {
                        resultCode = LoadFamilyResult.Loaded;
                        return loadedFamilySymbol;
                    }
                    else
                    {
                        resultCode = LoadFamilyResult.AlreadyExistsOrRevitFailed;
                        
                    }
                }
                else
                {
                    resultCode = LoadFamilyResult.FileNotFound;
                  
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Lists files in folderToLoadFrom through FileListProvider and loads each one, choosing
        /// the overwriting or non-overwriting loader per overiteParameters. With formLoadCommand,
        /// an empty listing ends the call early, after optionally showing notFoundMessage. Errors
        /// are swallowed, and the progress window is closed in finally.
        /// </summary>
        public static void LoadAllRFAFromLibrary(
            Document doc,
            string folderToLoadFrom,
            bool formLoadCommand = false,
            string notFoundMessage = "",
            string messageFormTitle = "",
            bool showProgress = true,
            SearchOption searchOption = SearchOption.TopDirectoryOnly,
            bool overiteParameters = true,
            bool additionalCheckForRvtIfNonFound = false
            )
        {
            try
            {
                // Kept false, so the per-file loaders never pop a message box for each file during
                // a batch.
                bool showResult = false;
               
                // A single code variable is shared by all files and overwritten on each load; it
                // is not read after the loop.
                LoadFamilyResult resultCode = LoadFamilyResult.Unknown;

                FileListProvider flp = new FileListProvider(folderToLoadFrom, searchOption);

                List<string> FileList = flp.GetObjectsFromPath();
               
                // The not-found branch runs only for formLoadCommand. Otherwise an empty list
                // loads nothing, and a null list skips the loop.
                if (formLoadCommand)
                {
                    if (FileList == null || FileList.Count == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(notFoundMessage))
                        {
                            bool showMessage = true;
                            // When enabled, the message is suppressed if the same folder and
                            // search option list any .rvt files.
                            if(additionalCheckForRvtIfNonFound)
                            {
                                FileListProvider rvtFileListProvider = new FileListProvider(folderToLoadFrom, searchOption, "*.rvt");
                                List<string> rvtFileList = rvtFileListProvider.GetObjectsFromPath();
                                showMessage = rvtFileList.Count == 0;
                            }
                            if (showMessage)
                            {
                                // The progress window is hidden before the message box is shown.
                                Progress.Hide();
                                MessageBox.Show(notFoundMessage, messageFormTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                        // An empty listing under formLoadCommand always returns here, whether or
                        // not a message was shown.
                        return;
                    }
                }

                if (FileList != null)
                {
                    if(showProgress)
                    {
                        Progress.Show(Localization.GetString("messageLoadingFamiliesAndSchedules"), true);
                        // The step count equals the file count: 12 files give 12 ProgressNext
                        // calls, one per loop pass.
                        Progress.ProgressInit(FileList.Count);
                    }
                    

                    foreach (string familyPath in FileList)
                    {
                        if (showProgress)
                        { Progress.SetStatus(string.Format(Localization.GetString("messageLoadingFamily"), familyPath)); }

                        if(overiteParameters)
                        {
                            LoadFamilyOverwriteExisting(doc, familyPath, showResult, ref resultCode, messageFormTitle);
                        }
                        else
                        {
                            LoadFamilyDoNotOverwriteParameters(
                                doc,
                                familyPath,
                                showResult,
                                ref resultCode,
                                messageFormTitle
                                );
                        }
                      
                        if (showProgress)
                        { Progress.ProgressNext(); }
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs after normal completion, after the early return and after a swallowed
                // exception, so a shown progress window is closed in each case.
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }
        }

        /// <summary>
        /// Copies a family from its own document into loadToDocument. Returns null when either
        /// argument is null, when both documents are equal, when EditFamily gives null, or when
        /// anything throws.
        /// </summary>
        public static Family LoadFamilyToOtherDocument(Family family, Document loadToDocument)
        {
            try
            {
                if (family != null && loadToDocument != null)
                {
                    // A family that already belongs to the target document is not reloaded.
                    if (!family.Document.IsDocumentsEqual(loadToDocument))
                    {
                        var famLoadOptions = new SampleFamilyLoadOptions();
                        Document editDocument = family.Document.EditFamily(family);

                        if (editDocument != null)
                        {
                           
                            try
                            {
                                Family loadedFamily;

                                using (Transaction tr = new Transaction(editDocument, "Edit Family"))
                                {
                                    tr.Start();
                                    // A Yes/No parameter named by a fresh GUID cannot collide with
                                    // an existing parameter. It is added and then removed in two
                                    // commits of the same Transaction object, so the parameter set
                                    // ends unchanged while the family document holds committed
                                    // edits.
                                    var tmpParam = editDocument.FamilyManager.AddParameter(
                                       Guid.NewGuid().ToString(),
                                       GroupTypeId.AdskModelProperties,
                                       SpecTypeId.Boolean.YesNo,
                                       true);
                                    tr.Commit();
                                    tr.Start();
                                    editDocument.FamilyManager.RemoveParameter(tmpParam);
                                    tr.Commit();
                                }
                                
                                // Loads the edited family document into the target with
                                // SampleFamilyLoadOptions, and the resulting Family is returned.
                                loadedFamily = editDocument.LoadFamily(loadToDocument, famLoadOptions);

                                return loadedFamily;
                            }
                            finally
                            {
                                // The edit copy is closed without saving on every path, including
                                // when LoadFamily throws. The exception then reaches the outer
                                // empty catch, and null is returned.
                                editDocument.Close(false);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
