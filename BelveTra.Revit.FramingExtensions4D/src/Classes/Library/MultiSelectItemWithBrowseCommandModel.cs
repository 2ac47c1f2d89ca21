using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// One entry of a list of paths the user can edit or browse for: the path (Item) and its caption.
    /// </summary>
    public class MultiSelectItemWithBrowseCommandModel : INotifyPropertyChanged
    {
        public string Item { get; set; }

        public string DisplayName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
