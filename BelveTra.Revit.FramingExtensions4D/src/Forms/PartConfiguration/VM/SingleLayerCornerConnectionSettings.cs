
/*
 * Holds the pair of connection settings a single layer uses at a corner: one for an L (or V)
 * connected wall and one for a butt connected wall. It also supplies their display captions and
 * image keys. Init replaces both with fresh settings and then applies the default display
 * attributes, and GetSettings picks one of the two by a flag.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    public class SingleLayerCornerConnectionSettings
    {
        /// <summary>
        /// Both fields start with default settings, so the getters return a usable object unless a
        /// setter assigns null.
        /// </summary>
        private PartConnectionSettings _lConnectionLayerSettings = new PartConnectionSettings();
        private PartConnectionSettings _buttConnectionLayerSettings = new PartConnectionSettings();

        public PartConnectionSettings LConnectionLayerSettings
        {
            get => this._lConnectionLayerSettings;
            set => this._lConnectionLayerSettings = value;
        }

        public PartConnectionSettings ButtConnectionLayerSettings
        {
            get => this._buttConnectionLayerSettings;
            set => this._buttConnectionLayerSettings = value;
        }

        /// <summary>
        /// The DisplayName values set here are overwritten at once by InitDisplayAttributes(false),
        /// so the visible names end up as the localized L and butt captions.
        /// </summary>
        public void Init()
        {
            this.LConnectionLayerSettings = new PartConnectionSettings()
            {
                DisplayName = "1"
            };
            this.ButtConnectionLayerSettings = new PartConnectionSettings()
            {
                DisplayName = "3"
            };
            this.InitDisplayAttributes(false);
        }

        /// <summary>
        /// Sets captions and image keys and clears the secondary images on both settings. isVJoin
        /// changes only the L setting's caption; its image key stays L1.
        /// </summary>
        public void InitDisplayAttributes(bool isVJoin)
        {
            this.ButtConnectionLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionButtConnectedWall");
            this.ButtConnectionLayerSettings.DisplayImage = "B1";
            this.ButtConnectionLayerSettings.DisplayImageSecondary = "";
            this.LConnectionLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionLConnectedWall");
            this.LConnectionLayerSettings.DisplayImage = "L1";
            this.LConnectionLayerSettings.DisplayImageSecondary = "";
            if (isVJoin)
            {
                this.LConnectionLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionVConnectedWall");
            }
        }

        /// <summary>
        /// partJoinInfo is not consulted; the result depends only on getButtConnected.
        /// </summary>
        internal PartConnectionSettings GetSettings(Classes.Parts.Sheathing.PartJoinInfo partJoinInfo, bool getButtConnected)
        {
            if (getButtConnected)
            {
                return this.ButtConnectionLayerSettings;
            }
            else
                return this.LConnectionLayerSettings;
        }
    }
}
