/*
 * Turns selected elements of the pipe or duct category into native pipes or ducts. For each source
 * element it derives an InsertElementData (shape, sizes, two location points, origin element),
 * picks the first MEP curve type whose family name is listed for that shape, creates the curve on
 * a level, writes its sizes and then re-assigns its reference level from the start point's
 * elevation. InsertMepCurves drives the work in one of two ways: over the current selection in a
 * single transaction, or by repeated prompting with one transaction per pick, optionally deleting
 * each source element once its replacement exists. Every transaction is opened through
 * InitTransaction so the same failure preprocessor applies. CheckTransaction explains a commit
 * that ended rolled back by the document's pipe and duct size units, and Configure separately
 * edits the shared rule parameter set.
 */
namespace BelveTra.Revit.Extentions.IFC
{
    using System;
    using System.Collections.Generic;

    using System.Text;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using System.Windows.Forms;

    using BelveTra.ElementExtentions;
    using BelveTra.ElementUtils;
    using BelveTra.Geometry;
    using BelveTra.MepUtils;

    using Ac.ProgressBar;
    using Ac.Mui;
    using BelveTra.Revit.Extentions.Common.StorageClasses;
    using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
    using BelveTra.Revit.Extentions.Common.Forms;
    using BelveTra.Revit.Extentions.Utilities;
    using Autodesk.Revit.DB.Mechanical;
    using BelveTra.Utilities;

    public class IfcInsertElements
    {
        private UIApplication _uiApp;
        private Document _document;

        public IfcInsertElements(UIApplication uiApp)
        {
            this._uiApp = uiApp;
            // The active document is captured once, so every later type lookup, creation and
            // deletion targets the document that was active at construction; an active UI document
            // must exist when the instance is created.
            this._document = uiApp.ActiveUIDocument.Document;
        }

        public bool InsertMepCurve(InsertElementData insertElementData)
        {
            try
            {
                bool result = false;
                // Only the pipe and duct categories are handled; any other category leaves result
                // false, and an exception thrown by either insert is swallowed and reported as
                // false.
                switch (insertElementData.Category)
                {
                    case BuiltInCategory.OST_PipeCurves:
                        result = this.InsertPipe(insertElementData);
                        break;
                    case BuiltInCategory.OST_DuctCurves:
                        result = this.InsertDuct(insertElementData);
                        break;
                }

                return result;
            }
            catch (Exception)
            { 
            }


            return false;
        }

        private bool InsertPipe(InsertElementData insertElementData)
        {
            try
            {
                // The type is chosen by shape alone, as the first pipe type whose family name
                // appears in a shape list, so a family missing from the resource lists yields the
                // not-found message rather than some fallback type.
                PipeType pipeType = this.GetPipeType(insertElementData.Shape);
                if (pipeType == null)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messagePipeTypeNotFound"),
                        icon:MessageBoxIcon.Error,
                        bringToFront: true);
                    return false;
                }

                // This level is only a starting value; ChangeParameters later compares it with the
                // level found from the created pipe's start elevation and replaces it when the
                // names differ.
                ElementId levelId = LookupLevel(insertElementData, pipeType.Document);

