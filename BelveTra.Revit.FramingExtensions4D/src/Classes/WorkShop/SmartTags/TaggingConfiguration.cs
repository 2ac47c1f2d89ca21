using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags
{
    /// <summary>
    /// A named set of tagging rules, one XML file per configuration (TaggingRepository).
    /// </summary>
    public class TaggingConfiguration : IConfiguration
    {
        public string Name { get; set; }

        /// <summary>The configuration name under the name the configuration lists use.</summary>
        [XmlIgnore]
        public string ConfigurationName { get => Name; set => Name = value; }

        public Guid ID { get; set; } = Guid.NewGuid();

        public List<TaggingRule> TaggingRules { get; set; } = new List<TaggingRule>();

        /// <summary>
        /// One rule per taggable category and per element group, with details for the element seen
        /// along, across and end-on in the view (one for point-based groups, whose elements take any
        /// details); no tag type is chosen yet.
        /// </summary>
        public static TaggingConfiguration CreateDefault(string name)
        {
            var viewTypes = new[] { ElementViewType.Front, ElementViewType.Back, ElementViewType.Unknown };
            var configuration = new TaggingConfiguration { Name = name };
            foreach (var category in new[]
            {
                BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_Walls, BuiltInCategory.OST_Parts,
                BuiltInCategory.OST_Windows, BuiltInCategory.OST_Doors, BuiltInCategory.OST_StructuralFoundation,
                BuiltInCategory.OST_Floors, BuiltInCategory.OST_Rooms, BuiltInCategory.OST_DuctCurves,
                BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_CableTray, BuiltInCategory.OST_Conduit
            })
            {
                configuration.TaggingRules.Add(new TaggingRule(viewTypes, (int)category));
            }
            foreach (var groupId in new[] { GroupId.PointBasedFaceBased, GroupId.PointBased, GroupId.PointBasedHosted, GroupId.ColumnBased, GroupId.LineBased })
            {
                bool isPointBased = groupId != GroupId.LineBased;
                configuration.TaggingRules.Add(new TaggingRule(isPointBased ? new[] { ElementViewType.Front } : viewTypes, -1, (int)groupId) { IsPointBased = isPointBased });
            }
            return configuration;
        }
    }
}
