namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    // Piece of AssemblyViewTypeUtiltes: the view kinds by the side of the frame host they look at,
    // which depends on the host type (a floor's face is seen from the top). The rest builds without it.
    public static partial class AssemblyViewTypeUtiltes
    {
        /// <summary>Looks along the host's face: the front elevation and section A (walls), the top elevation and plan detail (floors and roofs).</summary>
        public static bool IsFrontBasedViewFromFrontByFrameHost(this RevitAssemblyViewType viewType)
        {
            return GLOBAL_STATE.IsFloorRoof()
                ? viewType == RevitAssemblyViewType.ElevationTop || viewType == RevitAssemblyViewType.PlanDetail
                : viewType == RevitAssemblyViewType.ElevationFront || viewType == RevitAssemblyViewType.DetailSectionA;
        }

        /// <summary>Looks at the host's back face (the reversed views of the front ones).</summary>
        public static bool IsFrontBasedViewFromBackByFrameHost(this RevitAssemblyViewType viewType)
        {
            return GLOBAL_STATE.IsFloorRoof()
                ? viewType == RevitAssemblyViewType.ElevationBottom || viewType == RevitAssemblyViewType.PlanDetailUp
                : viewType == RevitAssemblyViewType.ElevationBack || viewType == RevitAssemblyViewType.DetailSectionABack;
        }

        /// <summary>Looks at the host's top or bottom edge: across all its layers.</summary>
        public static bool IsTopBasedViewByFrameHost(this RevitAssemblyViewType viewType)
        {
            return IsTopBasedViewFromTopByFrameHost(viewType)
                || (GLOBAL_STATE.IsFloorRoof()
                    ? viewType == RevitAssemblyViewType.ElevationBack || viewType == RevitAssemblyViewType.DetailSectionABack
                    : viewType == RevitAssemblyViewType.ElevationBottom || viewType == RevitAssemblyViewType.PlanDetailUp);
        }

        public static bool IsTopBasedViewFromTopByFrameHost(this RevitAssemblyViewType viewType)
        {
            return GLOBAL_STATE.IsFloorRoof()
                ? viewType == RevitAssemblyViewType.ElevationFront || viewType == RevitAssemblyViewType.DetailSectionA
                : viewType == RevitAssemblyViewType.ElevationTop || viewType == RevitAssemblyViewType.PlanDetail;
        }

        /// <summary>Looks at the host's left or right end: across all its layers.</summary>
        public static bool IsLeftBasedView(this RevitAssemblyViewType viewType)
        {
            return IsLeftBasedViewFromLeft(viewType)
                || viewType == RevitAssemblyViewType.ElevationRight || viewType == RevitAssemblyViewType.DetailSectionBRight;
        }

        public static bool IsLeftBasedViewFromLeft(this RevitAssemblyViewType viewType)
        {
            return viewType == RevitAssemblyViewType.ElevationLeft || viewType == RevitAssemblyViewType.DetailSectionB;
        }
    }
}
