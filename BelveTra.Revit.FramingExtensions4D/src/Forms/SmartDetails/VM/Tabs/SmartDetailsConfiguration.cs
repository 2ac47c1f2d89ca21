/*
 * Holds one smart details configuration as a fixed set of rule slots, each created with its
 * defaults and grouped by tree node. There are five line-based nodes of eight slots and three
 * point-based nodes of ten, plus eight split slots for point-based height. The Get...Rules methods
 * return each node's slots in slot order as new lists, and GetAllConfigRules joins them in a fixed
 * node order. SetDefaultConnectionDirectionValue corrects a rule's connection direction. Persist
 * writes the whole object as an XML file in the smart details configurations folder, named after
 * the configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// One smart details configuration: the rules for one element category, in fixed slots per
    /// tree node (the slot order is the placement priority within a node), its groups and the
    /// order in which the nodes are placed.
    /// </summary>
    public class SmartDetailsConfiguration : IXmlConfiguration, IXmlConfigurationWithPersistance<SmartDetailsConfiguration>, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty rather than null, so a new configuration reports an empty category until
        /// one is set.
        /// </summary>
        private string _elementCategory = "";

        public string ConfigurationName { get; set; } = "";

        /// <summary>
        /// Each new instance gets its own identifier from Guid.NewGuid, so configurations built in
        /// code never share one.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();

        public bool IsPedefinedConfig { get; set; }

        /// <summary>
        /// Name of the category the rules are for (see SmartDetailSupportedCategories).
        /// </summary>
        public string ElementCategory
        {
            get { return _elementCategory; }
            // Only ElementCategory raises PropertyChanged; the other properties change without
            // telling a bound view, so the view does not see their later changes.
            set
            {
                _elementCategory = value;
                OnPropertyChanged("ElementCategory");
            }
        }

        /// <summary>
        /// Created with the object, like PlacementOrder and every rule slot below, so a new
        /// configuration has no null members.
        /// </summary>
        public Model.Configurations.ConfigurationGroup ConfigurationGroup { get; set; } = new Model.Configurations.ConfigurationGroup();

        public SmartDetailsPlacementOrder PlacementOrder { get; set; } = new SmartDetailsPlacementOrder();

        /// <summary>
        /// Tree node shown in the window (0 line side faces ... 8 rotated line top/bottom faces).
        /// </summary>
        [XmlIgnore]
        public int SelectedTreeNodeIndex { get; set; }

        /// <summary>
        /// Tab of the tree node shown in the window.
        /// </summary>
        [XmlIgnore]
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// The numeral in a slot's name gives its position in the node's list: LineSideFaces is
        /// first and LineSideFaces8 last, and the Get...Rules methods return the slots in that
        /// order. Every line-based node has eight slots.
        /// </summary>
        public LineSideFaces LineSideFaces { get; set; } = new LineSideFaces();
        public LineSideFaces LineSideFaces2 { get; set; } = new LineSideFaces();
        public LineSideFaces LineSideFaces3 { get; set; } = new LineSideFaces();
        public LineSideFaces LineSideFaces4 { get; set; } = new LineSideFaces();
        public LineSideFaces LineSideFaces5 { get; set; } = new LineSideFaces();
        public LineSideFaces LineSideFaces6 { get; set; } = new LineSideFaces();
        public LineSideFaces LineSideFaces7 { get; set; } = new LineSideFaces();
        public LineSideFaces LineSideFaces8 { get; set; } = new LineSideFaces();

        public LineEndFaces LineEndFaces { get; set; } = new LineEndFaces();
        public LineEndFaces LineEndFaces2 { get; set; } = new LineEndFaces();
        public LineEndFaces LineEndFaces3 { get; set; } = new LineEndFaces();
        public LineEndFaces LineEndFaces4 { get; set; } = new LineEndFaces();
        public LineEndFaces LineEndFaces5 { get; set; } = new LineEndFaces();
        public LineEndFaces LineEndFaces6 { get; set; } = new LineEndFaces();
        public LineEndFaces LineEndFaces7 { get; set; } = new LineEndFaces();
        public LineEndFaces LineEndFaces8 { get; set; } = new LineEndFaces();

        /// <summary>
        /// Each LineTopBottomBased slot is built by its constructor with tree node 2, the rule name
        /// LineTopBottomBased and the X axis at the bottom. All eight therefore start alike and
        /// differ only through later edits.
        /// </summary>
        public LineTopBottomBased LineTopBottomBased { get; set; } = new LineTopBottomBased();
        public LineTopBottomBased LineTopBottomBased2 { get; set; } = new LineTopBottomBased();
        public LineTopBottomBased LineTopBottomBased3 { get; set; } = new LineTopBottomBased();
        public LineTopBottomBased LineTopBottomBased4 { get; set; } = new LineTopBottomBased();
        public LineTopBottomBased LineTopBottomBased5 { get; set; } = new LineTopBottomBased();
        public LineTopBottomBased LineTopBottomBased6 { get; set; } = new LineTopBottomBased();
        public LineTopBottomBased LineTopBottomBased7 { get; set; } = new LineTopBottomBased();
        public LineTopBottomBased LineTopBottomBased8 { get; set; } = new LineTopBottomBased();

        /// <summary>
        /// A second set of eight line height slots, returned by GetLineHeightRulesCopy and placed
        /// after GetLineHeightRules in GetAllConfigRules.
        /// </summary>
        public LineTopBottomBasedCopy LineTopBottomBasedCopy { get; set; } = new LineTopBottomBasedCopy();
        public LineTopBottomBasedCopy LineTopBottomBasedCopy2 { get; set; } = new LineTopBottomBasedCopy();
        public LineTopBottomBasedCopy LineTopBottomBasedCopy3 { get; set; } = new LineTopBottomBasedCopy();
        public LineTopBottomBasedCopy LineTopBottomBasedCopy4 { get; set; } = new LineTopBottomBasedCopy();
        public LineTopBottomBasedCopy LineTopBottomBasedCopy5 { get; set; } = new LineTopBottomBasedCopy();
        public LineTopBottomBasedCopy LineTopBottomBasedCopy6 { get; set; } = new LineTopBottomBasedCopy();
        public LineTopBottomBasedCopy LineTopBottomBasedCopy7 { get; set; } = new LineTopBottomBasedCopy();
        public LineTopBottomBasedCopy LineTopBottomBasedCopy8 { get; set; } = new LineTopBottomBasedCopy();

        public LineVerticalSideFaces LineVerticalSideFaces { get; set; } = new LineVerticalSideFaces();
        public LineVerticalSideFaces LineVerticalSideFaces2 { get; set; } = new LineVerticalSideFaces();
        public LineVerticalSideFaces LineVerticalSideFaces3 { get; set; } = new LineVerticalSideFaces();
        public LineVerticalSideFaces LineVerticalSideFaces4 { get; set; } = new LineVerticalSideFaces();
        public LineVerticalSideFaces LineVerticalSideFaces5 { get; set; } = new LineVerticalSideFaces();
        public LineVerticalSideFaces LineVerticalSideFaces6 { get; set; } = new LineVerticalSideFaces();
        public LineVerticalSideFaces LineVerticalSideFaces7 { get; set; } = new LineVerticalSideFaces();
        public LineVerticalSideFaces LineVerticalSideFaces8 { get; set; } = new LineVerticalSideFaces();

        /// <summary>
        /// Point-based nodes have ten slots each; every PointSideFaces slot starts at tree node 4
        /// with its X axis on the left.
        /// </summary>
        public PointSideFaces PointSideFaces { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces2 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces3 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces4 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces5 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces6 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces7 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces8 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces9 { get; set; } = new PointSideFaces();
        public PointSideFaces PointSideFaces10 { get; set; } = new PointSideFaces();

        /// <summary>
        /// Every PointEndFaces slot starts at tree node 5 with its X axis at the start.
        /// </summary>
        public PointEndFaces PointEndFaces { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces2 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces3 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces4 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces5 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces6 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces7 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces8 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces9 { get; set; } = new PointEndFaces();
        public PointEndFaces PointEndFaces10 { get; set; } = new PointEndFaces();

        /// <summary>
        /// Ten plain point-based height slots, returned by GetPointHeightRules unless onlySplit is
        /// set.
        /// </summary>
        public PointBased PointBased { get; set; } = new PointBased();
        public PointBased PointBased2 { get; set; } = new PointBased();
        public PointBased PointBased3 { get; set; } = new PointBased();
        public PointBased PointBased4 { get; set; } = new PointBased();
        public PointBased PointBased5 { get; set; } = new PointBased();
        public PointBased PointBased6 { get; set; } = new PointBased();
        public PointBased PointBased7 { get; set; } = new PointBased();
        public PointBased PointBased8 { get; set; } = new PointBased();
        public PointBased PointBased9 { get; set; } = new PointBased();
        public PointBased PointBased10 { get; set; } = new PointBased();

        /// <summary>
        /// The split slots are PointBased objects like the plain ones; only the method that lists
        /// them tells them apart, and there are eight, not ten.
        /// </summary>
        public PointBased PointBasedSplit { get; set; } = new PointBased();
        public PointBased PointBasedSplit2 { get; set; } = new PointBased();
        public PointBased PointBasedSplit3 { get; set; } = new PointBased();
        public PointBased PointBasedSplit4 { get; set; } = new PointBased();
        public PointBased PointBasedSplit5 { get; set; } = new PointBased();
        public PointBased PointBasedSplit6 { get; set; } = new PointBased();
        public PointBased PointBasedSplit7 { get; set; } = new PointBased();
        public PointBased PointBasedSplit8 { get; set; } = new PointBased();

        /// <summary>
        /// Returns a new list on each call, so adding to or removing from it leaves the
        /// configuration's slots unchanged; the count is always eight.
        /// </summary>
        public List<SDRule> GetHorizontalLineSideRules()
        {
            return new List<SDRule> { LineSideFaces, LineSideFaces2, LineSideFaces3, LineSideFaces4, LineSideFaces5, LineSideFaces6, LineSideFaces7, LineSideFaces8 };
        }

        public List<SDRule> GetLineEndRules()
        {
            return new List<SDRule> { LineEndFaces, LineEndFaces2, LineEndFaces3, LineEndFaces4, LineEndFaces5, LineEndFaces6, LineEndFaces7, LineEndFaces8 };
        }

        /// <summary>
        /// Holds only the first height set. The copy set comes from GetLineHeightRulesCopy, so
        /// callers that want both must join the two.
        /// </summary>
        public List<SDRule> GetLineHeightRules()
        {
            return new List<SDRule> { LineTopBottomBased, LineTopBottomBased2, LineTopBottomBased3, LineTopBottomBased4, LineTopBottomBased5, LineTopBottomBased6, LineTopBottomBased7, LineTopBottomBased8 };
        }

        public List<SDRule> GetLineHeightRulesCopy()
        {
            return new List<SDRule> { LineTopBottomBasedCopy, LineTopBottomBasedCopy2, LineTopBottomBasedCopy3, LineTopBottomBasedCopy4, LineTopBottomBasedCopy5, LineTopBottomBasedCopy6, LineTopBottomBasedCopy7, LineTopBottomBasedCopy8 };
        }

        public List<SDRule> GetVerticalLineSideRules()
        {
            return new List<SDRule> { LineVerticalSideFaces, LineVerticalSideFaces2, LineVerticalSideFaces3, LineVerticalSideFaces4, LineVerticalSideFaces5, LineVerticalSideFaces6, LineVerticalSideFaces7, LineVerticalSideFaces8 };
        }

        /// <summary>
        /// The point-based lists hold ten rules, where the line-based ones hold eight.
        /// </summary>
        public List<SDRule> GetPointSideRules()
        {
            return new List<SDRule> { PointSideFaces, PointSideFaces2, PointSideFaces3, PointSideFaces4, PointSideFaces5, PointSideFaces6, PointSideFaces7, PointSideFaces8, PointSideFaces9, PointSideFaces10 };
        }

        public List<SDRule> GetPointEndRules()
        {
            return new List<SDRule> { PointEndFaces, PointEndFaces2, PointEndFaces3, PointEndFaces4, PointEndFaces5, PointEndFaces6, PointEndFaces7, PointEndFaces8, PointEndFaces9, PointEndFaces10 };
        }

        /// <summary>
        /// Height rules of point-based elements: the plain ones unless onlySplit, then the split
        /// ones when includeSplit.
        /// </summary>
        public List<SDRule> GetPointHeightRules(bool includeSplit, bool onlySplit)
        {
            // Worked cases: (true, false) gives the 10 plain slots and then the 8 split ones, 18
            // in all; (false, false) gives 10; (true, true) gives only the 8 split slots; (false,
            // true) gives an empty list.
            var rules = new List<SDRule>();
            if (!onlySplit)
            {
                rules.AddRange(new List<SDRule> { PointBased, PointBased2, PointBased3, PointBased4, PointBased5, PointBased6, PointBased7, PointBased8, PointBased9, PointBased10 });
            }
            if (includeSplit)
            {
                rules.AddRange(new List<SDRule> { PointBasedSplit, PointBasedSplit2, PointBasedSplit3, PointBasedSplit4, PointBasedSplit5, PointBasedSplit6, PointBasedSplit7, PointBasedSplit8 });
            }
            return rules;
        }

        /// <summary>
        /// Every rule of the configuration, node by node.
        /// </summary>
        public List<SDRule> GetAllConfigRules()
        {
            // The order of the joins is the node order of the result: 40 line-based slots (five
            // nodes of 8), then 10 point side, 10 point end and 18 point height slots, 78 rules in
            // all.
            return GetHorizontalLineSideRules()
                .Concat(GetLineEndRules())
                .Concat(GetLineHeightRules())
                .Concat(GetLineHeightRulesCopy())
                .Concat(GetVerticalLineSideRules())
                .Concat(GetPointSideRules())
                .Concat(GetPointEndRules())
                .Concat(GetPointHeightRules(true, false))
                .ToList();
        }

        /// <summary>
        /// Keeps the rule's connection direction when the rule allows it, else sets the first
        /// allowed one of the given values.
        /// </summary>
        public static void SetDefaultConnectionDirectionValue(SDRule rule, Array connectionDirections)
        {
            // A direction the rule already allows is kept, so calling this on a valid rule changes
            // nothing.
            if (ConnectionEnumUtils.IsConnectionRuleAllowed(rule.ConnTypeSettings.ConnectionDirection, rule))
            {
                return;
            }

            // The first allowed value in the array's order wins. Each element is cast to
            // ConnectionDirection, so an array of another type throws InvalidCastException. If no
            // value is allowed, the rule keeps its disallowed direction.
            foreach (ConnectionDirection direction in connectionDirections)
            {
                if (ConnectionEnumUtils.IsConnectionRuleAllowed(direction, rule))
                {
                    rule.ConnTypeSettings.ConnectionDirection = direction;
                    return;
                }
            }
        }

        /// <summary>
        /// Saves the configuration in the smart details configurations folder, under the given name
        /// or else its own.
        /// </summary>
        public bool Persist(string name = "")
        {
            // A blank or whitespace name falls back to ConfigurationName, and .xml is appended to
            // the name used. Saving under another name writes a second file and does not change
            // ConfigurationName.
            ApplicationData.SerializeXmlWithPath(this, Path.Combine(ConfigManagerSettings.GetConfigurationPath(), (string.IsNullOrWhiteSpace(name) ? ConfigurationName : name) + ".xml"));
            // Returns true whenever the call above returns without throwing; this method catches
            // nothing.
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// In this class only the ElementCategory setter raises the event; with no handler attached
        /// it does nothing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
