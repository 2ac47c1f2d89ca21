/*
 * Holds straight-bar dimensioning options whose enabled flags follow the inherited Horizontal and
 * Vertical choices. Each setter raises a change notification. The instance listens to its own
 * notifications: clearing both directions disables and unchecks the straight-bar options, while
 * choosing either direction enables them. Turning off the outside-host-faces option also disables
 * IncludeHostElementFaces and clears it.
 */
using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    public class RebarsStraightBarDimensioningSettings : RebarsBarDimensioningSettings
    {
        private bool _putDimensionOnStraigthBarOutsideHostFaces = false;
        private bool _putDimensionOnStraigthBarEnabled = false;
        private double _distanceFromElementFactor = 3;

        public double DistanceFromElementFactor
        {
            get => _distanceFromElementFactor;
            set
            {
                _distanceFromElementFactor = value;
                OnPropertyChanged("DistanceFromElementFactor");
            }
        }
        public bool PutDimensionOnStraigthBarEnabled
        {
            get => _putDimensionOnStraigthBarEnabled;
            set
            {
                _putDimensionOnStraigthBarEnabled = value;
                    OnPropertyChanged("PutDimensionOnStraigthBarEnabled");
            }
        }

        public bool PutDimensionOnStraigthBarOutsideHostFaces
        {
            get => _putDimensionOnStraigthBarOutsideHostFaces;
            set
            {
                _putDimensionOnStraigthBarOutsideHostFaces = value;
                // The host-faces option is enabled exactly when this flag is true, and it is
                // forced false when this flag turns off, so a disabled option cannot stay checked.
                IncludeHostElementFacesEnabled = value;
                if (!value) IncludeHostElementFaces = false;
                OnPropertyChanged("PutDimensionOnStraigthBarOutsideHostFaces");
            }
        }

        public RebarsStraightBarDimensioningSettings()
        {
            this.PropertyChanged += PropertyChangedEventHandler;
            // The host-faces enablement starts from the base direction flags as they are after
            // base construction. PutDimensionOnStraigthBarEnabled keeps its false default until a
            // Horizontal or Vertical change arrives.
            IncludeHostElementFacesEnabled = Vertical || Horizontal;
        }
        public void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only direction changes are handled. The setters called below raise other
                // property names, so they do not re-enter this branch.
                if (e.PropertyName == "Horizontal" || e.PropertyName == "Vertical")
                {
                    if (!Horizontal && !Vertical)
                    {
                        // This runs first so that its setter also clears and disables
                        // IncludeHostElementFaces before the main straight-bar option is disabled.
                        PutDimensionOnStraigthBarOutsideHostFaces = false;
                        PutDimensionOnStraigthBarEnabled = false;
                    }
                    else
                    {
                        PutDimensionOnStraigthBarEnabled = true;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// MemberwiseClone also copies the PropertyChanged delegate; the copy's toggle handler is
        /// rebound to the copy itself.
        /// </summary>
        public RebarsStraightBarDimensioningSettings GetCopy()
        {
            var o = (RebarsStraightBarDimensioningSettings)MemberwiseClone();
            // Without this removal, raising PropertyChanged on the copy would also run the
            // original's handler and change the original's flags.
            o.PropertyChanged -= PropertyChangedEventHandler;
            o.PropertyChanged += o.PropertyChangedEventHandler;
            return o;
        }
    }
}
