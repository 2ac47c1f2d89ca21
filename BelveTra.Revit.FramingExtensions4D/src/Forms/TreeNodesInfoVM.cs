/*
 * Holds one caption-and-image entry per node of the framing configuration tree and pushes them
 * onto another tree or onto tabs. Each node builds its localized caption and pack-URI image from
 * its tag when created. The constructor, and the cladding factories after it, then rename the
 * framing node. SetTo and SetTabNames walk the fixed node list: one overload pairs nodes by
 * position with another tree, and the others match tabs by TAG.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    /// Captions and images of the nodes of the framing configuration window's tree; a tab
    /// (NameIRuleParameterProviderExtended) takes those of the node named by its TAG.
    /// </summary>
    public class TreeNodesInfoVM
    {
        /// <summary>
        /// One tree node: its tag is fixed, while its caption and image can be overwritten when the
        /// framing node is renamed or another tree's values are copied in.
        /// </summary>
        public class TreeNodeInfo
        {
            public TreeNodeInfo(string tag, string caption)
            {
                Tag = tag;
                // The localization key is "tree" plus the tag, e.g. "treeNogging", with the
                // English caption passed as the second argument.
                DisplayName = Ac.Mui.Localization.GetString("tree" + tag, caption);
                // The image file is named after the tag, so Nogging uses Tree/Nogging.png inside
                // this assembly; a new node's tag must match its PNG file name.
                ResourceImage = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/Tree/" + tag + ".png";
            }

            public string Tag { get; }

            public string DisplayName { get; set; }

            public string ResourceImage { get; set; }
        }

        public TreeNodeInfo CommonSettings { get; } = new TreeNodeInfo("CommonSettings", "Common settings");
        public TreeNodeInfo WallFraming { get; } = new TreeNodeInfo("WallFraming", "Wall framing");
        public TreeNodeInfo OpeningFraming { get; } = new TreeNodeInfo("OpeningFraming", "Opening framing");
        public TreeNodeInfo WindowFraming { get; } = new TreeNodeInfo("WindowFraming", "Window framing");
        public TreeNodeInfo DoorFraming { get; } = new TreeNodeInfo("DoorFraming", "Door framing");
        public TreeNodeInfo CutOpenings { get; } = new TreeNodeInfo("CutOpenings", "Cut openings");
        public TreeNodeInfo Nogging { get; } = new TreeNodeInfo("Nogging", "Noggings");
        public TreeNodeInfo VerticalNogging { get; } = new TreeNodeInfo("VerticalNogging", "Vertical noggings");
        public TreeNodeInfo HorAdditionalElements { get; } = new TreeNodeInfo("HorAdditionalElements", "Horizontal additional elements");
        public TreeNodeInfo VerAdditionalElements { get; } = new TreeNodeInfo("VerAdditionalElements", "Vertical additional elements");
        public TreeNodeInfo LConnection { get; } = new TreeNodeInfo("LConnection", "L connections");
        public TreeNodeInfo TConnection { get; } = new TreeNodeInfo("TConnection", "T connections");
        public TreeNodeInfo FConnection { get; } = new TreeNodeInfo("FConnection", "Free ends");
        public TreeNodeInfo VConnection { get; } = new TreeNodeInfo("VConnection", "V connections");
        public TreeNodeInfo Ridge { get; } = new TreeNodeInfo("Ridge", "Ridge");
        public TreeNodeInfo Brace { get; } = new TreeNodeInfo("Brace", "Bracing");
        public TreeNodeInfo DetailsOnStud { get; } = new TreeNodeInfo("DetailsOnStud", "Details on studs");
        public TreeNodeInfo DetailsOnHorElements { get; } = new TreeNodeInfo("DetailsOnHorElements", "Details on plates");
        /// <summary>
        /// The tag here is "VerHoleElements", not the property name, so tabs and the image file
        /// must use that spelling to match this node.
        /// </summary>
        public TreeNodeInfo VertHolesElements { get; } = new TreeNodeInfo("VerHoleElements", "Holes");

        /// <summary>
        /// A new array is built on each read, and its order is what SetTo(TreeNodesInfoVM) pairs
        /// by; a node added to the class must also be added here, or it is never copied or matched
        /// to a tab.
        /// </summary>
        private IEnumerable<TreeNodeInfo> Nodes => new[]
        {
            CommonSettings, WallFraming, OpeningFraming, WindowFraming, DoorFraming, CutOpenings, Nogging, VerticalNogging,
            HorAdditionalElements, VerAdditionalElements, LConnection, TConnection, FConnection, VConnection, Ridge, Brace,
            DetailsOnStud, DetailsOnHorElements, VertHolesElements
        };

        /// <summary>
        /// The framing node is named after the host framed (wall, floor, roof, ...).
        /// </summary>
        public TreeNodesInfoVM(FrameHostType frameHostType, StructuralMaterialType materialType)
        {
            // Renames only the framing node, under the key "tree" plus the host type, e.g.
            // "treeFloorFrame", passing the caption already localized for "Wall framing" as the
            // second argument.
            WallFraming.DisplayName = Ac.Mui.Localization.GetString("tree" + frameHostType, WallFraming.DisplayName);
        }

        /// <summary>Whether the settings for concrete hosts are shown: with the concrete tool or the whole tree opened.</summary>
        public static bool IsConcreteVisible()
        {
            return GLOBAL_STATE.IsConcreteTool() || GLOBAL_SETTINGS.OPEN_ALL_TREE;
        }

        public static TreeNodesInfoVM GetVerticalSidingInfo(FrameHostType frameHostType) => GetCladdingInfo(frameHostType, ConfigurationType.VerticalSiding);

        public static TreeNodesInfoVM GetSidingInfo(FrameHostType frameHostType) => GetCladdingInfo(frameHostType, ConfigurationType.Siding);

        public static TreeNodesInfoVM GetBattenInfo(FrameHostType frameHostType) => GetCladdingInfo(frameHostType, ConfigurationType.Batting);

        public static TreeNodesInfoVM GetNailerInfo(FrameHostType frameHostType, ConfigurationType ct) => GetCladdingInfo(frameHostType, ct);

        public static TreeNodesInfoVM GetLogInfo(FrameHostType frameHostType) => GetCladdingInfo(frameHostType, ConfigurationType.WoodLog);

        // The members laid out by these configurations are the configuration's own (siding boards,
        // battens, nailers, logs): the framing node takes its name.
        private static TreeNodesInfoVM GetCladdingInfo(FrameHostType frameHostType, ConfigurationType ct)
        {
            // The constructor has already renamed the framing node by host type, and the next line
            // overwrites that name. For these configurations the configuration type's caption
            // therefore always wins, e.g. key "treeSiding" with "Siding" as the second argument.
            var info = new TreeNodesInfoVM(frameHostType, GLOBAL_STATE.GetCurrentStructuralMaterialType());
            info.WallFraming.DisplayName = Ac.Mui.Localization.GetString("tree" + ct, ct.ToString());
            return info;
        }

        /// <summary>Gives this tree's captions and images to the other tree.</summary>
        public void SetTo(TreeNodesInfoVM other)
        {
            // Zip pairs nodes by position and stops at the shorter list; both lists come from the
            // same Nodes getter, so CommonSettings goes to CommonSettings, WallFraming to
            // WallFraming, and so on.
            foreach (var (node, otherNode) in Nodes.Zip(other.Nodes, (a, b) => (a, b)))
            {
                otherNode.DisplayName = node.DisplayName;
                otherNode.ResourceImage = node.ResourceImage;
            }
        }

        /// <summary>Gives each tab the caption and image of the node of its TAG.</summary>
        public void SetTo(ObservableCollectionEx<NameIRuleParameterProviderExtended> tabs)
        {
            foreach (var tab in tabs)
            {
                // All tags differ, so at most one node matches; a tab whose TAG matches no node
                // keeps its own name and image.
                var node = Nodes.FirstOrDefault(x => x.Tag == tab.TAG);
                if (node != null)
                {
                    tab.Name = node.DisplayName;
                    tab.ImageResourceName = node.ResourceImage;
                }
            }
        }

        /// <summary>Gives each tab the caption of the node of its TAG.</summary>
        public void SetTabNames(ObservableCollectionEx<NameIRuleParameterProviderExtended> tabs, StructuralMaterialType materialType)
        {
            foreach (var tab in tabs)
            {
                var node = Nodes.FirstOrDefault(x => x.Tag == tab.TAG);
                if (node != null)
                {
                    // Unlike SetTo, only the caption is copied, and each tab's image is left as it
                    // was.
                    tab.Name = node.DisplayName;
                }
            }
        }
    }
}
