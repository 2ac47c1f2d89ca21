namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    /// <summary>
    /// The two-layer sheathing form of SingleLayerCornerConnectionSettings: the settings of the
    /// L-connected (or V-joined) wall and of the butt-connected wall, each for the first and the
    /// second sheathing layer.
    /// </summary>
    public class CornerConnectionSettings
    {
        public PartConnectionSettings LConnectionFirstLayerSettings { get; set; } = new PartConnectionSettings();

        public PartConnectionSettings LConnectionSecondLayerSettings { get; set; } = new PartConnectionSettings();

        public PartConnectionSettings ButtConnectionFirstLayerSettings { get; set; } = new PartConnectionSettings();

        public PartConnectionSettings ButtConnectionSecondLayerSettings { get; set; } = new PartConnectionSettings();

        /// <summary>
        /// Replaces all four settings objects, then sets their names and images.
        /// </summary>
        public void Init()
        {
            this.LConnectionFirstLayerSettings = new PartConnectionSettings() { DisplayName = "1" };
            this.LConnectionSecondLayerSettings = new PartConnectionSettings() { DisplayName = "2" };
            this.ButtConnectionFirstLayerSettings = new PartConnectionSettings() { DisplayName = "3" };
            this.ButtConnectionSecondLayerSettings = new PartConnectionSettings() { DisplayName = "4" };
            this.InitDisplayAttributes(false);
        }

        /// <summary>
        /// Resets names and images; isVJoin only changes the L captions to the V-connected wall
        /// text.
        /// </summary>
        public void InitDisplayAttributes(bool isVJoin)
        {
            string lCaption = Ac.Mui.Localization.GetString(isVJoin ? "globalCaptionVConnectedWall" : "globalCaptionLConnectedWall");
            this.LConnectionFirstLayerSettings.DisplayName = lCaption;
            this.LConnectionFirstLayerSettings.DisplayImage = "L1";
            this.LConnectionFirstLayerSettings.DisplayImageSecondary = "";
            this.LConnectionSecondLayerSettings.DisplayName = lCaption;
            this.LConnectionSecondLayerSettings.DisplayImage = "L2";
            this.LConnectionSecondLayerSettings.DisplayImageSecondary = "";
            this.ButtConnectionFirstLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionButtConnectedWall");
            this.ButtConnectionFirstLayerSettings.DisplayImage = "B1";
            this.ButtConnectionFirstLayerSettings.DisplayImageSecondary = "";
            this.ButtConnectionSecondLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionButtConnectedWall");
            this.ButtConnectionSecondLayerSettings.DisplayImage = "B2";
            this.ButtConnectionSecondLayerSettings.DisplayImageSecondary = "";
        }

        /// <summary>
        /// The butt or the L settings, of the first or the second sheathing layer as the part's
        /// join info says.
        /// </summary>
        internal PartConnectionSettings GetSettings(Classes.Parts.Sheathing.PartJoinInfo partJoinInfo, bool getButtConnected)
        {
            bool isFirstLayer = partJoinInfo == null || partJoinInfo.IsFirst;
            if (getButtConnected)
                return isFirstLayer ? this.ButtConnectionFirstLayerSettings : this.ButtConnectionSecondLayerSettings;
            else
                return isFirstLayer ? this.LConnectionFirstLayerSettings : this.LConnectionSecondLayerSettings;
        }
    }
}
