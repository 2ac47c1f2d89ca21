using System.Windows;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    /// <summary>
    /// Класс для формы расчёта ориентации объекта
    /// </summary>
    public partial class CalculateOrientationForm : Window
    {
        /// <summary>
        /// Конструктор формы расчёта ориентации
        /// </summary>
        public CalculateOrientationForm()
        {
            // Must run before any named control from the markup is used.
            InitializeComponent();
        }

        /// <summary>
        /// Обработка события Click у кнопки "OK"
        /// </summary>
        /// <param name="sender">объект, инициировавший событие</param>
        /// <param name="e">аргумент события</param>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Valid only when shown with ShowDialog, which then returns true; Cancel has IsCancel,
            // so it yields false without a handler.
            DialogResult = true;
            Close();
        }
    }
}
