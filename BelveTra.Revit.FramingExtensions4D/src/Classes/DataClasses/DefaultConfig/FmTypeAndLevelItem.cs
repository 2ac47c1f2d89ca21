/*
 * Holds one row pairing an FM type with a gauge, both stored as doubles that start at zero.
 * Assigning FM_Type raises PropertyChanged with the name "FM_Type", so bound listeners can
 * refresh.
 */
using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class FmTypeAndLevelItem: INotifyPropertyChanged
    {
        private double fM_Type = 0;
        public double FM_Type
        {
            get
            {
                return fM_Type;
            }
            set 
            { 
                fM_Type = value;
                OnPropertyChanged("FM_Type");
            }
        }

        private double fM_Gauge = 0;
        public double FM_Gauge
        {
            get 
            { 
                return fM_Gauge; 
            }
            set 
            { 
                fM_Gauge = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot make the invocation hit null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