                Pipe pipe = MepCurveUtils.NewPipe(pipeType, 
                    insertElementData.LocationPoints.Point0, 
                    insertElementData.LocationPoints.Point1, 
                    levelId, 
                    ElementId.InvalidElementId);
                if (pipe == null)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotInsertPipe"),
                        icon: MessageBoxIcon.Error,
                        bringToFront: true);
                    return false;
                }

                // to set the level to correct one
                MEPCurve mepCurve = pipe;
                // The pipe is passed through an MEPCurve variable because a ref argument must
                // match the parameter type exactly; ChangeParameters never reassigns it.
                this.ChangeParameters(ref mepCurve, insertElementData);

                return true;
            }
            catch (Exception)
            { 
            }

            return false;
        }

        /// <summary>
        /// Resolves the level in two steps: first the level reported by the element the data was
        /// created from, then, when that is absent or gives nothing, the level found for the start
        /// point. A failure in the second lookup is swallowed, so InvalidElementId can still be
        /// returned and is then passed to the creation call.
        /// </summary>
        private static ElementId LookupLevel(InsertElementData insertElementData, Document doc)
        {
            ElementId levelId = ElementId.InvalidElementId;
            if (insertElementData.CreatedFrom != null)
            {
                Level level = insertElementData.CreatedFrom.GetLevelByElementInfoCS();
                if (level != null)
                {
                    levelId = level.Id;
                }
            }
            if (levelId == ElementId.InvalidElementId)
            {
                try
                {
                    Level level = LevelUtils.GetLevelFromStartPoint(insertElementData.LocationPoints.Point0, doc);
                    if (level != null)
                    {
                        levelId = level.Id;
                    }
                }
                catch { }
            }

            return levelId;
        }

        private PipeType GetPipeType(Shape shape)
        {
            try
            {
                // Types are scanned in collector order and the first match wins, so with several
                // types of matching families the choice depends on that order; no match or any
                // exception gives null.
                List<Element> pipeTypes = CollectorUtils.GetElementTypesOfClass(this._document, typeof(PipeType));

                PipeType result = null;
                foreach (Element type in pipeTypes)
                {
                    if (type is PipeType t)
                    {
                        if (this.GetMEPCurveTypeShape(t) == shape)
                        {
                            result = t;
                            break;
                        }
                    }
                }

                return result;
            }
            catch (Exception)
            {
            }

            return null;
        }

        private bool InsertDuct(InsertElementData insertElementData)
        {
            try
            {
                // The same selection rule as for pipes, applied to duct types; an oval shape can
                // be matched here through the oval family list, although ChangeParameters writes
                // no dimensions for it.
                DuctType ductType = this.GetDuctType(insertElementData.Shape);
                if (ductType == null)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageDuctTypeNotFound"),
                        icon: MessageBoxIcon.Error,
                        bringToFront: true);
                    return false;
                }

                ElementId levelId = LookupLevel(insertElementData, this._document);

                Duct duct = MepCurveUtils.NewDuct(this._document, ElementId.InvalidElementId, ductType.Id,
                    levelId, insertElementData.LocationPoints.Point0, insertElementData.LocationPoints.Point1);
                if (duct == null)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCannotInsertDuct"),
                        icon: MessageBoxIcon.Error,
                        bringToFront: true);
                    return false;
                }

                MEPCurve mepCurve = duct;
                this.ChangeParameters(ref mepCurve, insertElementData);

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Writes the sizes from the data, then moves the curve to the level matching its start
        /// point's elevation. The regenerations run only when refresh is true, and both shown
        /// callers use the default false. Any exception, including a null level from the elevation
        /// lookup, ends the method silently, so sizes already written remain while the level may be
        /// unchanged.
        /// </summary>
        private void ChangeParameters(ref MEPCurve mepCurve, InsertElementData insertElementData, bool refresh = false)
        {
            try
            {
                if (refresh)
                {
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(this._document);
                }
                switch (insertElementData.Shape)
                {
                    case Shape.Rectangular:
                        // For rectangles Dimention1 is the width and Dimention0 the height; e.g.
                        // data with Dimention0 = 0.5 and Dimention1 = 1.0 gives a curve 1.0 wide
                        // and 0.5 high.
                        ParameterUtilsAc.SetParameterValue(mepCurve, BuiltInParameter.RBS_CURVE_WIDTH_PARAM, insertElementData.Dimention1);
                        ParameterUtilsAc.SetParameterValue(mepCurve, BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, insertElementData.Dimention0);
                        break;
                    case Shape.Round:
                        // Both the duct diameter and the pipe diameter parameter receive
                        // Dimention0, so this one branch serves ducts and pipes alike; an oval
                        // shape matches no case and gets no size written.
                        ParameterUtilsAc.SetParameterValue(mepCurve, BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, insertElementData.Dimention0);
                        ParameterUtilsAc.SetParameterValue(mepCurve, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, insertElementData.Dimention0);
                        break;
                }

                if (refresh)
                {
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(this._document);
                }
                // level && offset
                Curve curve = LocationUtils.GetLocationCurveCurve(mepCurve);
                // Only the start point (end index 0) decides the level; the elevation of the other
                // end is not considered.
                XYZ xyz = CurveUtils.GetEndPoint(curve, 0);
                Level level = LevelUtils.GetLevelByElevation(xyz.Z, true, this._document, true);
                // Levels are compared by name, so ReferenceLevel is written only when the found
                // level differs from the current one.
                if (level.Name != mepCurve.ReferenceLevel.Name)
                {
                    mepCurve.ReferenceLevel = level;
                }

                if (refresh)
                {
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(this._document);
                }
            }
            catch (Exception)
            {
            }
        }

        private DuctType GetDuctType(Shape shape)
        {
            try
            {
                // Mirrors GetPipeType over DuctType: first type in collector order whose family
                // name maps to the requested shape, otherwise null.
                List<Element> ductTypes = CollectorUtils.GetElementTypesOfClass(this._document, typeof(DuctType));

                DuctType result = null;
                foreach (Element type in ductTypes)
                {
                    if (type is DuctType t)
                    {
                        if (this.GetMEPCurveTypeShape(t) == shape)
                        {
                            result = t;
                            break;
                        }
                    }
                }

                return result;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Classifies a type by its family name only, using exact, case-sensitive equality against
        /// four name lists held in resources, tested in the order rectangular, round, oval, pipe;
        /// the first list containing the name wins. Pipe family names map to Round, which is how
        /// GetPipeType finds pipe types for round data. A name found in no list, or any failure,
        /// gives Undefined.
        /// </summary>
        private Shape GetMEPCurveTypeShape(MEPCurveType type)
        {
            try
            {
                Shape shape = Shape.Undefined;
                string family = ParameterUtilsAc.GetParameterValueString(type, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);

                // rectangular
                string[] names = StringUtils.GetParsedStringData(IfcShapeNames.RectangularDuct);
                foreach (string ductName in names)
                {
                    if (ductName == family)
                    {
                        return Shape.Rectangular;
                    }
                }

                // round
                names = StringUtils.GetParsedStringData(IfcShapeNames.RoundDuct);
                foreach (string ductName in names)
                {
                    if (ductName == family)
                    {
                        return Shape.Round;
                    }
                }

                // oval
                names = StringUtils.GetParsedStringData(IfcShapeNames.OvalDuct);
                foreach (string ductName in names)
                {
                    if (ductName == family)
                    {
                        return Shape.Oval;
                    }
                }

                // pipe
                names = StringUtils.GetParsedStringData(IfcShapeNames.PipeTypes);
                foreach (string pipeName in names)
                {
                    if (pipeName == family)
                    {
                        return Shape.Round;
                    }
                }

                return shape;
            }
            catch (Exception)
            { 
            }

            return Shape.Undefined;
        }

        /// <summary>
        /// The user first chooses whether source elements are deleted after conversion, and Cancel
        /// stops before anything is changed. When elements of the category are already selected,
        /// they are all converted in one transaction; when none are, the user picks elements one at
        /// a time until the prompt returns nothing.
        /// </summary>
        public Result InsertMepCurves(BuiltInCategory category, string transactionName)
        {            
            try
            {
                bool deleteSelectedElements = false;
                DialogResult deleteDialog = MessageBoxUtilities.ShowTextYesNoCancel(Localization.GetString("messageDeleteElements"));
                if (deleteDialog == DialogResult.Cancel)
                {
                    return Result.Cancelled;
                }
                if (deleteDialog == DialogResult.Yes)
                {
                    deleteSelectedElements = true;
                }

                // get selection && filter
                List<Element> selectedElements = SelectionUtils.GetElementsSelected(this._uiApp, category, typeof(FamilyInstance));
                if (selectedElements.Count == 0)
                {
                    // Each pick gets its own transaction, so earlier picks stay committed when a
                    // later one fails. Ending the prompt returns Succeeded, while a pick that
                    // cannot be converted shows a warning, rolls back only that pick and ends with
                    // Cancelled.
                    while (true)
                    {
                        Transaction tr = this.InitTransaction(transactionName);
                        try
                        {
                            IfcFilter ifcFilter = new IfcFilter(new[] { category }, false);
                            string message = Localization.GetString("globalCaptionSelectElement");
                            Element element = SelectionUtils.PromptUserToSelectInModel(this._uiApp.ActiveUIDocument, ObjectType.Element, ifcFilter, message, true);
                            if (element == null)
                            {
                                tr.RollBack();
                                return Result.Succeeded;
                            }

                            if (!this.InsertMepCurve(deleteSelectedElements, element, category))
                            {
                                MessageBoxUtilities.ShowMessage1(Localization.GetString("messageCantConvertIfcGeometryToComplicated"),
                                    icon: MessageBoxIcon.Warning, bringToFront: true);
                                tr.RollBack();
                                return Result.Cancelled;
                            }
                            tr.Commit();

                            // A commit can still end in a rollback through failure handling;
                            // CheckTransaction then either reports a unit problem and stops, or
                            // returns true and the loop prompts again.
                            if (!this.CheckTransaction(ref tr))
                            {
                                return Result.Cancelled;
                            }
                        }
                        catch
                        {
                            // An exception rolls back only the current pick, and the loop
                            // continues with a new prompt.
                            tr.RollBack();
                        }
                    }
                }

                ProgressUtilities.Show(Localization.GetString("globalCaptionProceedingData"));
                int nSel = selectedElements.Count;
                int actualNumber = 0;
                Progress.ProgressInit(nSel);
                Progress.ShowCancelButton();

                // One transaction covers the whole batch, so cancelling through the progress bar
                // rolls back every conversion and deletion made so far.
                Transaction transaction = this.InitTransaction(transactionName);
                try
                {
                    int cbProceeded = 0;
                    int totalBad = 0;
                    foreach (Element el in selectedElements)
                    {
                        try
                        {
                            actualNumber++;
                            Progress.ProgressNext();
                            Progress.SetComment(actualNumber.ToString() + "  /  " + nSel.ToString());

                            // Elements that already contain an MEP curve of the category are
                            // skipped and counted in neither cbProceeded nor totalBad.
                            if (IfcGeometry.ContainsMepCurve(el, category))
                            {
                                // skip this one
                                continue;
                            }

                            // A false result counts as a failure but still increments cbProceeded;
                            // the cancel flag is checked only after an element has been attempted.
                            bool ok = this.InsertMepCurve(deleteSelectedElements, el, category);
                            if (!ok)
                            {
                                totalBad++;
                            }
                            cbProceeded++;
                            if (Progress.WasTerminatedByUser)
                            {
                                transaction.RollBack();
                                return Result.Cancelled;
                            }
                        }
                        catch { }
                    }

                    Progress.ProgressMargue();

                    transaction.Commit();

                    if (!this.CheckTransaction(ref transaction))
                    {
                        return Result.Cancelled;
                    }
                    string categoryLabel = Extentions.Utilities.Utilities.GetLabelFor(this._document, category);
                    // cbProceeded counts attempted elements, so when some fail the reported
                    // success count is cbProceeded - totalBad. For example, 10 selected, 2 already
                    // containing a curve, 8 attempted and 3 failing gives 5 proceeded and 3
                    // failed.
                    string output = Localization.GetString("messageElementsOfCategoryProceeded", cbProceeded.ToString(), categoryLabel);
                    if (totalBad > 0)
                    {
                        output = Localization.GetString("messageElementsOfCategoryProceeded", cbProceeded - totalBad, categoryLabel);
                        output += Environment.NewLine + string.Format(Localization.GetString("messageElementsOfCategoryFailedToProceed"), totalBad);
                    }

                    MessageBoxUtilities.ShowMessage1(output,
                        icon: MessageBoxIcon.Information,
                        bringToFront: true);
                    return Result.Succeeded;
                }
                catch
                {
                    // A failing rollback is swallowed as well, and the method falls through to
                    // Cancelled.
                    try
                    {
                        transaction.RollBack();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return Result.Cancelled;
        }

        /// <summary>
        /// Every transaction gets the custom failures preprocessor and is set to clear failures
        /// after rollback before it is started; callers receive an open transaction, or null if any
        /// step throws.
        /// </summary>
        private Transaction InitTransaction(string transactionName)
        {
            try
            {
                Transaction transaction = new Transaction(this._document, transactionName);
                FailureHandlingOptions failOpt = transaction.GetFailureHandlingOptions();
                failOpt.SetFailuresPreprocessor(new IfcInsertElementsFailuresPreprocessor());
                failOpt.SetClearAfterRollback(true);
                transaction.SetFailureHandlingOptions(failOpt);
                transaction.Start();

                return transaction;
            }
            catch (Exception)
            {
            }

            return null;
        }

        private bool CheckTransaction(ref Transaction tr)
        {
            try
            {
                // Only a commit that ended rolled back is examined, and the explanation offered is
                // the document's display units for pipe size and duct size; missing format options
                // give a general size error.
                if (tr.GetStatus() == TransactionStatus.RolledBack)
                {
                    Units units = this._document.GetUnits();
                    FormatOptions foDN = null;
                    FormatOptions foDD = null;
                    try
                    {
                        foDN = units.GetFormatOptions(SpecTypeId.PipeSize);
                        foDD = units.GetFormatOptions(SpecTypeId.DuctSize);
                    }
                    catch { }

                    if (foDN == null || foDD == null)
                    {
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageWrongSize"),
                            icon: MessageBoxIcon.Error,
                            bringToFront: true);
                        return false;
                    }

                    string errorMsg = string.Empty;
                    // Metric documents must show both sizes in millimeters, imperial ones in
                    // inches or fractional inches, and messages accumulate. For example, a metric
                    // document with pipe size in centimeters and duct size in millimeters yields
                    // only the pipe message. Other display unit systems add nothing, and a
                    // rolled-back commit with matching units still returns true.
                    switch (this._document.DisplayUnitSystem)
                    {
                        case DisplayUnit.METRIC:
                            if (foDN.GetUnitTypeId() != UnitTypeId.Millimeters)
                            {
                                errorMsg += Localization.GetString("messagePipeSizeMustBeInMilimeters");
                            }
                            if (foDD.GetUnitTypeId() != UnitTypeId.Millimeters)
                            {
                                errorMsg += Localization.GetString("messageDuctSizeMustBeInMilimeters");
                            }
                            break;
                        case DisplayUnit.IMPERIAL:
                            if (foDN.GetUnitTypeId() != UnitTypeId.FractionalInches && foDN.GetUnitTypeId() != UnitTypeId.Inches)
                            {
                                errorMsg += Localization.GetString("messagePipeSizeMustBeInInches");
                            }
                            if (foDD.GetUnitTypeId() != UnitTypeId.FractionalInches && foDD.GetUnitTypeId() != UnitTypeId.Inches)
                            {
                                errorMsg += Localization.GetString("messageDuctSizeMustBeInInches");
                            }
                            break;
                    }
                    if (!String.IsNullOrEmpty(errorMsg))
                    {
                        errorMsg = Localization.GetString("messageCannotAddElement") + errorMsg;
                        MessageBoxUtilities.ShowMessage1(errorMsg,
                            icon: MessageBoxIcon.Error,
                            bringToFront: true);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <returns>True when mep curve was added, otherwise false</returns>
        private bool InsertMepCurve(bool deleteSelectedElements, Element el, BuiltInCategory category)
        {
            try
            {
                bool result = false;

                // The source is converted only when data with location points can be derived;
                // otherwise nothing is created and false is returned.
                InsertElementData insertElementData = IfcGeometry.GetInsertElementData(el, category, true, false);
                if (insertElementData != null && insertElementData.LocationPoints != null)
                {
                    result = this.InsertMepCurve(insertElementData);
                    // The source is deleted only after its replacement was created, inside the
                    // caller's transaction, so a rollback restores it; the non-short-circuit & is
                    // still true only when both operands are.
                    if (result & deleteSelectedElements)
                    {
                        DocumentUtils.DeleteElement(el);
                    }
                }

                return result;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Edits the shared IFC rule parameter set, creating defaults from the document when none
        /// exists yet. The edited set replaces the shared one only on OK, and Result.Cancelled is
        /// returned in every case.
        /// </summary>
        public Result Configure(string transactionName)
        {
            RuleParameterSet set = ConstantsIfc.ParameterSet;
            if (set == null)
            {
                set = ConstantsIfc.InitDefault(this._document);
            }
            var form = new FormRuleParameters(set, transactionName, false, this._document);
            DialogResult isOk = form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                ConstantsIfc.ParameterSet = form.ParameterSet;
            }
            return Result.Cancelled;            
        }
    }
}
