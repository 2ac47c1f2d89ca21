using System.Xml.Serialization;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums;
using Autodesk.Revit.DB;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags
{
    /// <summary>
    /// How a rule tags its elements seen in one element view type: the tag type, leader, preferred
    /// position and overlap correction.
    /// </summary>
    public class TaggingDetails
    {
        public ElementViewType ViewType { get; set; }
        public TaggingConfigItem TaggingTemplate { get; set; } = new TaggingConfigItem();
        public PreferredPosition PreferredPosition { get; set; } = new PreferredPosition();
        public Leader LeaderConfig { get; set; } = new Leader();
        public TagOrientation TagOrientation { get; set; } = TagOrientation.Horizontal;
        public PositionCorrection PositionCorrection { get; set; } = new PositionCorrection();

        /// <summary>The caption of the details' tab in the editor.</summary>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>Details with a tag type chosen are marked in the editor.</summary>
        [XmlIgnore]
        public CustomTabControlHeaderColor CustomTabHeaderColor =>
            TaggingTemplate.TaggingGUID.GUID != "-1" ? CustomTabControlHeaderColor.AquaMarine : CustomTabControlHeaderColor.Default;

        [XmlIgnore]
        public IEventAggregator EventAggregator { get; private set; }

        /// <summary>
        /// A change of the tag type is published on this aggregator (TaggingNodeSettingChanged for
        /// the rule's node, TaggingTab123SettingChanged for the details' tabs).
        /// </summary>
        public void SetEventAggregator(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            TaggingTemplate.TaggingGUID.PropertyChanged += (s, e) =>
            {
                EventAggregator.GetEvent<TaggingNodeSettingChanged>().Publish();
                EventAggregator.GetEvent<TaggingTab123SettingChanged>().Publish();
            };
        }
    }

    /// <summary>A setting of a tagging rule node changed.</summary>
    public class TaggingNodeSettingChanged : PubSubEvent
    {
    }

    /// <summary>A setting of a details tab changed.</summary>
    public class TaggingTab123SettingChanged : PubSubEvent
    {
    }
}
