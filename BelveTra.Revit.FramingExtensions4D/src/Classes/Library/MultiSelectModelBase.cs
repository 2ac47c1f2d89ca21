using System.Windows.Input;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// The model of a checklist dialog: its rows with their column captions, and its OK and
    /// Cancel commands.
    /// </summary>
    public class MultiSelectModelBase<T>
    {
        public MultiSelectItemsWithColumnCaptions<T> Items { get; set; } = new MultiSelectItemsWithColumnCaptions<T>();

        public ICommand OkCommand { get; set; }

        public ICommand CancelCommand { get; set; }
    }
}
