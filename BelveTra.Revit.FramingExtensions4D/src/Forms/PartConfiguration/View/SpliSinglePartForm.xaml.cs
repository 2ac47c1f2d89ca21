/*
 * Code-behind for a WPF window that gives window activation back to the Revit owner window
 * whenever the mouse pointer leaves it.
 */
using BelveTra.Common.UI;



using Autodesk.Revit.DB;

using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View {
    /// <summary>
    /// Interaction logic for SpliSinglePartForm.xaml
    /// </summary>
    public partial class SpliSinglePartForm : System.Windows.Window {


        /// <summary>
        /// Native Win32 import; the window handle is passed as a pointer-sized integer.
        /// </summary>
        [DllImport ( "user32.dll" )]
        public static extern int SetActiveWindow ( nint hwnd );

        public SpliSinglePartForm () {
            InitializeComponent ();

        }


        private void Window_MouseLeave ( object sender , MouseEventArgs e ) {
            try {
                // Any exception from reading the owner handle or from the native call is
                // swallowed, so a mouse event never escapes this handler.
                SetActiveWindow( new RevitOwnerWindowHandler().Handle );
            }
            catch { }
        }
    }


}
