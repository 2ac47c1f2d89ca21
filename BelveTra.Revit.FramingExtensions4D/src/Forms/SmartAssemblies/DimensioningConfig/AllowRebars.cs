namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig
{
    /// <summary>
    /// The rebar settings of a Smart Assemblies dimensioning configuration: whether rebars are
    /// dimensioned by a smart dimensions configuration (else by 017's RebarDimensionManager,
    /// which reads the rest of these settings).
    /// </summary>
    public class AllowRebars : SmartAssembliesSmartDimensionSettings
    {
        /// <summary>Bars whose driving curve lies in the view plane, by its direction.</summary>
        public RebarsBarDimensioningSettings ParallelToViewPlane { get; set; } = new RebarsBarDimensioningSettings { Horizontal = true, Vertical = true };
        /// <summary>Bars seen end-on, by the plane their set lies in.</summary>
        public RebarsBarDimensioningSettings PerpendicularToViewPlane { get; set; } = new RebarsBarDimensioningSettings { Horizontal = true, Vertical = true };
        /// <summary>Bar sets seen end-on, by the plane they lie in, measured on the frame lines.</summary>
        public RebarsBarDimensioningSettings ParallelBarSetsInView { get; set; } = new RebarsBarDimensioningSettings();
        /// <summary>Bars or bar sets drawn as one bar in the view.</summary>
        public RebarsStraightBarDimensioningSettings SingleBarInView { get; set; } = new RebarsStraightBarDimensioningSettings { Horizontal = true, Vertical = true };
        public RebarsCommonDimensioningSettings CommonDimensioningInView { get; set; } = new RebarsCommonDimensioningSettings();
        public ReinforcementCategoriesAndTypes DimensionReinforcementCategoriesAndTypes { get; set; } = new ReinforcementCategoriesAndTypes();
    }
}
