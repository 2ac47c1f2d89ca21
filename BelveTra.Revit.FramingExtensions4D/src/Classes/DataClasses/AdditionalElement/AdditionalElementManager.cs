/*
 * Keeps a frame's horizontal, vertical and vertical-support-stud additional element records, two
 * lazily handled settings objects and the unique ids of detail instances on vertical faces. The
 * collection methods flatten horizontal records with their nested children and gather beam
 * instances from each created segment; they swallow exceptions and return whatever was gathered
 * before the failure. Deletion starts from a selected instance: the frame finds the owning record,
 * it is resolved to the lowest-numbered member of its group and flagged DeleteGroup. The frame is
 * then rebuilt either by a per-group short update followed by PersistOn or by a full UpdateFrame,
 * chosen by a global setting.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.AdditionalStud;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement
{
    /// <summary>
    /// Основной класс управляющий значениями дополнительных элементов. 
    /// </summary>
    public class AdditionalElementManager
    {
        #region Properties

        /// <summary>
        /// Backing value only; the public getter calls InitAdditionaTabs on it at every read, and a
        /// null value stays null.
        /// </summary>
        private NoggingInfo _additionalHorElementSettings;
        private AdditionalVerticalInfo _additionalVerElementSettings;
        /// <summary>
        /// Built on first read from AdditionalHorElementSettings and cached; later changes to that
        /// property do not rebuild it unless this field is set back to null.
        /// </summary>
        private NoggingSettings _additionalHorizontalElementSettings;
        /// <summary>
        /// These three lists start empty, but their setters accept null. GetAllHorizontal checks
        /// Horizontal for null and GetAllVerBeams uses a null-conditional on Vertical, so both
        /// still return lists.
        /// </summary>
        private List<AdditionalElementCreateData> _horizontal = new List<AdditionalElementCreateData>();
        private List<AdditionalVerticalCreateData> _vertical = new List<AdditionalVerticalCreateData>();
        private List<AdditionalVerticalAdditionalStudCreateData> _verticalSupportStuds = new List<AdditionalVerticalAdditionalStudCreateData>();
        public AdditionalVerticalBlockManager AdditionalVerticalBlocksManager { get; set; } = new AdditionalVerticalBlockManager();
        /// <summary>
        /// Holds unique id strings, not elements; they are resolved against a Document through
        /// CollectorUtils when read.
        /// </summary>
        public List<string> DetailsOnVericalFace { get; set; } = new List<string>();

        #endregion
        #region Constructors

        public AdditionalElementManager() { 
        }

        #endregion
        #region SerializationFieldsAndProperties

        /// <summary>
        /// Under the ShouldSerialize naming convention used by serializers such as XmlSerializer,
        /// returning false keeps AdditionalHorElementSettings out of serialized output; the
        /// attribute hides the method from IntelliSense.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeAdditionalHorElementSettings()
        {
            return false;
        }
        public NoggingInfo AdditionalHorElementSettings
        {
            get
            {
                _additionalHorElementSettings?.InitAdditionaTabs();
                return _additionalHorElementSettings;
            }
            set
            {
                _additionalHorElementSettings = value;
            }
        }
        public NoggingSettings AdditionalHorizontalElementSettings
        {
            get
            {
                if (_additionalHorizontalElementSettings == null)
                {
                    _additionalHorizontalElementSettings = new NoggingSettings(AdditionalHorElementSettings);
                }
                return _additionalHorizontalElementSettings;
            }
            set
            {
                _additionalHorizontalElementSettings = value;
            }
        }
        public List<AdditionalElementCreateData> Horizontal
        {
            get { return _horizontal; }
            set { _horizontal = value; }
        }
        public List<AdditionalVerticalCreateData> Vertical
        {
            get { return _vertical; }
            set { _vertical = value; }
        }


        public List<AdditionalVerticalAdditionalStudCreateData> VerticalSupportStuds
        {
            get { return _verticalSupportStuds; }
            set { _verticalSupportStuds = value; }
        }
        public AdditionalVerticalInfo AdditionalVerElementSettings
        {
            get
            {
                return _additionalVerElementSettings;
            }
            set
            {
                _additionalVerElementSettings = value;
            }
        }
        #endregion

        #region Methods

        public List<AdditionalElementCreateData> GetAllHorizontal()
        {
            if (Horizontal == null)
            {
                return new List<AdditionalElementCreateData>();
            }
            // Flattens only one level: children of nested elements are not added. Example:
            // Horizontal [A(nested B, C), D] gives [A, D, B, C].
            var nested = Horizontal.Where(x => x.NestedElements != null)
                .SelectMany(x => x.NestedElements)
                .ToList();
            if (nested.Any())
            {
                List<AdditionalElementCreateData> vecs = new List<AdditionalElementCreateData>(Horizontal);
                vecs.AddRange(nested);
                return vecs;
            }
            // With no nested elements the Horizontal list instance itself is returned, so a caller
            // that changes the result changes Horizontal.
            return Horizontal;
        }

        /// <summary>
        /// Возвращает все отдельные балки, которые были задействованы при построении доп.эл.
        /// Является экземперляром родительского класса, поэтому при неоходимости, ввести соответствующая проверка
        /// </summary>
        internal List<FamilyInstance> GetAllHorBeams(Document doc)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();
            try
            {
                // Includes nested horizontal elements via GetAllHorizontal. If an exception is
                // thrown part-way, beams already added are still returned.
                GetAllHorizontal()?.FindAll(x => x.CreatedSegment?.ProfileCurve != null)
                    .ForEach(x => beams.AddRange(x.CreatedSegment.GetAllBeams(doc)));
            }
            catch { }
            return beams;
        }

        /// <summary>
        /// Возвращает все отдельные балки, которые были задействованы при построении доп.эл.
        /// Является экземперляром родительского класса, поэтому при неоходимости, ввести соответствующая проверка
        /// </summary>
        internal List<FamilyInstance> GetAllVerBeams(Document doc)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();
            try
            {
                // Unlike the horizontal version, nested vertical elements are not flattened here.
                Vertical?.FindAll(x => x.CreatedSegment?.ProfileCurve != null)
                    .ForEach(x => beams.AddRange(x.CreatedSegment.GetAllBeams(doc)));
            }
            catch { }
            return beams;
        }
        /// <summary>
        /// Получить экземпляры семейства деталей созданных при построении вертикальных элементов
        /// </summary>
        internal List<FamilyInstance> GetAllDetailsOnVerticalFace(Document doc)
        {
            List<FamilyInstance> familyInstances = new List<FamilyInstance>();
            try
            {
                // Ids that do not resolve or resolve to something other than a FamilyInstance are
                // skipped silently.
                foreach (var x in DetailsOnVericalFace)
                {
                    if (CollectorUtils.GetElement(doc, x) is FamilyInstance fs)
                    {
                        familyInstances.Add(fs);
                    }
                }
            }
            catch
            {
            }

            return familyInstances;
        }
        #region DeleteElementDependMethods
        /// <summary>
        /// Удаляет выбранный федерированный дополнительный элемент. 
        /// Так же установщик может выбрать это меню и из экземпляров установщика по назначению. 
        /// </summary>
        public static Result PromtToDeleteAdditionalElement(
            FamilyInstance selectedAdditionalElement,
            bool updateFrame, TotalFrame frame, FramingHost frameHost)
        {
            try
            {
                // Without CommonWallFrameInfo nothing happens, yet Succeeded is still returned.
                if (frame?.CommonWallFrameInfo != null)
                {
                    string id = selectedAdditionalElement.UniqueId;
                    AdditionalElementCreateData hor = null;
                    AdditionalVerticalCreateData vert = null;
                    // The result can be a horizontal record, a vertical record or a vertical
                    // block; any other value leaves hor and vert null.
                    var res = frame.FindAdditionalElementByStud(id, out var _);
                    if (res is AdditionalElementCreateData horTmp)
                    {
                        hor = res as AdditionalElementCreateData;
                        // Swaps the clicked record for its group's main horizontal element so the
                        // flag and the group update act on the group as a whole.
                        hor = AdditionalHorizontalGroupUpdater.GetMainGroupElementAdditionHorizontal(hor, frame);
                    }
                    else if (res is AdditionalVerticalCreateData vertTmp)
                    {
                        vert = GetMainGroupElementAdditionalStud(frame, res as AdditionalVerticalCreateData);
                    }
                    else if(res is AdditionalVerticalBlock.AdditionalVerticalBlock vertB) {
                        // Vertical blocks are deleted by their own service and return at once;
                        // DeleteGroup and UpdateFrame are not used for them.
                        AdditionalVerticalBlockServices.Delete(res as AdditionalVerticalBlock.AdditionalVerticalBlock, frame, frameHost, updateFrame);
                        return Result.Succeeded;
                    }

                    if (res != null)
                    {
                        if (hor != null)
                        {
                            // The flag goes on the group's main record, not on the clicked one.
                            // With updateFrame false only this flag changes and the rebuild is
                            // left to the caller.
                            hor.DeleteGroup = true;
                        }
                        else if (vert != null)
                        {
                            vert.DeleteGroup = true;
                        }
                        if (updateFrame)
                        {
                            UpdateFrame(hor, vert, frame, frameHost);
                        }
                    }
                }
            }
            catch
            {
            }
            // Every path returns Succeeded, including exceptions swallowed above.
            return Result.Succeeded;
        }

        /// <summary>
        /// Необходимо для того чтобы в случае если вертикальный элемент обновляется вместе с группой, то данные берутся из первого элемента в группе
        /// иначе же левелинг позиция и число считаются неправильно (одинаковые числа ВА25 и т.д в разных группах), что приводит к тому что элементы не удаляются при перестроении, 
        /// но потом накладываются один на другой
        /// </summary>
        public static AdditionalVerticalCreateData GetMainGroupElementAdditionalStud(TotalFrame frame, AdditionalVerticalCreateData vert)
        {
            // Looks in Vertical first and then in VerticalSupportStuds. Example: a group with
            // NumberInGroup 3, 1 and 2 returns the member numbered 1. An ungrouped record is
            // returned as it is.
            if (!string.IsNullOrWhiteSpace(vert.GroupUid))
            {
                var group = frame.AdditionalElementsManager.Vertical
                    .FindAll(x => x.GroupUid == vert.GroupUid);
                // A group with a single member in Vertical falls through to the support-stud
                // search and finally returns vert itself.
                if (group.Count > 1)
                {
                    int minNumber = group.Min(x => x.NumberInGroup);
                    return group.Find(x => x.NumberInGroup == minNumber);
                }
                var groupStuds = frame.AdditionalElementsManager.VerticalSupportStuds
                    .FindAll(x => x.GroupUid == vert.GroupUid);
                if (groupStuds.Count > 1)
                {
                    int minNumber = groupStuds.Min(x => x.NumberInGroup);
                    return groupStuds.Find(x => x.NumberInGroup == minNumber);
                }
            }
            return vert;
        }

        /// <summary>
        /// Обновляет рамку. Необходимо для того чтобы обновлять рамку с учетом выбранных пользователем параметров (см. UseShortUpdateWerePossible = false).
        /// В остальных случаях быстрое обновление и нет необходимости передавать параметры иди использовать полный и медленный UpdateFrame
        /// </summary>
        private static void UpdateFrame(AdditionalElementCreateData hor,
            AdditionalVerticalCreateData vert,  TotalFrame frameFrame, FramingHost frameHost)
        {
            FramingUpdater frameUpdater = FramingUpdater.GetUpdaterForFrame(frameHost, frameFrame);
            // This global flag decides between a targeted update of one group and a full frame
            // rebuild.
            bool UseShortUpdate = GLOBAL_SETTINGS.UseShortUpdateWerePossible;
            if (hor != null)
            {
                if (UseShortUpdate)
                {
                    // The short update rebuilds only the group matching hor.GroupUid, using
                    // opening boxes taken from the frame manager.
                    AdditionalHorizontalGroupUpdater updater = new AdditionalHorizontalGroupUpdater(frameUpdater);
                    updater.UpdateSingleAdditionalHorizontalAdditionalElement(
                        hor.GroupUid, frameFrame, frameUpdater._frameManager, FrameBoxes.GetOpeningBoxesNoHeightWidth(frameUpdater._frameManager));
                    frameFrame.PersistOn(frameHost, frameUpdater.MainLayer);
                }
                else
                {
                    frameUpdater.UpdateFrame(frameFrame, true, null, false);
                }

            }
            else if (vert != null)
            {
                if (UseShortUpdate)
                {
                    // Support studs have their own group updater. Other vertical records go to
                    // AdditionalStudUpdater, which also gets the opening boxes from elements.
                    if (vert is AdditionalVerticalAdditionalStudCreateData asupportData)
                    {
                        new AdditionalVerticalSupportStudGroupUpdater(frameUpdater).UpdateSingleAdditionalVerticalSupportStudAdditionalElement(
                            vert as AdditionalVerticalAdditionalStudCreateData, FrameBoxes.GetOpeningBoxesNoHeightWidth(frameUpdater._frameManager), frameUpdater.GetOpeningBoxesFromElements(true));
                    }
                    else
                    {
                       new AdditionalStudUpdater(frameUpdater._frameManager.FrameHost.Document).UpdateSingleAdditionalVerticalAdditionalElement(
                            frameUpdater, vert, frameFrame, frameUpdater._frameManager, FrameBoxes.GetOpeningBoxesNoHeightWidth(frameUpdater._frameManager), frameUpdater.GetOpeningBoxesFromElements(true));
                    }
                    // PersistOn is called here only after a short update; the full UpdateFrame
                    // branch does not call it in this method.
                    frameFrame.PersistOn(frameHost, frameUpdater.MainLayer);
                }
                else
                {
                    frameUpdater.UpdateFrame(frameFrame, true, null, false);
                }
            }
        }
        #endregion

        public List<FamilyInstance> GetAdditionalDetailsOnVerticalFace(Document doc)
        {
            var res = new List<FamilyInstance>();
            try
            {
                // Unlike GetAllDetailsOnVerticalFace, Cast throws if any element is not a
                // FamilyInstance. The catch then leaves res as the empty list, so the result is
                // empty.
                res = CollectorUtils.GetElements(doc, DetailsOnVericalFace)
                    .Cast<FamilyInstance>().ToList();
            }
            catch
            {

            }
            return res;
        }
        #endregion
    }
}
