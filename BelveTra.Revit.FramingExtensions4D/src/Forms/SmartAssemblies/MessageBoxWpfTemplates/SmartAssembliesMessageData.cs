using System.Windows.Media;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.MessageBoxWpfTemplates
{
    /// <summary>
    /// The texts a message box shows in the numbered places of the template its Tag names.
    /// </summary>
    public class SmartAssembliesMessageData
    {
        public string Tag { get; set; }

        public string Zero { get; set; }

        public string One { get; set; }

        public string Two { get; set; }

        public string Three { get; set; }

        public string Four { get; set; }

        public string Five { get; set; }

        public Brush TextColor { get; set; }

        public bool AssemblyNameCanBeSetToDesired { get; set; }
    }
}
