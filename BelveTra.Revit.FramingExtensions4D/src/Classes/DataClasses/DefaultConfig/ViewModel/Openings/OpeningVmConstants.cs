/*
 * Holds the tree node ids for the opening, window, door and two join framing pages, and maps each
 * id to its localized tab caption.
 */
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    public static class OpeningVmConstants
    {
		/// <summary>
		/// These ids are matched by exact, case-sensitive string equality in GetOpeningTabCaption.
		/// Changing a value therefore changes which caption the id receives.
		/// </summary>
		public const string OpeningTreeNodeId = "OpeningFraming";
		public const string WindowTreeNodeId = "WindowFraming";
		public const string DoorTreeNodeId = "DoorFraming";
        public const string WindowWindowJoinTreeNodeId = "WindowWindowJoin";
        public const string DoorWindowJoinTreeNodeId = "DoorWindowJoin";

        /// <summary>
        /// Checks the five known ids in turn and returns the localized caption for the first match.
        /// Any other id, including null, is returned unchanged, so "Foo" yields "Foo".
        /// </summary>
        public static string GetOpeningTabCaption(string treeNodeId) 
        {
            if(treeNodeId == OpeningTreeNodeId)
            {
                return Ac.Mui.Localization.GetString("globalCaptionOpeningFraming");
            }
            else if(treeNodeId == WindowTreeNodeId)
            {
                return Ac.Mui.Localization.GetString("globalCaptionWindowFraming");
            }
            else if(treeNodeId == DoorTreeNodeId)
            {
                return Ac.Mui.Localization.GetString("globalCaptionDoorFraming");
            }
            else if (treeNodeId == WindowWindowJoinTreeNodeId)
            {
                return Ac.Mui.Localization.GetString("globalCaptionWindowWindowJoinFraming");
            }
            else if (treeNodeId == DoorWindowJoinTreeNodeId)
            {
                return Ac.Mui.Localization.GetString("globalCaptionDoorWindowJoinFraming");
            }
            else return treeNodeId;
        }
    }
}
