/*
 * Builds and updates Revit schedules from lists of parameter ids. CreateShedule asks the user for
 * a name, creates the schedule and then calls AddFields2. For each requested parameter, AddFields2
 * finds the schedulable field, adds it, and applies an equality filter taken from a sample
 * element, column formatting, the first sort/group key and totals. UpdateSchedule first strips
 * non-calculated fields that were not requested and clears filters and sorting. It then runs
 * AddFields2 again and restores a complete field order. The SmartWalls variants, SetFilters and
 * SetSort copy field, filter and sort settings onto a schedule by matching parameter ids.
 */
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Migrate2013.Schedules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Выполняеят работу с Revit-спецификациями
    /// </summary>
    public class ScheduleManager
    {
        /// <summary>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="catId"></param>
        /// <param name="parametersIds"></param>
        /// <returns></returns>
        public ViewSchedule CreateShedule(Document doc, ElementId catId, List<ElementId> parametersIds, List<ElementAndParameter> elAndPar, string intendedScheduleName, bool useTransaction = false, List<ElementId> totalParamIds = null)
        {
            // Both branches below overwrite this through the out parameter, so the initial value
            // is never read.
            var cancel = false;
            if (string.IsNullOrWhiteSpace(intendedScheduleName))
            {
                // With no name supplied, Revit's own default name for the category is offered in
                // the prompt.
                var defaultName = ViewSchedule.GetDefaultNameForSchedule(doc, catId);

                intendedScheduleName = PromptForScheduleName(defaultName, out cancel, "");
            }
            else
            {
                // The dialog is shown even when a name was passed in, so the user can still edit
                // or confirm it.
                intendedScheduleName = PromptForScheduleName(intendedScheduleName, out cancel, "");
            }

            // Cancel is true when the dialog was not closed with OK or when showing it threw.
            // Returning here leaves the document unchanged.
            if (cancel)
            {
                return null;
            }
            bool _va = ViewSchedule.IsValidCategoryForSchedule(catId);
            ViewSchedule newShedule = null;
            // The same variable holds two separate transactions: one for creating the schedule and
            // one for adding fields and renaming.
            Transaction t = null;
            try
            {
                // With useTransaction false, the caller must already have a transaction open,
                // because creating a schedule modifies the document.
                if (useTransaction)
                {
                    t = new Transaction(doc, Localization.GetString("menuItemCreateUpdateSchedule"));
                    t.Start();
                }
                // Passing InvalidElementId as the area scheme creates an ordinary category
                // schedule.
                newShedule = ViewSchedule.CreateSchedule(
                                                        doc,
                                                        catId,
                                                        ElementId.InvalidElementId);
            }
            finally
            {
                // Committing in finally closes the transaction even if CreateSchedule threw. That
                // exception still leaves the method after the commit attempt, while errors from
                // Commit itself are swallowed.
                if (useTransaction)
                    try
                    {
                        t.Commit();
                    }
                    catch
                    {
                    }
            }
            if (newShedule != null)
            {
                // Set when renaming fails because of a name conflict, so the success message below
                // is not shown on top of the conflict message.
                bool schNameExists = false;
                try
                {
                    if (useTransaction)
                    {
                        t = new Transaction(doc, Localization.GetString("menuItemCreateUpdateSchedule"));
                        t.Start();
                    }
                    // AddFields2 adds the fields, filters, formatting, sort key and totals before
                    // the schedule is renamed.
                    AddFields2(newShedule, doc, parametersIds, elAndPar, totalParamIds);

                    try
                    {
                        // If the user cleared the text in the dialog, the schedule keeps the
                        // default name that Revit gave it.
                        if (!string.IsNullOrWhiteSpace(intendedScheduleName))
                        {
                            newShedule.Name = intendedScheduleName;
                        }
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException _ex)
                    {
                        // Revit rejects a duplicate view name with an ArgumentException. The
                        // message shows both the requested name and the name the schedule kept.
                        schNameExists = true;
                        Utilities.MessageBoxUtilities.ShowMessage1(Localization.GetString("messageScheduleNameExists", intendedScheduleName, newShedule.Name), MessageBoxIcon.Asterisk, true, false);
                    }
                    catch (Exception _ex)
                    {

                    }
                }
                catch
                {
                }
                finally
                {
                    // Commits whatever field setup succeeded. Failures inside AddFields2 are
                    // already swallowed there, so a partly configured schedule can still be
                    // committed.
                    if (useTransaction)
                        try
                        {
                            t.Commit();
                        }
                        catch
                        {
                        }
                }
                // newShedule.Name holds either the chosen name or Revit's default, depending on
                // whether renaming succeeded.
                if (!schNameExists)
                {
                    Utilities.MessageBoxUtilities.ShowMessage1(Localization.GetString("globalCaptionScheduleCreated") + " " + newShedule.Name, MessageBoxIcon.Asterisk, true, false);
                }
            }
            // Null only after a cancel. Otherwise the new schedule is returned even if some fields
            // could not be added.
            return newShedule;
        }

        /// <summary>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="catId"></param>
        /// <param name="paramIds"></param>
        /// <param name="scheduleForUpdate"></param>
        public void UpdateSchedule(Document doc, ElementId catId, List<ElementId> paramIds, List<ElementAndParameter> elAndPar, ViewSchedule scheduleForUpdate, List<ElementId> totalParamIds = null)
        {
            /////                           тут происходит удаление всех полей, которые НЕ попадают под фильтры paramIds, а также удаление полей Фильтрации, а также запоминаются поля Подсчёта, которые не будут удаляться!!!!!
            var notExistingCalcFields = RemoveFields(doc, scheduleForUpdate, paramIds, elAndPar);

            // Filters are cleared only after RemoveFields. The later AddFields2 call then rebuilds
            // them solely from the elAndPar sample values.
            scheduleForUpdate.Definition.ClearFilters();

            // With no sort/group fields left, SetSort inside AddFields2 sees a count of zero and
            // makes the first newly inserted field the new sort key.
            scheduleForUpdate.Definition.ClearSortGroupFields();

            /////                          тут прописываются новые поля ((добавятся поля, которых небыло раньше), а также созданные ранее поля обновятся, если какие-то параметры в них изменились (не удаляя старые значения, при их совпадении по id)

            var existingParameterFieldsIds = AddFields2(scheduleForUpdate, doc, paramIds, elAndPar, totalParamIds);

            /////                          формирует список полей в документе, который точно фильтруется

            existingParameterFieldsIds.AddRange(notExistingCalcFields);

            // collect back all the existing fields not filtered by neededParameterIds
            IList<ScheduleFieldId> fieldOrder = scheduleForUpdate.Definition.GetFieldOrder();

            /////                               добавляет обратно в список полей все не фильтрующиеся поля, чтобы не потерять данные
            foreach (var existing in fieldOrder)
            {
                // Any field not yet in the list is appended, so the list passed to SetFieldOrder
                // covers every field still in the schedule. For example, list [A, B, C] and
                // current order [C, D, A, B] give [A, B, C, D]: requested and calculated fields
                // come first in their list order, and the rest follow.
                if (!existingParameterFieldsIds.Contains(existing))
                    existingParameterFieldsIds.Add(existing);
            }

            // now reorder the schedule field columns back to the original column order 
            // concatenating them together with the new field columns
            scheduleForUpdate.Definition.SetFieldOrder(existingParameterFieldsIds);
            // This method opens no transaction, so the caller must hold one for all the definition
            // changes above.
            Utilities.MessageBoxUtilities.ShowMessage1(Localization.GetString("globalCaptionScheduleUpdated") + " " + scheduleForUpdate.Name, MessageBoxIcon.Asterisk, true, false);
        }

        /// <summary>
        /// Canceled starts as true and only an OK result clears it. Any exception while building or
        /// showing the form returns an empty name with canceled still true.
        /// </summary>
        public string PromptForScheduleName(string defaultName, out bool canceled, string labelText = "")
        {
            var name = "";
            canceled = true;
            try
            {
                if (String.IsNullOrWhiteSpace(labelText))
                {
                    // A blank label is replaced by the localized default prompt text.
                    labelText = Localization.GetString("messageEnterScheduleName");
                }
                var f = new Extentions.Common.Controls.FormGetValue(Localization.GetString("globalCaptionScheduleName"), typeof(string), labelText);
                // The suggested name is prefilled in the input box so the user can accept it
                // unchanged.
                f.SetDefaultValueString(defaultName);
                if (DialogResult.OK == f.ShowDialog())
                {
                    canceled = false;
                    // The entered value is returned as typed and may be empty. CreateShedule then
                    // keeps Revit's default name.
                    return f.ReturnValue;
                }
            }
            catch
            {
            }
            return name;
        }

        /// <summary>
        /// Возвращает список доступных свойств для  категории
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="catId"></param>
        /// <returns></returns>
        public static IList<SchedulableField> GetCategorySchedulableFields(Document doc, ElementId catId)
        {
            // Stays null for a category that cannot be scheduled or when any step throws, so
            // callers must check for null.
            IList<SchedulableField> schedulableFields = null;
            try
            {
                if (ViewSchedule.IsValidCategoryForSchedule(catId))
                {
                    // A SubTransaction only starts inside an already open Transaction on the
                    // document. Without one, Start throws and the method returns null.
                    SubTransaction subTransaction = new SubTransaction(doc);
                    subTransaction.Start();
                    try
                    {
                        // A temporary schedule is created only to read which fields its category
                        // offers.
                        ViewSchedule _scheduleView_temp = ViewSchedule.CreateSchedule(doc, catId, ElementId.InvalidElementId);
                        var schedulable = _scheduleView_temp.Definition.GetSchedulableFields();
                        schedulableFields = schedulable;
                    }
                    finally
                    {
                        // Rolling back in finally removes the temporary schedule from the document
                        // whether or not reading its fields succeeded.
                        subTransaction.RollBack();
                    }
                }
            }
            catch
            {
            }
            return schedulableFields;
        }

        /// <summary>
        /// Добавляет столбцы и фильтры для них по переданным параметрам подходящим под фильтр. Фильтры работают по остальным параметрам, которых нет в спецификации.
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="doc"></param>
        /// <param name="neededParIds"></param>
        /// <param name="elAndParForFilter"></param>
        /// <param name="totalParamIds"></param>
        /// <returns></returns>
        public List<ScheduleFieldId> AddFields2(ViewSchedule schedule, Document doc, List<ElementId> neededParIds, List<ElementAndParameter> elAndParForFilter, List<ElementId> totalParamIds = null)
        {
            /////                                             это массив "полей", которые будут возвращены
            var existingParameterFieldsIds = new List<ScheduleFieldId>();
            // Any exception outside the per-parameter try ends the loop and returns only the field
            // ids collected so far.
            try
            {
                // The result is the full list of fields this schedule's category can show. Each
                // requested parameter id is matched against it.
                var schedulableFields = schedule.Definition.GetSchedulableFields() as List<SchedulableField>;

                /////                                     проходит по полному списку доступных параметров данной категории
                foreach (var neededParId in neededParIds)
                {
                    // Each parameter is handled in its own try, so one failing id does not stop
                    // the rest from being added.
                    try
                    {
                        /////                          заполняет интересующее нас поле, которое содержит нужный нам ParameterId
                        var neededField = schedulableFields.Find(x => x != null && x.ParameterId != null && x.ParameterId != ElementId.InvalidElementId && x.ParameterId == neededParId);

                        // An id whose integer value is -181818 is treated as a request for the
                        // Count field instead of a parameter field.
                        if (neededParId.IntegerValue == -181818)
                        {
                            try
                            {
                                // Turning itemization off merges identical rows, so Count reports
                                // a number per row group. The change stays even if no Count field
                                // is found next.
                                schedule.Definition.IsItemized = false;
                                neededField = new SchedulableField(ScheduleFieldType.Count);
                                // If the category offers no Count field, neededField becomes null
                                // and this id is skipped.
                                neededField = schedulableFields.Find(x => x.FieldType == ScheduleFieldType.Count);
                            }
                            catch
                            {

                            } 
                        }

                        if (neededField != null)
                        {
                            // A field already in the schedule is recorded and gets its filter and
                            // totals reapplied. Formatting and sorting are applied only to newly
                            // inserted fields.
                            ScheduleField existingField = ElementUtils.ScheduleUtils.GetExistingScheduleField(schedule, neededField);
                            if (existingField != null)
                            {
                                if (!existingParameterFieldsIds.Contains(existingField.FieldId))
                                {
                                    existingParameterFieldsIds.Add(existingField.FieldId);
                                }

                                SetFilter(schedule, elAndParForFilter, existingField);

                                SetHasTotals(schedule, totalParamIds, existingField);
                            }

                            ScheduleField insertedField = null;
                            try
                            {
                                // AddField is attempted even when the field already exists. If it
                                // throws, insertedField stays null and only the existing field's
                                // settings above apply.
                                insertedField = schedule.Definition.AddField(neededField);
                            }
                            catch
                            {
                            }
                            if (insertedField != null)
                            {
                                // The Contains checks keep each field id in the result at most
                                // once, which matters when the list is later passed to
                                // SetFieldOrder.
                                if (!existingParameterFieldsIds.Contains(insertedField.FieldId))
                                {
                                    existingParameterFieldsIds.Add(insertedField.FieldId);
                                }
                                // Settings are applied in this order: filter, formatting, sort,
                                // totals. SetSort acts only while the schedule has no sort key, so
                                // the first inserted field becomes the grouping key.
                                SetFilter(schedule, elAndParForFilter, insertedField);
                                SetFormating(doc, insertedField);
                                SetSort(schedule, elAndParForFilter, insertedField);
                                SetHasTotals(schedule, totalParamIds, insertedField);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return existingParameterFieldsIds;
        }

        /// <summary>
        /// Switches a field to Totals display only when its parameter id is in totalParamIds and
        /// Revit reports the field can be totalled.
        /// </summary>
        private void SetHasTotals(ViewSchedule schedule, List<ElementId> totalParamIds, ScheduleField existingField)
        {
            try
            {
                // A null or empty totals list leaves every field's display type unchanged.
                if (totalParamIds != null && totalParamIds.Count > 0)
                {
                    if (totalParamIds.Any(x => x == existingField.ParameterId))
                    {
                        if (existingField.CanTotal())
                        {
                            existingField.DisplayType = ScheduleFieldDisplayType.Totals;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Adds at most one sort/group key. The first call, made while the schedule has no sort
        /// fields, wins, and every later call does nothing.
        /// </summary>
        private void SetSort(ViewSchedule schedule, List<ElementAndParameter> elAndPar, ScheduleField field)
        {
            try
            {
                if (schedule.Definition.GetSortGroupFieldCount() == 0)
                {
                    ScheduleSortGroupField sortGroupField = new ScheduleSortGroupField(field.FieldId);

                    // Showing the header adds a group header row above each group of rows that
                    // share a value.
                    sortGroupField.ShowHeader = true;

                    schedule.Definition.AddSortGroupField(sortGroupField);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adjusts column width and alignment only for fields whose parameter id is a defined
        /// BuiltInParameter value. Fields with other ids are left untouched.
        /// </summary>
        private static void SetFormating(Document doc, ScheduleField field)
        {
            try
            {
                // The integer id is checked against the enum before casting, so an id outside
                // BuiltInParameter never reaches get_TypeOfStorage.
                if (Enum.IsDefined(typeof(BuiltInParameter), field.ParameterId.IntegerValue))
                {
                    BuiltInParameter parameterId = (BuiltInParameter)field.ParameterId.IntegerValue;
                    // The storage type of the built-in parameter decides the layout: text-like
                    // values go left and wide, numbers go centered.
                    StorageType _storageType = doc.get_TypeOfStorage(parameterId);
                    if (_storageType == StorageType.String || _storageType == StorageType.ElementId)
                    {
                        // Triples the current width. For example, a column 0.1 wide becomes 0.3,
                        // giving room for names and element references.
                        field.GridColumnWidth = (3.0) * field.GridColumnWidth;
                        field.HorizontalAlignment = ScheduleHorizontalAlignment.Left;
                    }
                    else
                    {
                        field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                    }
                }
            }
            catch (Exception _ex)
            {
            }
        }

        /// <summary>
        /// Adds an Equal filter on the field using the value that a sample element holds for the
        /// same parameter. For example, if the sample's parameter is the string "A1", the schedule
        /// shows only rows where that field equals "A1".
        /// </summary>
        private static void SetFilter(ViewSchedule schedule, List<ElementAndParameter> elAndPar, ScheduleField field)
        {
            try
            {
                // Takes the first entry with a matching parameter id. A field with an invalid
                // parameter id never matches, so it gets no filter.
                var filterElemenAndParameter = elAndPar.Find(x => x.ParameterId == field.ParameterId && field.ParameterId != ElementId.InvalidElementId); //// находит первый в списке Параметр, который равен Параметру поля  (на выходе 1 таблица "Комплект")

                if (filterElemenAndParameter != null)
                {
                    // The parameter id is cast to BuiltInParameter and read from the sample
                    // element itself.
                    var parameter = ElementUtils.ParameterUtilsAc.GetParameter(filterElemenAndParameter.Element, (BuiltInParameter)filterElemenAndParameter.ParameterId.IntegerValue);
                    if (parameter == null)
                    {
                        // If the element does not carry the parameter, its type element is tried
                        // next, which covers type parameters.
                        parameter = ElementUtils.ParameterUtilsAc.GetParameter(ElementUtils.ElementInfoUtils.GetObjectTypeAsElement(filterElemenAndParameter.Element, null), (BuiltInParameter)filterElemenAndParameter.ParameterId.IntegerValue);
                    }
                    if (parameter != null)
                    {
                        ////смотрит тип параметра

                        ScheduleFilter filter = null;

                        // The filter value keeps the parameter's storage type. A StorageType.None
                        // parameter matches no case, so no filter is created.
                        switch (parameter.StorageType)
                        {
                            case StorageType.Double:
                                filter = new ScheduleFilter(field.FieldId, ScheduleFilterType.Equal, parameter.AsDouble());
                                break;

                            case StorageType.ElementId:
                                filter = new ScheduleFilter(field.FieldId, ScheduleFilterType.Equal, parameter.AsElementId());
                                break;

                            case StorageType.Integer:
                                filter = new ScheduleFilter(field.FieldId, ScheduleFilterType.Equal, parameter.AsInteger());
                                break;

                            case StorageType.String:
                                filter = new ScheduleFilter(field.FieldId, ScheduleFilterType.Equal, parameter.AsString());
                                break;
                        }

                        if (filter != null)
                        {
                            // Schedules that cannot be filtered are left as they are, and no
                            // exception is raised.
                            if (schedule.Definition.CanFilter())
                            {
                                schedule.Definition.AddFilter(filter);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Удаляет удаляемые поля (параметры) если их не будет в списке paramIds
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="scheduleForUpdate"></param>
        /// <param name="paramIds"></param>
        /// <returns></returns>
        private List<ScheduleFieldId> RemoveFields(Document doc, ViewSchedule scheduleForUpdate, List<ElementId> paramIds, List<ElementAndParameter> elAndPar)
        {
            /////                                                     это массив "полей", которые будут возвращены
            var notExistingCalcFields = new List<ScheduleFieldId>();
            // An exception stops removal partway through and returns the calculated field ids
            // gathered up to that point.
            try
            {
                if (scheduleForUpdate != null && scheduleForUpdate.Definition != null)
                {
                    // Iterates from the last index down because RemoveField(i) shifts every later
                    // field left. Going backwards keeps the indices still to be visited valid; for
                    // example, with 3 fields, removing index 2 leaves indices 0 and 1 unchanged.
                    for (int i = scheduleForUpdate.Definition.GetFieldCount() - 1; i >= 0; i--)
                    {
                        var field = scheduleForUpdate.Definition.GetField(i);
                        if (field != null)
                        {
                            // A parameter field is removed when its parameter id is not among the
                            // requested ids.
                            if (!field.IsCalculatedField)  //// Если не рассчитываемые поля
                            {
                                if (!paramIds.Contains(field.ParameterId))
                                {
                                    /////                 при обновлении спецификации удаляет не рассчитываемые поля, которые не попадают под фильтр параметров
                                    scheduleForUpdate.Definition.RemoveField(i);
                                }
                            }
                            else //// Если рассчитываемые поля
                            {
                                // Calculated fields are never removed. Their ids are returned so
                                // UpdateSchedule can keep them in the final field order.
                                notExistingCalcFields.Add(field.FieldId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return notExistingCalcFields; //// Возвращает рассчитываемые поля, которые не удаляются
        }

        /// <summary>
        /// Добавляет столбцы по переданным параметрам и включает для них итоги.
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="doc"></param>
        /// <param name="neededParIds"></param>
        /// <param name="filters"></param>
        /// <param name="totalParamIds"></param>
        /// <returns></returns>
        public List<ScheduleFieldId> AddFieldsSmartWalls(ViewSchedule schedule, Document doc, List<ElementId> neededParIds, List<ScheduleFilter> filters, List<ElementId> totalParamIds = null)
        {
            ////                                            это массив "полей", которые будут возвращены
            var existingParameterFieldsIds = new List<ScheduleFieldId>();
            // Works like AddFields2 but sets no filters and no sort key. It only adds the fields,
            // formats new ones and applies totals.
            try
            {
                var schedulableFields = schedule.Definition.GetSchedulableFields() as List<SchedulableField>;

                ////                                       проходит по полному списку доступных параметров данной категории
                foreach (var neededParId in neededParIds)
                {
                    try
                    {
                        ////                             заполняет интересующее нас поле, которое содержит нужный нам ParameterId
                        var neededField = schedulableFields.Find(x => x != null && x.ParameterId != null && x.ParameterId != ElementId.InvalidElementId && x.ParameterId == neededParId);

                        // The same -181818 id convention as in AddFields2 switches to an
                        // unitemized Count field.
                        if (neededParId.IntegerValue == -181818)
                        {
                            try
                            {
                                schedule.Definition.IsItemized = false;
                                neededField = new SchedulableField(ScheduleFieldType.Count);
                                neededField = schedulableFields.Find(x => x.FieldType == ScheduleFieldType.Count); //// Все это делает подсчёт типа Количество
                            }
                            catch
                            {

                            } 
                        }

                        if (neededField != null)
                        {
                            // An already present field is recorded and only its totals setting is
                            // reapplied.
                            ScheduleField existingField = ElementUtils.ScheduleUtils.GetExistingScheduleField(schedule, neededField);
                            if (existingField != null)
                            {
                                if (!existingParameterFieldsIds.Contains(existingField.FieldId))
                                {
                                    existingParameterFieldsIds.Add(existingField.FieldId);
                                }                                
                                SetHasTotals(schedule, totalParamIds, existingField);
                            }

                            ScheduleField insertedField = null;
                            try
                            {
                                insertedField = schedule.Definition.AddField(neededField);
                            }
                            catch
                            {
                            }
                            // Formatting is applied only to a field that was actually inserted
                            // now.
                            if (insertedField != null)
                            {
                                ////                        если поле еще не находилось тут в листе полей, то добавляет его туда
                                if (!existingParameterFieldsIds.Contains(insertedField.FieldId))
                                {
                                    existingParameterFieldsIds.Add(insertedField.FieldId);
                                }
                                SetFormating(doc, insertedField);
                                SetHasTotals(schedule, totalParamIds, insertedField);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return existingParameterFieldsIds; ////    возвращает все поля, который прошли проверку фильтров для SmartWalls
        }

        /// <summary>
        /// Добавляет в спецификацию поля по образцу переданных полей, копируя их настройки
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="doc"></param>
        /// <param name="neededFields"></param>
        /// <param name="countFromAllInstances"></param>
        /// <param name="setTotalsForCountField"></param>
        /// <returns></returns>
        public List<ScheduleFieldId> AddFieldsSmartWalls(ViewSchedule schedule, Document doc, List<ScheduleField> neededFields, bool countFromAllInstances, bool setTotalsForCountField = false)
        {
            ////                                            это массив "полей", которые будут возвращены
            var existingParameterFieldsIds = new List<ScheduleFieldId>();
            // Uses each given ScheduleField as a template. The matching field is found or created
            // in this schedule, and the template's settings are copied onto it.
            try
            {
                var schedulableFields = schedule.Definition.GetSchedulableFields() as List<SchedulableField>;

                ////                                       проходит по полному списку доступных параметров данной категории
                foreach (var neededField in neededFields)
                {
                    try
                    {
                        ////                             заполняет интересующее нас поле, которое содержит нужный нам ParameterId
                        var neededSchedulableField = schedulableFields.Find(x => x != null && x.ParameterId != null && x.ParameterId != ElementId.InvalidElementId && x.ParameterId == neededField.ParameterId && x.FieldType == neededField.FieldType);
                        if (neededSchedulableField == null)
                        {
                            // A Count field is found by parameter id only if the category lists it
                            // that way. Otherwise a fresh Count schedulable field is built from
                            // the field type.
                            if (neededField.FieldType == ScheduleFieldType.Count)
                            {
                                neededSchedulableField = new SchedulableField(ScheduleFieldType.Count);
                            }
                        }
                        // Combined-parameter fields have no schedulable field, so they pass this
                        // check with a null neededSchedulableField and go through the separate
                        // path below.
                        if (neededSchedulableField != null || neededField.FieldType == ScheduleFieldType.CombinedParameter)
                        {
                            ScheduleField existingField = null;
                            if (neededSchedulableField != null)
                            {
                                // For a field already in the schedule, the template's settings are
                                // copied onto it before its id is recorded.
                                existingField = ElementUtils.ScheduleUtils.GetExistingScheduleField(schedule, neededSchedulableField);
                                ElementUtils.ScheduleUtils.CopyScheduleFieldInfo(ref existingField, neededField);
                                if (existingField != null)
                                {
                                    if (!existingParameterFieldsIds.Contains(existingField.FieldId))
                                    {
                                        existingParameterFieldsIds.Add(existingField.FieldId);
                                    }
                                } 
                            }
                            
                            ScheduleField insertedField = null;
                            try
                            {
                                if (neededField.FieldType == ScheduleFieldType.CombinedParameter)
                                {
                                    // Combined parameters are validated against this schedule
                                    // first. If they are invalid, no field is inserted.
                                    if ( schedule.Definition.IsValidCombinedParameters(neededField.GetCombinedParameters()) )
                                    {
                                        // The combined field is inserted at index GetFieldCount(),
                                        // which places it after all current fields, and it takes
                                        // the template's name.
                                        insertedField = schedule.Definition.InsertCombinedParameterField(neededField.GetCombinedParameters(), neededField.GetName(), schedule.Definition.GetFieldCount());
                                    }

                                }
                                else
                                {
                                    insertedField = schedule.Definition.AddField(neededSchedulableField);
                                }
                                
                            }
                            catch
                            {
                            }
                            if (insertedField != null)
                            {
                                ////                        если поле еще не находилось тут в листе полей, то добавляет его туда
                                if (!existingParameterFieldsIds.Contains(insertedField.FieldId))
                                {
                                    // The template's settings are copied only when the inserted
                                    // field's id is not yet recorded, so an id already handled is
                                    // not overwritten a second time.
                                    ElementUtils.ScheduleUtils.CopyScheduleFieldInfo(ref insertedField, neededField);
                                    existingParameterFieldsIds.Add(insertedField.FieldId);
                                }
                                
                            }
                            // Count fields get the optional Totals display and the
                            // TotalByAssemblyType flag. Each setting has its own try, so a failure
                            // in one does not block the other.
                            if (existingField != null && existingField.FieldType == ScheduleFieldType.Count)
                            {
                                if (setTotalsForCountField)
                                {
                                    try
                                    {
                                        existingField.DisplayType = ScheduleFieldDisplayType.Totals;
                                    }
                                    catch
                                    {

                                    }
                                }
                                try
                                {
                                    // TotalByAssemblyType is set straight from
                                    // countFromAllInstances on both existing and newly inserted
                                    // Count fields.
                                    existingField.TotalByAssemblyType = countFromAllInstances;
                                }
                                catch 
                                {

                                }  
                            }
                            if (insertedField != null && insertedField.FieldType == ScheduleFieldType.Count)
                            {
                                if (setTotalsForCountField)
                                {
                                    try
                                    {
                                        insertedField.DisplayType = ScheduleFieldDisplayType.Totals;
                                    }
                                    catch
                                    {

                                    }
                                }   
                                try
                                {
                                    insertedField.TotalByAssemblyType = countFromAllInstances;
                                }
                                catch
                                {

                                }                                
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return existingParameterFieldsIds; ////    возвращает все поля, который прошли проверку фильтров для SmartWalls
        }

        /// <summary>
        /// Задает фильтры спецификации по полям, совпадающим по параметру
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="inputFiltersExtended"></param>
        public void SetFilters(ViewSchedule schedule,  List<ElementUtils.ScheduleFieldExtended> inputFiltersExtended)
        {
            // Rebinds filters taken from template fields onto this schedule by matching parameter
            // ids. The passed filter objects are modified in place.
            try
            {
                if (schedule != null && inputFiltersExtended != null)
                {
                    var filters = new List<ScheduleFilter>();
                    var givenScheduleFields = ElementUtils.ScheduleUtils.GetExistingScheduleFields(schedule);
                    // A schedule with no fields yields no filters, and its existing filters are
                    // left unchanged.
                    if (givenScheduleFields !=null && givenScheduleFields.Count>0)
                    {
                        foreach (var filterExtended in inputFiltersExtended)
                        {
                            if (filterExtended != null)
                            {
                                try
                                {
                                    // The first schedule field with the template field's parameter
                                    // id receives the filter. Unmatched filters are dropped.
                                    var filedForFilter = givenScheduleFields.Find(x => x.ParameterId == filterExtended.Field.ParameterId);
                                    if (filedForFilter != null)
                                    {
                                        // FieldId is rewritten so the filter points at this
                                        // schedule's field rather than at the template's field id.
                                        filterExtended.Filter.FieldId = filedForFilter.FieldId;
                                        filters.Add(filterExtended.Filter);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // SetFilters replaces every existing filter, but only when at least one filter
                    // was mapped. Otherwise the current filters remain.
                    if (filters.Count >0)
                        schedule.Definition.SetFilters(filters);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Задает сортировку и группировку спецификации по полям, совпадающим по параметру
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="sortFiledsExtended"></param>
        public void SetSort(ViewSchedule schedule,  List<ElementUtils.ScheduleSortGroupFieldExtended> sortFiledsExtended)
        {
            // Rebinds sort/group fields taken from template fields onto this schedule's fields
            // with the same parameter ids. The passed sort objects are modified in place.
            try
            {
                if (schedule != null && sortFiledsExtended != null)
                {
                    var sortGroups = new List<ScheduleSortGroupField>();
                    var givenScheduleFields = ElementUtils.ScheduleUtils.GetExistingScheduleFields(schedule);
                    if (givenScheduleFields != null && givenScheduleFields.Count > 0)
                    {
                        foreach (var sortFieldExtended in sortFiledsExtended)
                        {
                            if (sortFieldExtended != null)
                            {
                                try
                                {
                                    // The first field with a matching parameter id is used. Sort
                                    // entries whose parameter is absent from the schedule are
                                    // skipped.
                                    var filedForFilter = givenScheduleFields.Find(x => x.ParameterId == sortFieldExtended.Field.ParameterId);
                                    if (filedForFilter != null)
                                    {
                                        sortFieldExtended.SortField.FieldId = filedForFilter.FieldId;
                                        sortGroups.Add(sortFieldExtended.SortField);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // SetSortGroupFields replaces the whole sort/group list, in input order, only
                    // when at least one entry was mapped.
                    if (sortGroups.Count > 0)
                        schedule.Definition.SetSortGroupFields(sortGroups);
                }
            }
            catch
            {
            }
        }

    }
}
