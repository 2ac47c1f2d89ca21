namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    /// Логика взаимодействия для AddAditionalElements.xaml
    /// </summary>
    public partial class AddAditionalElements
    {
        public AddAditionalElements()
        {
            // Loads the XAML layout; without this call the window shows nothing.
            this.InitializeComponent();
        }
    }
}
