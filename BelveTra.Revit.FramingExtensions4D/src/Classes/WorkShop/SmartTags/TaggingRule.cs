/*
 * TaggingRule holds the tag settings for one Revit element category or, when Category is -1, for a
 * group of element kinds chosen by GroupId, with one TaggingDetails entry per view type. On
 * construction the rule stores its details, category and group, and Initialize then gives it a new
 * ID, builds CommonSettings for the category and fills each detail's horizontal and vertical
 * position choices. SetTagTypes asks TaggingRepository for the available tag types and adds a
 * leading "none" entry with GUID "-1". It then gives that one list to every detail's template and
 * has each template check itself against the document. Name and the face-offset visibility both
 * look at Category first and fall back to GroupId only when the category does not decide the
 * answer.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Common.Enums;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags
{
    public class TaggingRule : IRuleTaggingMeasure
    {
        /// <summary>
        /// Tag categories, not element categories: all 25 entries are tag categories, and they
        /// include every value GetCategoryTagFromCategory can return.
        /// </summary>
        public static List<BuiltInCategory> SmartTagsSupportedCategories = new List<BuiltInCategory>
        {
            BuiltInCategory.OST_DuctTags,
            BuiltInCategory.OST_StructuralFramingTags,
            BuiltInCategory.OST_WallTags,
            BuiltInCategory.OST_PartTags,
            BuiltInCategory.OST_WindowTags,
            BuiltInCategory.OST_DoorTags,
            BuiltInCategory.OST_StructuralColumnTags,
            BuiltInCategory.OST_PipeTags,
            BuiltInCategory.OST_CableTrayTags,
            BuiltInCategory.OST_ConduitTags,
            BuiltInCategory.OST_DuctFittingTags,
            BuiltInCategory.OST_PipeFittingTags,
            BuiltInCategory.OST_ConduitFittingTags,
            BuiltInCategory.OST_CableTrayFittingTags,
            BuiltInCategory.OST_StructuralFoundationTags,
            BuiltInCategory.OST_FloorTags,
            BuiltInCategory.OST_RoomTags,
            BuiltInCategory.OST_AssemblyTags,
            BuiltInCategory.OST_StairsTags,
            BuiltInCategory.OST_RebarTags,
            BuiltInCategory.OST_GenericModelTags,
            BuiltInCategory.OST_StructConnectionTags,
            BuiltInCategory.OST_MechanicalEquipmentTags,
            BuiltInCategory.OST_SpecialityEquipmentTags,
            BuiltInCategory.OST_ElectricalFixtureTags
        };

        /// <summary>
        /// Backing field for TaggingDetails; it stays null until the first assignment, which
        /// decides whether the position choices are filled from the setter.
        /// </summary>
        private TaggingDetails[] _taggingDetails;

        public Guid ID { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Holds a BuiltInCategory cast to int; -1 means the rule is not tied to one category and
        /// GroupId decides how it is named and which tag types it gets.
        /// </summary>
        public int Category { get; set; } = -1;

        /// <summary>
        /// Builds one TaggingDetails per view type, in the given order. For example, two view types
        /// give two details, with ViewType set to each in turn.
        /// </summary>
        public TaggingRule(ElementViewType[] elementViewTypes, int category = -1, int groupId = -1)
        {
            // The backing field is still null here, so the setter fills the position choices, but
            // GroupId has not been assigned yet and is still 0.
            this.TaggingDetails = elementViewTypes.Select(v => new TaggingDetails { ViewType = v }).ToArray();
            this.Category = category;
            this.GroupId = groupId;
            // Initialize runs the position setup again now that GroupId is set, so PositionByHost
            // is kept or removed according to the real group. CommonSettings also sees the
            // category passed in rather than -1.
            this.Initialize();
        }
        /// <summary>
        /// Gives every detail the same visibility for the vertical offset by element face. The
        /// lambda calls IsRuleVerticalOffsetByElementFaceVisibility once per detail, and each call
        /// returns the same value because it depends only on Category and GroupId.
        /// </summary>
        public void SetTagElementFaceOffsetVisibility()
        {
            this.TaggingDetails.ForEachExt(x =>
            {
                x.PreferredPosition.VerticalOffsetByElementFaceVisibility =
                    this.IsRuleVerticalOffsetByElementFaceVisibility();
            });
        }
        /// <summary>
        /// Resolves a localized caption by category first. A listed category returns its own
        /// caption, and any other value except -1 returns the undefined caption without looking at
        /// GroupId.
        /// </summary>
        public string Name
        {
            get
            {
                switch (this.Category)
                {
                    case (int)BuiltInCategory.OST_StructuralFraming:
                        return Ac.Mui.Localization.GetString("globalCaptionStructuralFraming");
                    case (int)BuiltInCategory.OST_Walls:
                        return Ac.Mui.Localization.GetString("globalCaptionWalls");
                    case (int)BuiltInCategory.OST_Parts:
                        return Ac.Mui.Localization.GetString("globalCaptionParts");
                    case (int)BuiltInCategory.OST_Windows:
                        return Ac.Mui.Localization.GetString("globalCaptionWindows");
                    case (int)BuiltInCategory.OST_Doors:
                        return Ac.Mui.Localization.GetString("globalCaptionDoors");
                    case (int)BuiltInCategory.OST_DuctCurves:
                        return Ac.Mui.Localization.GetString("globalCaptionDucts");
                    case (int)BuiltInCategory.OST_PipeCurves:
                        return Ac.Mui.Localization.GetString("globalCaptionPipeCurves");
                    case (int)BuiltInCategory.OST_CableTray:
                        return Ac.Mui.Localization.GetString("globalCaptionCableTrays");
                    case (int)BuiltInCategory.OST_Conduit:
                        return Ac.Mui.Localization.GetString("globalCaptionConduits");
                    case (int)BuiltInCategory.OST_DuctFitting:
                        return Ac.Mui.Localization.GetString("globalCaptionDuctFittings");
                    case (int)BuiltInCategory.OST_PipeFitting:
                        return Ac.Mui.Localization.GetString("globalCaptionPipeFittings");
                    case (int)BuiltInCategory.OST_ConduitFitting:
                        return Ac.Mui.Localization.GetString("globalCaptionConduitFittings");
                    case (int)BuiltInCategory.OST_CableTrayFitting:
                        return Ac.Mui.Localization.GetString("globalCaptionCableTrayFittings");
                    case (int)BuiltInCategory.OST_StructuralFoundation:
                        return Ac.Mui.Localization.GetString("globalCaptionStructuralFoundations");
                    case (int)BuiltInCategory.OST_Floors:
                        return Ac.Mui.Localization.GetString("globalCaptionFloors");
                    case (int)BuiltInCategory.OST_Rooms:
                        return Ac.Mui.Localization.GetString("globalCaptionRooms");
                    case (int)BuiltInCategory.OST_Assemblies:
                        return Ac.Mui.Localization.GetString("globalCaptionAssemblies");
                    case (int)BuiltInCategory.OST_Stairs:
                        return Ac.Mui.Localization.GetString("globalCaptionStairs");
                    case (int)BuiltInCategory.OST_Rebar:
                        return Ac.Mui.Localization.GetString("globalCaptionRebar");
                    case (int)BuiltInCategory.OST_ElectricalFixtures:
                        return Ac.Mui.Localization.GetString("globalCaptionElectricalFixtures");
                    case (int)BuiltInCategory.OST_MechanicalEquipment:
                        return Ac.Mui.Localization.GetString("globalCaptionMechanicalEquipment");
                    case (int)BuiltInCategory.OST_SpecialityEquipment:
                        return Ac.Mui.Localization.GetString("globalCaptionSpecialityEquipment");
                    // Only -1 leaves the switch, handing the choice to the GroupId switch below.
                    case -1:
                        break;
                    default:
                        return Ac.Mui.Localization.GetString("globalCaptionUndefined");
                }

                // Group captions apply only to rules with no category. A group value not listed
                // here, such as FamilyBased or the default 0, gives the undefined caption.
                switch (this.GroupId)
                {
                    case (int)Enums.GroupId.PointBasedFaceBased:
                        return Ac.Mui.Localization.GetString("globalCaptionPointFaceBasedDetails");
                    case (int)Enums.GroupId.PointBased:
                        return Ac.Mui.Localization.GetString("globalPointBasedElements");
                    case (int)Enums.GroupId.PointBasedHosted:
                        return Ac.Mui.Localization.GetString("globalCaptionHostedPointBasedDetails");
                    case (int)Enums.GroupId.ColumnBased:
                        return Ac.Mui.Localization.GetString("globalCaptionColumns");
                    case (int)Enums.GroupId.LineBased:
                        return Ac.Mui.Localization.GetString("globalCaptionLineBasedElements");
                    default:
                        return Ac.Mui.Localization.GetString("globalCaptionUndefined");
                }
            }
        }
        /// <summary>
        /// Holds an Enums.GroupId value cast to int. The parameterless constructor leaves it at 0,
        /// and the other constructor sets it only after TaggingDetails has been assigned.
        /// </summary>
        public int GroupId { get; set; }
        public bool IsPointBased { get; set; }
        /// <summary>
        /// True for PointBasedFaceBased and FamilyBased, through IsPointFaceBasedRule, and for
        /// PointBasedHosted. Plain PointBased is not included.
        /// </summary>
        public bool IsPointBaseDetails() => this.IsPointFaceBasedRule() || GroupId == (int)BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums.GroupId.PointBasedHosted;
        
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Only the first non-null assignment, while the backing field is still null, fills the
        /// position choices. Any later assignment only swaps the array, so those new details keep
        /// whatever choices they already carry.
        /// </summary>
        public TaggingDetails[] TaggingDetails
        {
            get => _taggingDetails;
            set
            {
                if (_taggingDetails == null && value != null)
                {
                    _taggingDetails = value;
                    this.InitComboboxPreferredPstValues();
                }
                else
                {
                    _taggingDetails = value;
                }
            }
        }

        /// <summary>
        /// Counts through LINQ, so TaggingDetails must already be set. The parameterless
        /// constructor leaves it null, and in that case Count throws.
        /// </summary>
        public int DetailsCount => this.TaggingDetails.Count();

        public TaggingRule()
        {
            this.Initialize();
        }

        /// <summary>
        /// The GUID "-1" belongs to the "none" entry that SetTagTypes puts first in every list. The
        /// result is true when at least one detail has a different GUID and false for an empty
        /// array.
        /// </summary>
        public bool HasAnyTagFamilySet()
        {
            return this.TaggingDetails.Any(x =>
                 x.TaggingTemplate.TaggingGUID.GUID != "-1");
        }

        /// <summary>
        /// Picks the tag-type source in this order: the rule's own category if it has one,
        /// otherwise a fixed set of categories chosen by GroupId.
        /// </summary>
        public void SetTagTypes()
        {
            List<GuidAndName> tagTypes = null;
            if (this.Category != -1)
            {
                // With a category set, only that category's tag types are offered, whatever the
                // group.
                tagTypes = TaggingRepository.GetTagTypes(this.Category);
            }
            else
            {
                // Column rules offer the tags of the structural column category.
                if (this.GroupId == (int)BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums.GroupId.ColumnBased)
                {
                    tagTypes = TaggingRepository.GetTagTypes((int)BuiltInCategory.OST_StructuralColumns);
                }
                else if (this.GroupId == (int)BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums.GroupId.PointBasedFaceBased)
                {
                    // Category is -1 in this branch, so the first lookup passes -1, and the
                    // structural framing tag types are added after its results.
                    tagTypes = TaggingRepository.GetTagTypes(this.Category);
                    tagTypes.AddRange(TaggingRepository.GetTagTypes((int)BuiltInCategory.OST_StructuralFraming));
                }
                else if (this.GroupId == (int)BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums.GroupId.LineBased)
                {
                    // Line-based rules combine structural framing, generic model and structural
                    // connection tag types, in that order.
                    tagTypes = TaggingRepository.GetTagTypes((int)BuiltInCategory.OST_StructuralFraming);
                    tagTypes.AddRange(TaggingRepository.GetTagTypes((int)BuiltInCategory.OST_GenericModel));
                    tagTypes.AddRange(TaggingRepository.GetTagTypes((int)BuiltInCategory.OST_StructConnections));
                }
                else
                {
                    // Every other group, including PointBased, PointBasedHosted and FamilyBased,
                    // is looked up with Category, which is -1 here.
                    tagTypes = TaggingRepository.GetTagTypes(this.Category);
                }
            }
            
            // Putting the "none" entry at index 0 makes it the first choice, and its GUID "-1" is
            // the value HasAnyTagFamilySet treats as no family set.
            tagTypes.Insert(0, new GuidAndName("-1", Ac.Mui.Localization.GetString("cNone")));
            
            // Each template receives a reference to the same list object, so a change made through
            // one template shows in all of them.
            this.TaggingDetails.ForEachExt((x) => x.TaggingTemplate.AllTemplates = tagTypes);
            
            // Runs only after every detail has received the new list.
            this.TaggingDetails.ForEachExt((x) => x.TaggingTemplate.SetAndCheckIfTagFamilyIdMismatchOnDocument());
        }

        /// <summary>
        /// Shared by both constructors. It always replaces ID with a new value, and it builds
        /// CommonSettings from Category as it stands at that moment: -1 from the parameterless
        /// constructor, or the constructor argument.
        /// </summary>
        private void Initialize()
        {
            this.ID = Guid.NewGuid();
            this.CommonSettings = new CommonSettings(this.Category);
            // Does nothing while TaggingDetails is null, which is the case in the parameterless
            // constructor.
            this.InitComboboxPreferredPstValues();
        }

        /// <summary>
        /// Builds a map from each enum value to its localization key description for both position
        /// enums, then trims and shares the maps.
        /// </summary>
        private void InitComboboxPreferredPstValues()
        {
            if (this.TaggingDetails != null)
            {
                var listHorValues = Enum.GetValues(typeof(TagginRulePositionHorizontal))
                    .Cast<TagginRulePositionHorizontal>()
                    .ToDictionary(t => t, t => EnumHelper.GetLocalizationKeyDescription(t));
                var listVertValues = Enum.GetValues(typeof(TagginRulePositionVertical))
                    .Cast<TagginRulePositionVertical>()
                    .ToDictionary(t => t, t => EnumHelper.GetLocalizationKeyDescription(t));

                // PositionByHost is offered only to point-based groups. For example, a LineBased
                // rule, or any rule whose GroupId is still 0, loses it on both axes.
                if (this.GroupId != (int)Enums.GroupId.PointBasedFaceBased && this.GroupId != (int)Enums.GroupId.PointBased
                    && this.GroupId != (int)Enums.GroupId.PointBasedHosted)
                {
                    listHorValues.Remove(TagginRulePositionHorizontal.PositionByHost);
                    listVertValues.Remove(TagginRulePositionVertical.PositionByHost);
                }

                // Every detail receives the same dictionary instances, so they all show the same
                // choices.
                this.TaggingDetails.ForEachExt((x) => x.PreferredPosition.TagginRulePositionHorizontalValues = listHorValues);
                this.TaggingDetails.ForEachExt((x) => x.PreferredPosition.TagginRulePositionVerticalValues = listVertValues);
            }
        }

        /// <summary>
        /// Maps an element category to the tag categories used to tag it. Each listed category
        /// gives exactly one tag category. Any other value, including -1, gives both structural
        /// connection tags and generic model tags, so the result is never null.
        /// </summary>
        public static BuiltInCategory[] GetCategoryTagFromCategory(int category)
        {
            BuiltInCategory[] bics = null;
            switch ((BuiltInCategory)category)
            {
                case BuiltInCategory.OST_Doors:
                    bics = new[] { BuiltInCategory.OST_DoorTags };
                    break;
                case BuiltInCategory.OST_Windows:
                    bics = new[] { BuiltInCategory.OST_WindowTags };
                    break;
                case BuiltInCategory.OST_StructuralFraming:
                    bics = new[] { BuiltInCategory.OST_StructuralFramingTags };
                    break;
                case BuiltInCategory.OST_StructuralColumns:
                    bics = new[] { BuiltInCategory.OST_StructuralColumnTags };
                    break;
                case BuiltInCategory.OST_Walls:
                    bics = new[] { BuiltInCategory.OST_WallTags };
                    break;
                case BuiltInCategory.OST_StructuralFoundation:
                    bics = new[] { BuiltInCategory.OST_StructuralFoundationTags };
                    break;
                case BuiltInCategory.OST_Parts:
                    bics = new[] {BuiltInCategory.OST_PartTags};
                    break;
                case BuiltInCategory.OST_Rebar:
                    bics = new[] {BuiltInCategory.OST_RebarTags};
                    break;
                case BuiltInCategory.OST_MechanicalEquipment:
                    bics = new[] {BuiltInCategory.OST_MechanicalEquipmentTags};
                    break;
                case BuiltInCategory.OST_SpecialityEquipment:
                    bics = new[] {BuiltInCategory.OST_SpecialityEquipmentTags };
                    break;
                case BuiltInCategory.OST_Rooms:
                    bics = new[] { BuiltInCategory.OST_RoomTags };
                    break;
                case BuiltInCategory.OST_Floors:
                    bics = new[] { BuiltInCategory.OST_FloorTags };
                    break;
                case BuiltInCategory.OST_DuctCurves:
                    bics = new[] {BuiltInCategory.OST_DuctTags};
                    break;
                case BuiltInCategory.OST_ElectricalFixtures:
                    bics = new[] { BuiltInCategory.OST_ElectricalFixtureTags };
                    break;
                case BuiltInCategory.OST_DuctFitting:
                    bics = new[] {BuiltInCategory.OST_DuctFittingTags};
                    break;
                case BuiltInCategory.OST_PipeCurves:
                    bics = new[] {BuiltInCategory.OST_PipeTags};
                    break;
                case BuiltInCategory.OST_PipeFitting:
                    bics = new[] {BuiltInCategory.OST_PipeFittingTags};
                    break;
                case BuiltInCategory.OST_CableTray:
                    bics = new[] {BuiltInCategory.OST_CableTrayTags};
                    break;
                case BuiltInCategory.OST_Conduit:
                    bics = new[] {BuiltInCategory.OST_ConduitTags};
                    break;
                case BuiltInCategory.OST_ConduitFitting:
                    bics = new[] { BuiltInCategory.OST_ConduitFittingTags};
                    break;
                case BuiltInCategory.OST_CableTrayFitting:
                    bics = new[] {BuiltInCategory.OST_CableTrayFittingTags};
                    break;
                case BuiltInCategory.OST_Stairs:
                    bics = new[] {BuiltInCategory.OST_StairsTags};
                    break;
                case BuiltInCategory.OST_Assemblies:
                    bics = new[] {BuiltInCategory.OST_AssemblyTags};
                    break;
                case BuiltInCategory.OST_GenericModel:
                    bics = new[] {BuiltInCategory.OST_GenericModelTags};
                    break;
                default:
                    bics = new[]{BuiltInCategory.OST_StructConnectionTags, BuiltInCategory.OST_GenericModelTags};
                    break;
            }

            return bics;
        }

        /// <summary>
        /// FamilyBased counts as point face based too, so IsPointBaseDetails also returns true for
        /// it.
        /// </summary>
        public bool IsPointFaceBasedRule() => this.GroupId == (int)Enums.GroupId.PointBasedFaceBased || this.GroupId == (int)Enums.GroupId.FamilyBased;

        /// <summary>
        /// The category decides first: the categories listed under Collapsed hide the offset, and
        /// the ones listed under Visible show it. For example, OST_Walls is always Collapsed,
        /// whatever the group.
        /// </summary>
        private Visibility IsRuleVerticalOffsetByElementFaceVisibility()
        {
            switch ((BuiltInCategory) this.Category)
            {
                case BuiltInCategory.OST_Walls:
                case BuiltInCategory.OST_Parts:
                case BuiltInCategory.OST_Floors:
                case BuiltInCategory.OST_Rooms:
                case BuiltInCategory.OST_Assemblies:
                case BuiltInCategory.OST_Stairs:
                case BuiltInCategory.OST_Rebar:
                case BuiltInCategory.OST_StructuralColumns:
                case BuiltInCategory.OST_DuctCurves:
                case BuiltInCategory.OST_PipeCurves:
                case BuiltInCategory.OST_CableTray:
                case BuiltInCategory.OST_Conduit:
                    return Visibility.Collapsed;
                case BuiltInCategory.OST_Doors:
                case BuiltInCategory.OST_Windows:
                case BuiltInCategory.OST_StructuralFraming:
                case BuiltInCategory.OST_StructuralFoundation:
                case BuiltInCategory.OST_ElectricalFixtures:
                case BuiltInCategory.OST_MechanicalEquipment:
                case BuiltInCategory.OST_SpecialityEquipment:
                case BuiltInCategory.OST_DuctFitting:
                case BuiltInCategory.OST_PipeFitting:
                case BuiltInCategory.OST_ConduitFitting:
                case BuiltInCategory.OST_CableTrayFitting:
                    return Visibility.Visible;
            }

            // Reached for -1 and for any category not listed above. For example, Category -1 with
            // LineBased gives Visible, while FamilyBased or group 0 gives Collapsed.
            switch (this.GroupId)
            {
                case (int)Enums.GroupId.PointBasedFaceBased:
                case (int)Enums.GroupId.PointBased:
                case (int)Enums.GroupId.PointBasedHosted:
                case (int)Enums.GroupId.ColumnBased:
                case (int)Enums.GroupId.LineBased:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }
    }
}
