namespace BelveTra.Revit.Extentions.ElementsFilter
{
    public class GlobalConstants
    {
        /// <summary>
        /// The file names below are suffixes and are joined to a prefix elsewhere.
        /// </summary>
        public static string emptyDataString = "<Empty>";

        public static string File_FilterFile = "_elementFilter.xml";
        public static string File_ChosedCats = "_ChoosedCategories.xml";

        /// <summary>
        /// Название - все элементы
        /// </summary>
        public static string Global_AllElements = "All elements";

        /// <summary>
        /// Global_Name is a plain column name. Global_Id holds a localization key, but
        /// GetModelCategoryTable uses it as the name of the id column, and changing it renames that
        /// column.
        /// </summary>
        public static string Global_Name = "Name";

        /// <summary>
        /// Категории
        /// </summary>
        public static string Global_Categories = "Categories";

        /// <summary>
        /// This value, and the other globalCaption values below, are localization keys and not
        /// display text.
        /// </summary>
        public static string Global_Document = "globalCaptionDocument";

        /// <summary>
        /// Тип функционального значения
        /// </summary>
        public static string Global_Functionality = "globalCaptionFunctionality";

        /// <summary>
        /// Семейство основы элемента
        /// </summary>
        public static string Global_HostFamily = "globalCaptionHostFamily";

        /// <summary>
        /// Тип семейства основы элемента
        /// </summary>
        public static string Global_HostType = "globalCaptionHostType";

        /// <summary>
        /// Категория
        /// </summary>
        public static string Global_Category = "globalCaptionCategory";

        /// <summary>
        /// Уровень
        /// </summary>
        public static string Global_Level = "globalCaptionLevel";

        /// <summary>
        /// Семейство
        /// </summary>
        public static string Global_Family = "globalCaptionFamily";

        /// <summary>
        /// Тип
        /// </summary>
        public static string Global_Type = "globalCaptionType";

        /// <summary>
        /// Название помещения
        /// </summary>
        public static string Global_RoomName = "globalCaptionRoomName";

        /// <summary>
        /// Номер помещения
        /// </summary>
        public static string Global_RoomNumber = "globalCaptionRoomNumber";

        /// <summary>
        /// Отдел
        /// </summary>
        public static string Global_Department = "globalCaptionDepartment";

        /// <summary>
        /// Название зоны
        /// </summary>
        public static string Global_ZoneName = "globalCaptionZoneName";

        /// <summary>
        /// Название пространства
        /// </summary>
        public static string Global_SpaceName = "globalCaptionSpaceName";

        /// <summary>
        /// Номер пространства
        /// </summary>
        public static string Global_SpaceNumber = "globalCaptionSpaceNumber";

        /// <summary>
        /// Стадия
        /// </summary>
        public static string Global_Phase = "globalCaptionPhase";

        /// <summary>
        /// Id элемента
        /// </summary>
        public static string Global_Id = "globalCaptionId";

        /// <summary>
        /// Метка
        /// </summary>
        public static string Global_Mark = "globalCaptionMark";

        /// <summary>
        /// Марка основы
        /// </summary>
        public static string Global_HostMark = "globalCaptionHostMark";

        /// <summary>
        /// Id основы
        /// </summary>
        public static string Global_HostID = "globalCaptionHostID";

        /// <summary>
        /// Тип системы
        /// </summary>
        public static string Global_SystemType = "globalCaptionSystemType";

        /// <summary>
        /// Имя системы
        /// </summary>
        public static string Global_SystemName = "globalCaptionSystemName";

        /// <summary>
        /// Стадия расчёта ВОР
        /// </summary>
        public static string Global_BID_Phase = "globalCaptionBID_Phase";

        /// <summary>
        /// Ключевая заметка ВОР
        /// </summary>
        public static string Global_BID_Keynote = "globalCaptionBID_Keynote";
    }
}
