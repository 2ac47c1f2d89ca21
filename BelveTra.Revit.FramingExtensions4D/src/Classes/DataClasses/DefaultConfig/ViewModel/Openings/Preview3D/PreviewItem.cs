using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D
{
    /// <summary>
    /// One member of the 3D opening preview: where it is placed and its drawn 2D section.
    /// </summary>
    public class PreviewItem
    {
        public ProfileCurve PlacementItem { get; }

        public BeamItemOnGrid Item2D { get; }

        /// <summary>
        /// Selected in the join editor.
        /// </summary>
        public bool IsSelectedInUI => Item2D?.IsSelectedInUI == true;

        public PreviewItem(ProfileCurve placementItem, BeamItemOnGrid item2D)
        {
            PlacementItem = placementItem;
            Item2D = item2D;
        }
    }
}
