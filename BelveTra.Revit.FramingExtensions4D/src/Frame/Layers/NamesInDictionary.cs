/*
 * Holds the string keys for each piece of a layer's frame data. Every key starts as its property's
 * own name, and AddPreffix rewrites all of them at once with a prefix. Two instances given
 * different prefixes therefore produce different key sets, and data read back must use an instance
 * with the same prefix it was written with.
 */
namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// The keys under which the parts of a layer's frame are stored in the host's string map:
    /// each part's name, after the layer's prefix.
    /// </summary>
    public class NamesInDictionary
    {
        /// <summary>
        /// Defaults come from nameof, so an instance never given a prefix yields the bare names,
        /// e.g. "DefaultFrameInfo". Renaming a property changes its key both here and in
        /// AddPreffix, and data written under the old key is no longer found by it.
        /// </summary>
        public string DefaultFrameInfo { get; set; } = nameof(DefaultFrameInfo);
        public string CommonWallFrameInfo { get; set; } = nameof(CommonWallFrameInfo);
        public string SideSegments { get; set; } = nameof(SideSegments);
        public string VerticalFrameSegmentGroups { get; set; } = nameof(VerticalFrameSegmentGroups);
        public string MiddleStudManager { get; set; } = nameof(MiddleStudManager);
        public string TopLeftProfileSegmentGroup { get; set; } = nameof(TopLeftProfileSegmentGroup);
        public string TopRightProfileSegmentGroup { get; set; } = nameof(TopRightProfileSegmentGroup);
        public string BottomLeftProfileSegmentGroup { get; set; } = nameof(BottomLeftProfileSegmentGroup);
        public string BottomRightProfileSegmentGroup { get; set; } = nameof(BottomRightProfileSegmentGroup);
        public string TopCover { get; set; } = nameof(TopCover);
        public string BottomPad { get; set; } = nameof(BottomPad);
        public string TopProfileNodes { get; set; } = nameof(TopProfileNodes);
        public string BottomProfileNodes { get; set; } = nameof(BottomProfileNodes);
        public string FrameOpenings { get; set; } = nameof(FrameOpenings);
        public string FrameOpeningsManager { get; set; } = nameof(FrameOpeningsManager);
        /// <summary>
        /// The key is exactly the property's spelling, "TJoinsManger"; changing that spelling
        /// changes the key.
        /// </summary>
        public string TJoinsManger { get; set; } = nameof(TJoinsManger);
        public string NoggingManagers { get; set; } = nameof(NoggingManagers);
        public string VerticalNoggingManagers { get; set; } = nameof(VerticalNoggingManagers);
        public string CutOpeningNoggingManagers { get; set; } = nameof(CutOpeningNoggingManagers);
        public string NoggingManager { get; set; } = nameof(NoggingManager);
        public string NoggingManager2 { get; set; } = nameof(NoggingManager2);
        public string NoggingManager3 { get; set; } = nameof(NoggingManager3);
        public string NoggingManager4 { get; set; } = nameof(NoggingManager4);
        public string NoggingManager5 { get; set; } = nameof(NoggingManager5);
        public string NoggingManager6 { get; set; } = nameof(NoggingManager6);
        public string NoggingManager7 { get; set; } = nameof(NoggingManager7);
        public string NoggingManager8 { get; set; } = nameof(NoggingManager8);
        public string VerticalNoggingManager { get; set; } = nameof(VerticalNoggingManager);
        public string VerticalFreeNoggingManager { get; set; } = nameof(VerticalFreeNoggingManager);
        public string CutOpeningsManager { get; set; } = nameof(CutOpeningsManager);
        public string FrameDetailsId { get; set; } = nameof(FrameDetailsId);
        public string VerticalHoleManager { get; set; } = nameof(VerticalHoleManager);
        public string DetailsOnStudsJoistsManager { get; set; } = nameof(DetailsOnStudsJoistsManager);
        public string AdditionalDetailsManager { get; set; } = nameof(AdditionalDetailsManager);
        public string DetailsOnHorizontalManager { get; set; } = nameof(DetailsOnHorizontalManager);
        public string AdditionalElementsManager { get; set; } = nameof(AdditionalElementsManager);
        public string BracingManager { get; set; } = nameof(BracingManager);
        public string BracingGroupManager { get; set; } = nameof(BracingGroupManager);
        public string SplitsOfFrame { get; set; } = nameof(SplitsOfFrame);
        public string ExternalAdditionalFrameElements { get; set; } = nameof(ExternalAdditionalFrameElements);

        /// <summary>
        /// Every key becomes the prefix followed by the key's own name (the prefix replaces any
        /// prefix set before).
        /// </summary>
        public void AddPreffix(string preffix)
        {
            // GetType() gives the runtime type, so string properties declared by a derived class
            // are rewritten as well; GetProperties returns public properties only.
            foreach (var property in GetType().GetProperties())
            {
                // Only writable string properties are touched. Each key is rebuilt from the
                // property name, not from its current value, so AddPreffix("A") then
                // AddPreffix("B") gives "BTopCover", not "BATopCover".
                if (property.PropertyType == typeof(string) && property.CanWrite)
                {
                    // For example, "Layer2_" makes TopCover "Layer2_TopCover". An empty or null
                    // prefix gives back the bare names, since concatenating null yields the other
                    // string.
                    property.SetValue(this, preffix + property.Name);
                }
            }
        }
    }
}
