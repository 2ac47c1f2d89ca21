/*
 * Dialog logic for entering a single text value. The OK command is enabled only for an acceptable
 * entry. Every change to Value raises PropertyChanged, which refreshes OK's can-execute state.
 * Running OK closes the view with a true result.
 */
using System;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.MessageViewModels
{
    public class GetValueViewModel : ViewModelBaseForDetails
    {
        private string _initialValue;
        private string _value;
        private string[] _reservedValues = null;

        /// <summary>
        /// The initial value is empty, so OK stays disabled while the entry is still empty.
        /// </summary>
        public GetValueViewModel() : this("") { }

        public void SetReservedValues(string[] reservedValues)
        {
            _reservedValues = reservedValues;
        }

        public GetValueViewModel(string initialValue)
        {
            _initialValue = initialValue;
            // Value is set before the handler is attached, so this first change does not reach
            // OkCommand, which is still null here.
            Value = _initialValue;

            InitializeCommands();
            InitializeHandlers();
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public RelayCommand OkCommand { get; private set; }

        private void ExecuteOkCommand(object parameter)
        {
            CloseView(true);
        }

        /// <summary>
        /// OK is allowed only when the entry is not reserved, differs from the initial value and
        /// passes the file name check. For example, with initial value "A" and reserved values
        /// {"B"}, typing "A" or "B" disables it.
        /// </summary>
        private bool CanExecuteOkCommand(object parameter)
        {
            if (_reservedValues != null && _reservedValues.Contains(_value))
                return false;

            return _initialValue != Value && 
                FileNameUtils.IsFileNameValid(_value, false);
        }

        private void InitializeCommands()
        {
            OkCommand = new RelayCommand(ExecuteOkCommand, CanExecuteOkCommand);
        }

        private void InitializeHandlers()
        {
            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Value")
                {
                    OkCommand.OnCanExecuteChanged();
                }
            };
        }
    }
}
