/*
 * Holds a default configuration: a list of FmTypeAndLevelItem rows plus an AvailableFmTypes
 * instance. The constructor seeds the list with one row (type 33, gauge 30), so a freshly built
 * object is never empty.
 */
using System.ComponentModel;

using BelveTra.Revit.WPFStyles.ObservableCollections;
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class FmTypeAndLevels : INotifyPropertyChanged
    {
        /// <summary>
        /// Created with the object, so AvailableTypes is non-null unless a caller assigns null.
        /// </summary>
        private AvailableFmTypes availableTypes = new AvailableFmTypes();

        private ObservableCollectionWithItemChangeEvent<FmTypeAndLevelItem> items = 
            new ObservableCollectionWithItemChangeEvent<FmTypeAndLevelItem>();

        public ObservableCollectionWithItemChangeEvent<FmTypeAndLevelItem> Items
        {
            get { return items; }
            // A replacement collection drops the seeded default row unless it also contains that
            // row.
            set { items = value;  }
        }

        public AvailableFmTypes AvailableTypes
        {
            get { return availableTypes; }
            set { availableTypes = value; }
        }

        public FmTypeAndLevels() 
        {
            //Create default row
            FmTypeAndLevelItem item = new FmTypeAndLevelItem();
            item.FM_Gauge = 30;
            item.FM_Type = 33;
            // No listener can be attached to the new row yet, so setting its values here notifies
            // no one.
            items.Add(item);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
