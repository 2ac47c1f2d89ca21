using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;


namespace BelveTra.Revit.Extentions.Common
{
    /// <summary>
    /// Класс для формирования лога операций, которые необходимо выполнить по алгоритму.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Shared by every caller in the add-in. Its columns are set when it is created: the
        /// first Init or WriteLine call after Dispose decides the schema. The element, element-array
        /// and element-list overloads and WriteLines add their own column when it is missing.
        /// </summary>
        private static DataTable data;

        private static string columnName_LogData = "LogData";
        private static string columnName_ElementArray = "ElementArray";
        private static string columnName_ElementList = "ElementList";
        private static string columnName_ElementObject = "ElementObject";

        /// <summary>
        /// Column names are exposed so grid handlers can look up cells by the same names the table
        /// was built with.
        /// </summary>
        public static string ColumnName_LogData
        {
            get
            {
                return columnName_LogData;
            }
        }
        public static string ColumnName_ElementArray
        {
            get
            {
                return columnName_ElementArray;
            }
        }
        public static string ColumnName_ElementList
        {
            get
            {
                return columnName_ElementList;
            }
        }
        public static string ColumnName_ElementObject
        {
            get
            {
                return columnName_ElementObject;
            }
        }

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="withElements">Добавить колонку columnName_ElementObject</param>
        /// <param name="withElementsArray">Добавить колонку columnName_ElementArray</param>
        /// <param name="withElementsList">Добавить колонку columnName_ElementList</param>
        public static void Init(bool withElements = false, bool withElementsArray = false, bool withElementsList = false)
        {
            try
            {
                data = new DataTable();
                data.Columns.Add(columnName_LogData);

                if (withElements)
                {
                    data.Columns.Add(columnName_ElementObject, typeof(Element));
                }

                if (withElementsArray)
                {
                    data.Columns.Add(columnName_ElementArray, typeof(Element[]));
                }

                if (withElementsList)
                {
                    data.Columns.Add(columnName_ElementList, typeof(List<Element>));
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Проверка инициализации. True - журнал инициализирован.
        /// </summary>
        public static bool IsInitialized()
        {
            try
            {
                if (data != null)
                {
                    return true;
                }
            }

            catch
            {}
            return false;
        }

        /// <summary>
        /// Проверка: есть ли записи в журнале (нужно ли показывать результаты лога). True - есть записи.
        /// </summary>
        public static bool HasEntries()
        {
            bool hasEntries = true;
            try
            {
                if (data == null)
                {
                    hasEntries = false;
                }

                else if (data != null && data.Rows.Count == 0)
                {
                    hasEntries = false;
                }
            }

            catch
            {}
            return hasEntries;
        }

        /// <summary>
        /// Сборка мусора
        /// </summary>
        public static void Dispose()
        {
            try
            {
                if (data != null)
                {
                    data.Dispose();
                }

                data = null;
                HideMessageInShowDataForm = false;

                // Forces a collection so the released table and the element references held in its
                // rows can be reclaimed right away.
                GC.Collect();
            }

            catch (Exception)
            {}
        }

        /// <summary>
        /// Добавление строки в журнал операции без элементов.
        /// </summary>
        /// <param name="text">Сообщение.</param>
        public static void WriteLine(string text)
        {
            try
            {
                // Without element columns this table has one column, so rows take only the text.
                if (data == null)
                {
                    Init();
                }

                data.Rows.Add(text);
            }

            catch (Exception)
            {}
        }

        /// <summary>
        /// Добавление строки в журнал операции с массивом элементов, которые можно будет показать и выделить на виде.
        /// </summary>
        /// <param name="text">Сообщение.</param>
        /// <param name="elements">Массив элементов.</param>
        public static void WriteLine(string text, Element[] elements)
        {
            try
            {
                AddRow(text, columnName_ElementArray, typeof(Element[]), elements);
            }

            catch (Exception)
            {}
        }

        /// <summary>
        /// Добавление строки в журнал операции со списком элементов, которые можно будет показать и выделить на виде.
        /// </summary>
        /// <param name="text">Сообщение.</param>
        /// <param name="elements">Список элементов.</param>
        public static void WriteLine(string text, List<Element> elements)
        {
            try
            {
                AddRow(text, columnName_ElementList, typeof(List<Element>), elements);
            }

            catch (Exception)
            {}
        }

        /// <summary>
        /// Добавление строки в журнал операции с элементом, который можно будет показать и выделить на виде.
        /// </summary>
        /// <param name="text">Сообщение.</param>
        /// <param name="element">Элемент.</param>
        public static void WriteLine(string text, Element element)
        {
            try
            {
                // ElementObject is the column LoggerDataGrid_SelectionChanged reads.
                AddRow(text, columnName_ElementObject, typeof(Element), element);
            }

            catch (Exception)
            {}
        }

        /// <summary>
        /// A missing table is created as Init() makes it (LogData only), and the element column is
        /// added when the table lacks it, so LogData always comes first.
        /// </summary>
        private static void AddRow(string text, string columnName, Type columnType, object value)
        {
            if (data == null)
            {
                Init();
            }
            if (!data.Columns.Contains(columnName))
            {
                data.Columns.Add(columnName, columnType);
            }

            DataRow row = data.NewRow();
            row[columnName_LogData] = text;
            row[columnName] = value ?? (object)DBNull.Value;
            data.Rows.Add(row);
        }

        /// <summary>
        /// Добавление списка строк в журнал операции.
        /// </summary>
        /// <param name="elementsAndMessages">Элементы и их сообщения.</param>
        public static void WriteLines(List<BelveTra.ElementUtils.StorageClasses.ElementAndMessage> elementsAndMessages)
        {
            try
            {
                // A null or empty list leaves the log untouched and does not create the table.
                if (!BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList(elementsAndMessages))
                {
                    if (data == null)
                    {
                        data = new DataTable();
                        data.Columns.Add(columnName_LogData);
                        data.Columns.Add(columnName_ElementObject, typeof(Element));
                    }

                    foreach (BelveTra.ElementUtils.StorageClasses.ElementAndMessage elementAndMessage in elementsAndMessages)
                    {
                        // Null entries and entries with an empty message are skipped, so every row
                        // written has text.
                        if (elementAndMessage != null && !string.IsNullOrEmpty(elementAndMessage.Message))
                        {
                            AddRow(elementAndMessage.Message, columnName_ElementObject, typeof(Element), elementAndMessage.oElement);
                        }
                    }
                }
            }

            catch
            {}
        }

        /// <summary>
        /// Показ формы журнала после обработки всех операций с выделением элементов, связанных с журналом.
        /// </summary>
        /// <param name="captionForm">Добавка в заголовок формы.</param>
        /// <param name="showElementOnSelectionEventHandler">Формат показа журнала на виде.</param>
        public static void ShowLoggerWithElementSelection(string captionForm, EventHandler showElementOnSelectionEventHandler)
        {
            // The report caption is appended before the try block, so it is built even when
            // nothing is shown.
            captionForm = captionForm + " " + Ac.Mui.Localization.GetString("globalCaptionReport");

            try
            {
                // Nothing is shown when the log is missing or empty.
                if (data == null)
                {
                    return;
                }

                if (data.Rows.Count == 0)
                {
                    return;
                }

                Forms.FormShowData formShowData = new Forms.FormShowData(data.DefaultView, captionForm, System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect, true, new bool[] { true, false });
                formShowData.dataGrid.ColumnHeadersVisible = false;
                formShowData.dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                formShowData.SetFormLocationByMouse = false;
                formShowData.StartPosition = FormStartPosition.CenterScreen;

                if (showElementOnSelectionEventHandler != null)
                {
                    formShowData.dataGrid.SelectionChanged += showElementOnSelectionEventHandler;
                }

                // Runs after the grid is configured and the handler attached, just before the
                // modal dialog opens. This lets callers override that setup.
                BeforeShow(formShowData);

                formShowData.ShowDialog();
            }

            catch (Exception)
            {}
        }

        /// <summary>
        /// Принятие события перед показом формы с логом. Свойство введено для возможности переопределения данных логгера перед показом.
        /// </summary>
        public static Action<Forms.FormShowData> BeforeShow = x => { };

        /// <summary>
        /// Показ формы журнала после обработки всех операций с кастомизацией в зависимости от указанных событий.
        /// </summary>
        /// <param name="captionForm">Добавка в заголовок формы</param>
        /// <param name="shownEventHandler">Эвент, отрабатываемый при показе формы</param>
        /// <param name="formClosingEventHandler">Эвент, отрабатываемый при закрытии формы с логом</param>
        /// <param name="showElementOnSelectionEventHandler">Эвент, отрабатываемый при показе элемента (на виде)</param>
        public static void Show(string captionForm, EventHandler shownEventHandler = null, FormClosingEventHandler formClosingEventHandler = null, EventHandler showElementOnSelectionEventHandler = null)
        {
            try
            {
                if (data == null)
                {
                    return;
                }

                if (data.Rows.Count == 0)
                {
                    return;
                }

                Forms.FormShowData formShowData = null;

                // The layout argument is passed only when the table has an ElementList column.
                // Other schemas use the short constructor.
                if (!data.Columns.Contains(ColumnName_ElementList))
                {
                    formShowData = new Forms.FormShowData(data.DefaultView, captionForm, System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect, true);
                }

                else
                {
                    formShowData = new Forms.FormShowData(data.DefaultView, captionForm, System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect, true, new bool[] { true, false });
                }


                formShowData.dataGrid.ColumnHeadersVisible = false;
                formShowData.SetFormLocationByMouse = false;
                formShowData.StartPosition = FormStartPosition.CenterScreen;
                
                if (showElementOnSelectionEventHandler != null)
                {
                    formShowData.dataGrid.SelectionChanged += showElementOnSelectionEventHandler;
                }

                if (shownEventHandler != null)
                {
                    formShowData.Shown += shownEventHandler;
                }

                if (formClosingEventHandler != null)
                {
                    formShowData.FormClosing += formClosingEventHandler;
                }

                // Applied only when the flag is set. Otherwise the form keeps its own default for
                // HideMessage.
                if (HideMessageInShowDataForm)
                {
                    formShowData.HideMessage = true;
                }

                // The progress window is hidden before the modal log dialog opens.
                Utilities.ProgressUtilities.Hide(false);
                formShowData.ShowDialog();
            }

            catch (Exception)
            {}
        }

        /// <summary>
        /// Переменная для вкл./откл. вывода сообщений в окне ShowDataForm при вызове окна с журналом через метод WriteLine (без элементов)
        /// </summary>
        public static bool HideMessageInShowDataForm = false;

        /// <summary>
        /// Показ формы журнала с параметрами без элементов.
        /// </summary>
        /// <param name="hideMessageInShowDataForm">Скрыть вывод сообщений в окне ShowDataForm при вызове окна с журналом через метод WriteLine (без элементов)</param>
        public static void Show(bool hideMessageInShowDataForm = false)
        {
            // The flag stays set after the call and is cleared only by Dispose or by another Show
            // overload that sets it.
            HideMessageInShowDataForm = hideMessageInShowDataForm;

            Show(Ac.Mui.Localization.GetString("globalCaptionReport"));
        }

        /// <summary>
        /// Показ формы журнала с параметрами без элементов.
        /// </summary>
        /// <param name="captionForm">Добавка в заголовок формы.</param>
        /// <param name="hideMessageInShowDataForm">Скрыть вывод сообщений в окне ShowDataForm при вызове окна с журналом через метод WriteLine (без элементов).</param>
        public static void Show(string captionForm, bool hideMessageInShowDataForm)
        {
            HideMessageInShowDataForm = hideMessageInShowDataForm;

            Show(captionForm);
        }

        /// <summary>
        /// Показ группы элементов при выделении указанной записи лога.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные о событии.</param>
        public static void LoggerDataGrid_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                DataGridView dataGrid = sender as DataGridView;

                if (dataGrid != null)
                {
                    if (dataGrid.Columns.Contains(ColumnName_ElementObject))
                    {
                        List<DataGridViewRow> selectedRows = BelveTra.Utilities.DgvUtils.GetSelectedRows(dataGrid);
                        if (selectedRows != null && selectedRows.Count > 0)
                        {
                            List<Element> selectedElements = new List<Element>();
                            foreach (DataGridViewRow selectedRow in selectedRows)
                            {
                                try
                                {
                                    Element elt = selectedRow.Cells[ColumnName_ElementObject].Value as Element;
                                    // Rows without an element are skipped. A failure reading one
                                    // row does not stop the others from being collected.
                                    if (elt != null)
                                    {
                                        ElementId eltId = elt.Id;
                                        selectedElements.Add(elt);
                                    }
                                }

                                catch
                                { }
                            }
                            // The view is changed only when at least one element was found in the
                            // selection.
                            if (selectedElements != null && selectedElements.Count > 0)
                            {
                                BelveTra.ElementUtils.ViewUtils.ShowAndSelectElements(selectedElements);
                            }
                        }
                    }
                }
            }

            catch
            {}
        }

        /// <summary>
        /// Установка значения параметра с записью ошибки в лог. True - значение установлено.
        /// </summary>
        /// <param name="p">Параметр для установки значения.</param>
        /// <param name="value">Устанавливаемое значение.</param>
        public static bool SetParameterValueWithLogger(Parameter p, string value)
        {
            string message = string.Empty;

            try
            {
                return p.Set(value);
            }
            
            catch (Exception ex)
            {
                message = ex.Message;
            }

            // An exception with a blank message is not logged, but the method still returns false.
            if (!string.IsNullOrWhiteSpace(message))
            {
                try
                {
                    // Goes through WriteLine(text). If no table exists yet, this creates a log
                    // with only the text column.
                    Logger.WriteLine(string.Format("Element  with ID - '{0}', parameter '{1}' set error occured : {2}", p.Element.Id, p.Definition.Name, message));
                }
                catch
                {}
            }

            return false;
        }
    }
}
