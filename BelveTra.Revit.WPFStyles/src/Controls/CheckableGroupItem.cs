/*
 * A menu item with a bindable CheckboxIsChecked flag that raises CheckChanged each time the flag's
 * value changes, passing the new bool as the event sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.WPFStyles.Controls
{
    public class CheckableGroupItem : MenuItem
    {
        bool checkboxIsChecked = false;

        public CheckableGroupItem()
        {


        }

        /// <summary>
        /// No default value is given, so the flag starts at false; WPF runs the callback only when
        /// a set actually changes the stored value.
        /// </summary>
        public static readonly DependencyProperty CheckboxIsCheckedProperty = DependencyProperty.Register("CheckboxIsChecked", typeof(bool), typeof(CheckableGroupItem), new PropertyMetadata(CheckboxIsCheckedChanged));

        public bool CheckboxIsChecked
        {
            get { return (bool)GetValue(CheckboxIsCheckedProperty); }
            set { SetValue(CheckboxIsCheckedProperty, value); }
        }

        public event EventHandler<EventArgs> CheckChanged;
        private static void CheckboxIsCheckedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CheckableGroupItem checkableGroupItem = (CheckableGroupItem)sender;
            checkableGroupItem.OnCheckboxClicked(Convert.ToString(e.NewValue));
        }

        private void OnCheckboxClicked(string Value)
        {
            if (CheckChanged != null)
            {
                // Handlers receive the boxed new bool as sender rather than this control, so they
                // must cast the sender to bool to read it.
                CheckChanged(CheckboxIsChecked, EventArgs.Empty);
            }
        }


    }


}
