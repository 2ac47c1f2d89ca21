using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig
{
    /// <summary>
    /// The settings Smart Assemblies' section-view dimensioning (017 TMP.AssemblyDimensionManager)
    /// reads: offsets, smart dimensions hand-over, equality splits and note placement.
    /// </summary>
    public partial class SmartAssembliesSettingsVM
    {
        /// <summary>
        /// Spacing of the dimension lines from the element, in dimension-type snap distances at
        /// the view scale (3, as the straight-bar rebar setting beside it).
        /// </summary>
        public double DistanceFromElementFactor { get; set; } = 3;

        public bool MoveOutIntersectedDimensionText { get; set; }

        /// <summary>Steel and concrete details dimensioned by a smart dimensions configuration.</summary>
        public SmartAssembliesSmartDimensionSettings SmartDimensionSettings { get; set; } = new SmartAssembliesSmartDimensionSettings();

        /// <summary>Rebars dimensioned by a smart dimensions configuration.</summary>
        public AllowRebars RebarSettings { get; set; } = new AllowRebars();

        public SplitDimensionOnEqualitySettings MainElementSplitOnEquality { get; set; } = new SplitDimensionOnEqualitySettings();
        public SplitDimensionOnEqualitySettings HostedConcreteSplitOnEquality { get; set; } = new SplitDimensionOnEqualitySettings();
        public SplitDimensionOnEqualitySettings HostedSteelSplitOnEquality { get; set; } = new SplitDimensionOnEqualitySettings();
        public SplitDimensionOnEqualitySettings RebarsSplitOnEquality { get; set; } = new SplitDimensionOnEqualitySettings();

        public DimensionPrioritys DimesnionPrioritys { get; set; } = new DimensionPrioritys();
    }
}
