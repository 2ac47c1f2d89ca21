/*
 * Groups the first and second sheathing layers of one side. Both start as new default
 * SheathingLayout objects and can be replaced through setters that raise no change notifications.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public class SheathingLayoutSideSettings
    {
        private SheathingLayout _firstLayer = new SheathingLayout();
        private SheathingLayout _secondLayer = new SheathingLayout();
        public SheathingLayoutSideSettings()
        {

        }

        public SheathingLayout FirstLayer
        {
            get
            {
                return this._firstLayer;
            }
            // Any assigned value, including null, is stored as is.
            set
            {
                this._firstLayer = value;
            }
        }

        public SheathingLayout SecondLayer
        {
            get
            {
                return this._secondLayer;
            }
            set
            {
                this._secondLayer = value;
            }
        }

    }
}
