/*
 * Supplies Revit category lists, either as id-to-name dictionaries or as two-column DataTables of
 * integer id and name. Model categories are those that both allow bound parameters and can take
 * subcategories, plus a fixed list of extra ids. They are read once from the first Categories
 * collection passed in and kept in a static dictionary that later calls reuse. A CategorySetType
 * then narrows that set through two exclusion id lists, one for analysis data and one for legends.
 * The element-insert and system-category tables are also built once from hard-coded categories and
 * kept in static caches, so once filled they do not change with the document passed in later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using System.Data;
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.ElementsFilter
{
    /// <summary>
    /// All members are static, so the caches below are shared by every caller for the life of the
    /// process.
    /// </summary>
    public class MyCategories
    {
        /// <summary>
        /// Holds the element-insert table stored by FillCategories. GetCategories4ElementInsert
        /// edits this same table and returns copies of it, so it keeps whatever None row it had
        /// after the last call.
        /// </summary>
        private static DataTable CategoriesCache = null;
        /// <summary>
        /// Holds the five system-category rows built by the first AddSystemCategories call. It
        /// stores a copy, so later edits to the caller's table do not reach it.
        /// </summary>
        private static DataTable SystemCategoriesCache = null;

        /// <summary>
        /// Список всех категорий модели
        /// </summary>
        private static Dictionary<int, string> _modelCategoryIds = null;

        /// <summary>
        /// Дополнительные категории, которые, которые не относятся к категориям моделей, но их экземпляры есть в модели
        /// </summary>
        private static readonly int[] additionalCategoryIds = new[]
        {
            (int)BuiltInCategory.OST_Areas,
            -2005301,
            (int)BuiltInCategory.OST_CurtaSystem,
            (int)BuiltInCategory.OST_Entourage,
            (int)BuiltInCategory.OST_Lines,
            (int)BuiltInCategory.OST_RasterImages,
            (int)BuiltInCategory.OST_Rooms,
            (int)BuiltInCategory.OST_MEPSpaces,
            -2005204,
            -2005210,
            -2005200,
            -2003100,
            (int)BuiltInCategory.OST_Assemblies,
        };

        /// <summary>
        /// Список категорий, которые нельзя использовать в расчётах
        /// </summary>
        private static readonly int[] AnalyseDataCategoryExceptions = new[]
        {
            -2000090,
            (int)BuiltInCategory.OST_DetailComponents,
            (int)BuiltInCategory.OST_Lines,
            (int)BuiltInCategory.OST_RasterImages,
            (int)BuiltInCategory.OST_Roads,
            -2005210,
            (int)BuiltInCategory.OST_Topography,
        };

        /// <summary>
        /// Список категорий, которые нельзя использовать для легенды
        /// </summary>
        private static readonly int[] LegendCategoryExceptions = new[]
        {
            (int)BuiltInCategory.OST_Areas,
            (int)BuiltInCategory.OST_CurtainWallMullions,
            (int)BuiltInCategory.OST_DuctCurves,
            (int)BuiltInCategory.OST_FlexDuctCurves,
            (int)BuiltInCategory.OST_FlexPipeCurves,
            (int)BuiltInCategory.OST_HVAC_Zones,
            (int)BuiltInCategory.OST_PipeCurves,
            -2000175,
            (int)BuiltInCategory.OST_Ramps,
            (int)BuiltInCategory.OST_Rooms,
            (int)BuiltInCategory.OST_ShaftOpening,
            (int)BuiltInCategory.OST_MEPSpaces,
            (int)BuiltInCategory.OST_Stairs,
            (int)BuiltInCategory.OST_AreaRein,
            (int)BuiltInCategory.OST_StructuralFramingSystem,
            -2005204,
            -2005200,
            -2009009,
            (int)BuiltInCategory.OST_Rebar,
            (int)BuiltInCategory.OST_Wire,
        };


        /// <summary>
        /// Получить список категорий
        /// </summary>
        public static Dictionary<int, string> GetModelCategories(ref Categories cats, CategorySetType type)
        {
            // AllCategories returns the cached dictionary itself, not a copy, so a caller that
            // adds or removes entries changes what every later call sees.
            if (type == CategorySetType.AllCategories)
            {
                return GetModelCategories(ref cats);
            }
            else
            {
                // Other types build a new dictionary from the cached one on each call. A category
                // is kept only if it is not an analysis exception. For any type other than
                // Categories4AnalyseData, including Categories4TransmitData, it must also not be a
                // legend exception. Example: OST_Rooms is kept for Categories4AnalyseData but
                // dropped for Categories4Legends, and OST_Lines is dropped for both.
                var resultCats = new Dictionary<int, string>();
                foreach (var catItem in GetModelCategories(ref cats))
                {
                    if (!AnalyseDataCategoryExceptions.Contains(catItem.Key))
                    {
                        if (type == CategorySetType.Categories4AnalyseData || !LegendCategoryExceptions.Contains(catItem.Key))
                        {
                            resultCats.Add(catItem.Key, catItem.Value);
                        }
                    }
                }
                return resultCats;
            }
        }
        /// <summary>
        /// Получить список категорий
        /// </summary>
        public static Dictionary<int, string> GetModelCategories(ref Categories cats)
        {
            // The dictionary is filled only on the first call. Later calls return it unchanged and
            // ignore cats, even if cats comes from another document. cats is only read, never
            // reassigned.
            if (_modelCategoryIds == null)
            {
                _modelCategoryIds = new Dictionary<int, string>();
                // A category is kept when it both allows bound parameters and can take
                // subcategories, or when its id is in the extra id list. Dictionary.Add throws if
                // an id repeats.
                foreach (Category cat in cats)
                {
                    // Если категория относится к моделям и на неё можно вешать общие параметры
                    if ((cat.AllowsBoundParameters && cat.CanAddSubcategory) ||
                        additionalCategoryIds.Contains(cat.Id.IntegerValue))
                    {
                        _modelCategoryIds.Add(cat.Id.IntegerValue, cat.Name);
                    }
                }
            }

            return _modelCategoryIds;
        }

        /// <summary>
        /// Определне того, разрешена ли категория в зависимости от типа
        /// </summary>
        public static bool IsCategoryAllowed(int categoryId, CategorySetType type)
        {
            // Applies the same rules as the filtered GetModelCategories to a single id, without
            // checking that the id is a model category. Example: OST_Stairs gives false for
            // Categories4Legends and true for Categories4AnalyseData, and an id in neither list
            // gives true for every type.
            if (type == CategorySetType.AllCategories)
            {
                return true;
            }
            else
            {
                // Categories4TransmitData reaches the legend test here, because only
                // Categories4AnalyseData skips it.
                if (!AnalyseDataCategoryExceptions.Contains(categoryId))
                {
                    if (type == CategorySetType.Categories4AnalyseData || !LegendCategoryExceptions.Contains(categoryId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Проверка того, относится ли категория элемента к категиям модели
        /// </summary>
        public static bool IsElementOfModelCategory(Element element, ref Categories categories, CategorySetType type = CategorySetType.AllCategories)
        {
            // Any exception raised while reading the element, its category or the cached
            // categories is swallowed and yields false.
            try
            {
                if (element == null)
                    return false;

                // Elements with no category are never counted as model elements.
                if (element.Category != null)
                {
                    // Не проверяем типы
                    if (element is ElementType)
                        return false;

                    // Если тип категорий - все
                    if (type == CategorySetType.AllCategories ||
                        !AnalyseDataCategoryExceptions.Contains(element.Category.Id.IntegerValue))
                    {
                        // Если тип категорий - все или не на легенду
                        if (type != CategorySetType.Categories4Legends ||
                            !LegendCategoryExceptions.Contains(element.Category.Id.IntegerValue))
                        {
                            // Here the legend list is checked only for Categories4Legends, so
                            // Categories4TransmitData drops just the analysis exceptions. The
                            // element's category must also be in the cached model dictionary,
                            // which the first call fills from categories.
                            return (GetModelCategories(ref categories).Keys.Contains(element.Category.Id.IntegerValue));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Получить категории экземпляров семейств, на которых можно создать параметр
        /// </summary>
        public static CategorySet GetFamilyInstanceCategories4SharedParameters(Document oDocument, DataTable oDataTable = null)
        {
            // Builds a new set from 35 fixed categories on every call, with nothing cached.
            // get_Item looks each one up in this document's categories, so ids and names come from
            // this document.
            CategorySet oCategories = new CategorySet();

            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_DuctTerminal));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Casework));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Columns));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_CommunicationDevices));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_DataDevices));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Doors));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_DuctAccessory));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_DuctFitting));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_ElectricalEquipment));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_ElectricalFixtures));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_FireAlarmDevices));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Furniture));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_FurnitureSystems));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_LightingDevices));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_LightingFixtures));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Mass));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_MechanicalEquipment));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_NurseCallDevices));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Parking));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_PipeAccessory));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_PipeFitting));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Planting));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_PlumbingFixtures));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_SecurityDevices));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Site));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_SpecialityEquipment));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Sprinklers));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralColumns));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_StructConnections));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFoundation));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFraming));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralStiffener));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_TelephoneDevices));
            oCategories.Insert(oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Windows));

            // When a table is given, one row of id and name is appended per category and existing
            // rows are kept. The table must already have two columns that accept an int and a
            // string, such as the schema from GetModelCategoryTable with bJustStructure.
            if (oDataTable != null)
            {
                foreach (Category oCat in oCategories)
                {
                    oDataTable.Rows.Add(new object[] { oCat.Id.IntegerValue, oCat.Name });
                }
            }

            return oCategories;
        }

        /// <summary>
        /// Добавить данные о системных категориях
        /// </summary>
        public static void AddSystemCategories(Document oDocument, ref DataTable dt)
        {
            // The first call builds rows for ceilings, floors, roofs, rooms and walls and caches
            // them. Later calls merge the cached rows without reading the document, so the names
            // stay those of the first document.
            DataTable tempDt = SystemCategoriesCache;

            if (tempDt != null)
            {
                // A copy of the cache is merged, so the cached table itself is never handed to
                // Merge.
                dt.Merge(tempDt.Copy());
            }
            else
            {
                // Clone copies only dt's columns, so the cached rows follow the first caller's
                // schema. A dt without columns that accept an int id and a name would make the
                // Rows.Add calls below throw.
                tempDt = dt.Clone();
                Category tempCat = null;

                tempCat = oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings);
                tempDt.Rows.Add(new object[] { tempCat.Id.IntegerValue, tempCat.Name });

                tempCat = oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Floors);
                tempDt.Rows.Add(new object[] { tempCat.Id.IntegerValue, tempCat.Name });

                tempCat = oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Roofs);
                tempDt.Rows.Add(new object[] { tempCat.Id.IntegerValue, tempCat.Name });

                tempCat = oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms);
                tempDt.Rows.Add(new object[] { tempCat.Id.IntegerValue, tempCat.Name });

                tempCat = oDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
                tempDt.Rows.Add(new object[] { tempCat.Id.IntegerValue, tempCat.Name });

                // The cache gets its own copy, and that first schema is reused by every later
                // merge, whatever dt is passed then.
                SystemCategoriesCache = tempDt.Copy();
                dt.Merge(tempDt.Copy());
            }
        }

        /// <summary>
        /// Получить таблицу-список 
        /// </summary>
        public static DataTable GetModelCategoryTable(Document document, bool bAddNone = true, bool bJustStructure = false)
        {
            // With bJustStructure the result is an empty table with an int id column and a name
            // column, the same schema as the filled branch.
            if (bJustStructure)
            {
                DataTable retTable = new DataTable(GlobalConstants.Global_Categories);
                retTable.Columns.Add(GlobalConstants.Global_Id, typeof(int));
                retTable.Columns.Add(GlobalConstants.Global_Name);
                return retTable;
            }
            else
            {
                // CategoriesCache holds the element-insert list, so it is not used here and
                // this method always builds a new table of the model categories.
                DataTable dt = new DataTable(GlobalConstants.Global_Categories);
                // The id column is typed int, so it can hold -1 for the None row and the negative
                // category ids Revit uses.
                dt.Columns.Add(GlobalConstants.Global_Id, typeof(int));
                dt.Columns.Add(GlobalConstants.Global_Name);

                if (bAddNone)
                {
                    // Row 0 with id -1 marks the localized None entry. It is inserted before the
                    // categories, so it stays first.
                    DataRow newRow = dt.NewRow();
                    newRow[GlobalConstants.Global_Id] = -1;
                    newRow[GlobalConstants.Global_Name] = Localization.GetString("globalCaptionNone");
                    dt.Rows.InsertAt(newRow, 0);
                }

                // Инициализируем список значений категорий
                var cats = document.Settings.Categories;

                // Получаем список всех категорий
                var myCats = GetModelCategories(ref cats, CategorySetType.AllCategories);
                // Category rows come after the optional None row, in the dictionary's enumeration
                // order. Example: with bAddNone and three model categories the table has four
                // rows, the first with id -1.
                foreach (KeyValuePair<int, string> idValue in myCats)
                {
                    dt.Rows.Add(new object[] { idValue.Key, idValue.Value });
                }

                return dt;
            }
        }

        /// <summary>
        /// Получить таблица-список категорий, доступных для вставки новых элементов
        /// </summary>
        public static DataTable GetCategories4ElementInsert(Document oDocument, bool bAddNone = true, bool bJustStructure = false)
        {
            // Same empty two-column schema as GetModelCategoryTable, so both tables can be bound
            // or merged alike.
            if (bJustStructure)
            {
                DataTable retTable = new DataTable(GlobalConstants.Global_Categories);
                retTable.Columns.Add(GlobalConstants.Global_Id, typeof(int));
                retTable.Columns.Add(GlobalConstants.Global_Name);
                return retTable;
            }
            else
            {
                DataTable dt = null;
                // flag records a cache hit. Only on a miss is FillCategories called, and it stores
                // this table as the cache.
                bool flag = false;
                if (CategoriesCache != null)
                {
                    // On a cache hit the cached table is changed in place.
                    dt = CategoriesCache;
                    flag = true;
                }
                else
                {
                    dt = new DataTable(GlobalConstants.Global_Categories);
                    dt.Columns.Add(GlobalConstants.Global_Id, typeof(int));
                    dt.Columns.Add(GlobalConstants.Global_Name);
                }

                if (bAddNone)
                {
                    // A None row is added only when row 0 is not already one, so repeated calls
                    // with bAddNone keep a single None row at the front of the cached table. On
                    // the first call the table is empty, so the None row goes in before the
                    // categories.
                    if (dt.Rows.Count == 0 || (int)dt.Rows[0][GlobalConstants.Global_Id] != -1)
                    {
                        DataRow newRow = dt.NewRow();
                        newRow[GlobalConstants.Global_Id] = -1;
                        newRow[GlobalConstants.Global_Name] = Localization.GetString("globalCaptionNone");
                        dt.Rows.InsertAt(newRow, 0);
                    }
                }
                else
                {
                    // Without bAddNone, a leading None row is deleted from the table, so the
                    // cached table loses it as well.
                    if (dt.Rows.Count > 0 && (int)dt.Rows[0][GlobalConstants.Global_Id] == -1)
                    {
                        dt.Rows[0].Delete();
                    }
                }

                if (!flag)
                {
                    // On a miss the None row, if any, is already at index 0, so the fixed
                    // categories are appended after it.
                    FillCategories(oDocument, ref dt);
                }

                // A copy is returned so that callers cannot change the cached table. The cache
                // itself is still changed by the None-row steps above.
                return dt.Copy();
            }
        }

        /// <summary>
        /// Добавить категории, которые доступны пользователю для создания экземпляров
        /// </summary>
        private static void FillCategories(Document oDocument, ref DataTable dt)
        {
            // Appends 39 fixed categories in this order, looking each one up in the document's
            // categories. One of them is selected by a raw id cast to BuiltInCategory.
            Categories oCategories = oDocument.Settings.Categories;
            Category curCategory = null;

            curCategory = oCategories.get_Item(BuiltInCategory.OST_DuctTerminal);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item((BuiltInCategory)(-2005301));
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_CableTrayFitting);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Casework);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Columns);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_CommunicationDevices);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_ConduitFitting);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_DataDevices);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Doors);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_DuctAccessory);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_DuctFitting);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_ElectricalEquipment);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_ElectricalFixtures);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Entourage);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_FireAlarmDevices);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Furniture);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_FurnitureSystems);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_GenericModel);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_LightingDevices);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_LightingFixtures);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Mass);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_MechanicalEquipment);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_NurseCallDevices);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Parking);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_PipeAccessory);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_PipeFitting);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Planting);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_PlumbingFixtures);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_SecurityDevices);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Site);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_SpecialityEquipment);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Sprinklers);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_StructuralColumns);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_StructConnections);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_StructuralFoundation);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_StructuralFraming);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_StructuralStiffener);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_TelephoneDevices);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            curCategory = oCategories.get_Item(BuiltInCategory.OST_Windows);
            dt.Rows.Add(new object[] { curCategory.Id.IntegerValue, curCategory.Name });

            // The table itself, not a copy, becomes the cache, along with any None row already at
            // index 0.
            CategoriesCache = dt;
        }

        /// <summary>
        /// Тип набора элементов
        /// </summary>
        public enum CategorySetType
        {
            /// <summary>
            /// AllCategories applies no exclusion, Categories4AnalyseData drops the analysis
            /// exceptions and Categories4Legends drops both lists. Categories4TransmitData drops
            /// both lists in GetModelCategories and IsCategoryAllowed, but only the analysis
            /// exceptions in IsElementOfModelCategory.
            /// </summary>
            AllCategories = 0,
            Categories4AnalyseData = 1,
            Categories4Legends = 2,
            Categories4TransmitData = 3,
        }
    }
}
