using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Common.Model
{
    /// <summary>
    /// An item shown by name and kept by id (e.g. in a combo box).
    /// </summary>
    public class DisplayModel : BindableBase
    {
        private string _id = string.Empty;
        private string _name;

        public DisplayModel()
        {
        }

        public DisplayModel(string id, string name)
        {
            _id = id;
            _name = name;
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _isSelected;

        /// <summary>
        /// Whether the item is selected in its list (bound to the list's item selection).
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Position of the item in its original list.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The "nothing chosen" item; its id is "-1".
        /// </summary>
        public static DisplayModel GetNone() => new DisplayModel("-1", "None");

        public static DisplayModel<T> Create<T>(string id, string name, T value) => new DisplayModel<T>(id, name, value);
    }

    /// <summary>
    /// A display item carrying the value it stands for.
    /// </summary>
    public class DisplayModel<T> : DisplayModel
    {
        public DisplayModel()
        {
        }

        public DisplayModel(string id, string name, T value) : base(id, name)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
