/*
 * Builds lists of Revit categories, either as id-to-name dictionaries or as two-column DataTables
 * with Id and Name, and keeps results in static fields for the rest of the process.
 * GetModelCategories collects the model categories once and hands out filtered views of that set,
 * and GetModelCategoryTable turns them into table rows. GetCategories4ElementInsert uses the fixed
 * list that FillCategories writes instead. Both table methods first add or remove a leading "none"
 * row with Id -1, then return a copy. Because the caches are static, the document passed on the
 * first call decides what later calls get.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions.VB
{
    internal class MyCategories
    {
        /// <summary>
        /// FillCategories fills this with the table it was handed, and GetCategories4ElementInsert
        /// reuses it afterwards. The "none" row at its top is inserted or removed in place on each
        /// call, so its state follows the most recent bAddNone.
        /// </summary>
        private static DataTable CategoriesCache = null;
        private static DataTable SystemCategoriesCache = null;
        /// <summary>
        /// GetModelCategories fills this on its first call and never resets it. Later calls ignore
        /// their Categories argument and return this same instance.
        /// </summary>
        private static Dictionary<int, string> _modelCategoryIds = null;

        /// <summary>
        /// Category ids that GetModelCategories keeps even when the category fails its
        /// bound-parameter and subcategory test.
        /// </summary>
        private static readonly int[] additionalCategoryIds =
        {
            -2003200,
            -2005301,
            -2000340,
            -2001370,
            -2000051,
            -2000560,
            -2000160,
            -2003600,
            -2005204,
            -2005210,
            -2005200,
            -2003100,
            -2000267,
        };

        /// <summary>
        /// Ids left out of both filtered sets in GetModelCategories(cats, type).
        /// </summary>
        private static readonly int[] AnalyseDataCategoryExceptions =
        {
            -2000090,
            -2002000,
            -2000051,
            -2000560,
            -2001220,
            -2005210,
            -2001340,
        };

        /// <summary>
        /// Ids dropped only from the Categories4Legends set. The analyse-data set keeps them unless
        /// AnalyseDataCategoryExceptions also lists them.
        /// </summary>
        private static readonly int[] LegendCategoryExceptions =
        {
            -2003200,
            -2000171,
            -2008000,
            -2008020,
            -2008050,
            -2008107,
            -2008044,
            -2000175,
            -2000180,
            -2000160,
            -2000996,
            -2003600,
            -2000120,
            -2009003,
            -2001327,
            -2005204,
            -2005200,
            -2009009,
            -2009000,
            -2008039,
        };

        /// <summary>
        /// AllCategories gets the cached dictionary itself, while the other two values get a new
        /// filtered dictionary.
        /// </summary>
        internal enum CategorySetType
        {
            AllCategories,
            Categories4AnalyseData,
            Categories4Legends,
        }

        /// <summary>
        /// Returns a Copy, so callers can change the result without touching a cached table. When
        /// bJustStructure is true, the result is an empty Id/Name table with no rows, whatever
        /// bAddNone says.
        /// </summary>
        public static DataTable GetModelCategoryTable(Autodesk.Revit.DB.Document document,
            bool bAddNone = true, bool bJustStructure = false)
        {
            if (bJustStructure)
            {
                DataTable dTable1 = new DataTable("Categories");
                dTable1.Columns.Add("Id", typeof(int));
                dTable1.Columns.Add("Name");
                return dTable1;
            }

            bool fromCache = false;
            DataTable dTable;
            // SystemCategoriesCache is kept apart from the element-insert cache, so this method
            // always returns the full model category list.
            if (SystemCategoriesCache != null)
            {
                dTable = MyCategories.SystemCategoriesCache;
                fromCache = true;
            }
            else
            {
                dTable = new DataTable("Categories");
                dTable.Columns.Add("Id", typeof(int));
                dTable.Columns.Add("Name");
            }

            if (bAddNone)
            {
                // True when the table is empty or its first Id is not -1, so a "none" row is never
                // added twice. On a fresh table this runs before any categories are added, which
                // puts the row at index 0 with the categories after it.
                if (Conversions.ToBoolean((dTable.Rows.Count == 0) ||
                                          Conversions.ToBoolean(Operators.NotObject(
                                              Operators.CompareObjectEqual(dTable.Rows[0]["Id"], (-1),
                                                  false)))))
                {
                    DataRow row = dTable.NewRow();
                    row["Id"] = -1;
                    row["Name"] = Ac.Mui.Localization.GetString("gNone");
                    dTable.Rows.InsertAt(row, 0);
                }
            }
            else
            {
                // For a row still in the Added state, Delete removes it from Rows at once. If its
                // changes were already accepted, Delete only marks it Deleted and the row stays in
                // the collection.
                if ((dTable.Rows.Count > 0) && Operators.ConditionalCompareObjectEqual(dTable.Rows[0]["Id"], -1, false))
                    dTable.Rows[0].Delete();
            }

            // This branch never stores the table in a cache, so the full list is rebuilt
            // into a new table on every call. The lookup itself is
            // cached in _modelCategoryIds.
            if (!fromCache)
            {
                // Held in a local because GetModelCategories takes the collection by ref, which
                // needs a variable rather than a property.
                Autodesk.Revit.DB.Categories categories = document.Settings.Categories;

                // With AllCategories, the rows are every cached model category in the dictionary's
                // enumeration order, placed after any "none" row.
                Dictionary<int, string> dictionary =
                    GetModelCategories(ref categories, MyCategories.CategorySetType.AllCategories);

                foreach (KeyValuePair<int, string> c in dictionary)
                    dTable.Rows.Add(c.Key, c.Value);
            }

            return dTable.Copy();
        }

        /// <summary>
        /// Example: -2000051 is in AnalyseDataCategoryExceptions, so it is left out of both sets.
        /// -2003200 is listed only in LegendCategoryExceptions, so it is kept for
        /// Categories4AnalyseData and dropped for Categories4Legends.
        /// </summary>
        public static Dictionary<int, string> GetModelCategories(ref Autodesk.Revit.DB.Categories cats,
            MyCategories.CategorySetType type)
        {
            // This hands back the cached dictionary itself, so a caller that adds or removes
            // entries changes what every later call returns.
            if (type == MyCategories.CategorySetType.AllCategories) return GetModelCategories(ref cats);

            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            foreach (KeyValuePair<int, string> category in GetModelCategories(ref cats))
            {
                // Passes when the id is absent from the analyse-data exceptions, and either the
                // set is for analyse data or the id is also absent from the legend exceptions.
                if (!AnalyseDataCategoryExceptions.Contains(category.Key) && ((type == CategorySetType.Categories4AnalyseData) ||
                                                                      !LegendCategoryExceptions.Contains(
                                                                          category.Key)))
                    dictionary.Add(category.Key, category.Value);
            }

            return dictionary;
        }

        /// <summary>
        /// cats is only read, and only on the first call. The ref modifier is not used to replace
        /// it.
        /// </summary>
        public static Dictionary<int, string> GetModelCategories(ref Autodesk.Revit.DB.Categories cats)
        {
            if (_modelCategoryIds == null)
            {
                _modelCategoryIds = new Dictionary<int, string>();
                foreach (Autodesk.Revit.DB.Category CUP in cats)
                {
                    // A category qualifies when it can carry bound parameters and take
                    // subcategories, or when its id is in additionalCategoryIds. Dictionary.Add
                    // throws if the same id arrives twice.
                    if ((CUP.AllowsBoundParameters && CUP.CanAddSubcategory) ||
                        additionalCategoryIds.Contains(CUP.Id.IntegerValue))
                        _modelCategoryIds.Add(CUP.Id.IntegerValue, CUP.Name);
                }
            }

            return _modelCategoryIds;
        }

        /// <summary>
        /// Handles the "none" row and copies on return the same way as GetModelCategoryTable. Its
        /// rows come from the fixed list in FillCategories, and that result is cached, so oDocument
        /// is read only on the call that fills the cache.
        /// </summary>
        public static DataTable GetCategories4ElementInsert(Autodesk.Revit.DB.Document oDocument,
            bool bAddNone = true, bool bJustStructure = false)
        {
            // Returns before the cache is touched, so this path neither fills nor changes
            // CategoriesCache.
            if (bJustStructure)
            {
                DataTable dTable1 = new DataTable("Categories");
                dTable1.Columns.Add("Id", typeof(int));
                dTable1.Columns.Add("Name");
                return dTable1;
            }

            bool fromCache = false;
            DataTable dTable;
            // CategoriesCache is used only by this method and FillCategories.
            if (CategoriesCache != null)
            {
                dTable = MyCategories.CategoriesCache;
                fromCache = true;
            }
            else
            {
                dTable = new DataTable("Categories");
                dTable.Columns.Add("Id", typeof(int));
                dTable.Columns.Add("Name");
            }

            if (bAddNone)
            {
                if (Conversions.ToBoolean((dTable.Rows.Count == 0) ||
                                          Conversions.ToBoolean(Operators.NotObject(
                                              Operators.CompareObjectEqual(dTable.Rows[0]["Id"], (-1),
                                                  false)))))
                {
                    DataRow row = dTable.NewRow();
                    row["Id"] = -1;
                    row["Name"] = Ac.Mui.Localization.GetString("gNone");
                    dTable.Rows.InsertAt(row, 0);
                }
            }
            else
            {
                if ((dTable.Rows.Count > 0) && Operators.ConditionalCompareObjectEqual(dTable.Rows[0]["Id"], -1, false))
                    dTable.Rows[0].Delete();
            }

            // On the first call the table already holds the "none" row if bAddNone asked for it.
            // FillCategories appends the categories after it and stores the table as the cache.
            if (!fromCache) FillCategories(oDocument, ref dTable);
            return dTable.Copy();
        }

        /// <summary>
        /// Appends one row per built-in category in the fixed order shown, then keeps dt itself as
        /// CategoriesCache. dt is passed by ref but not reassigned, so the caller's table and the
        /// cache are the same object.
        /// </summary>
        private static void FillCategories(Autodesk.Revit.DB.Document oDocument, ref DataTable dt)
        {
            Autodesk.Revit.DB.Categories categories = oDocument.Settings.Categories;
            // Each category is looked up in the document's Categories collection, so the stored
            // Name is the one that document reports.
            Autodesk.Revit.DB.Category category2 =
                categories[Autodesk.Revit.DB.BuiltInCategory.OST_DuctTerminal];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_AudioVisualDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_CableTrayFitting];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Casework];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Columns];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_CommunicationDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_ConduitFitting];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_DataDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Doors];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_DuctAccessory];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_DuctFitting];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_ElectricalEquipment];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_ElectricalFixtures];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Entourage];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_FireAlarmDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Furniture];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_FurnitureSystems];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_LightingDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_LightingFixtures];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Mass];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_MechanicalEquipment];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_NurseCallDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Parking];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_PipeAccessory];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_PipeFitting];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Planting];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_PlumbingFixtures];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_SecurityDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Site];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_SpecialityEquipment];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Sprinklers];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_StructConnections];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFoundation];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_StructuralStiffener];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_TelephoneDevices];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            category2 = categories[Autodesk.Revit.DB.BuiltInCategory.OST_Windows];
            dt.Rows.Add(category2.Id.IntegerValue, category2.Name);
            // Stores the same instance the caller later copies, so the cache keeps any "none" row
            // added before filling.
            CategoriesCache = dt;
        }
    }
}
