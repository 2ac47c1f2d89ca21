/*
 * Opens and tracks one modeless window for splitting a single part, with this object as its data
 * context. The window lives in a static field, so ShowSpliPartForm creates a window only while
 * that field is null, whichever instance calls it. FormClosing sets the field back to null and
 * presses Escape through InputSimulator. The horizontal placement direction is read back from
 * SplitSingleWindowDataSettings.xml on show. Each time the direction is set, it is also copied to
 * a static last-picked value.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Utilities;
using System.Windows;
using System.Xml.Serialization;
using WindowsInput;
using WindowsInput.Native;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SpliSinglePart
{
    public class SplitSingleVM
    {
        public SplitSingleVM()
        {
            
        }

        public HorizontalSheathingDirection HorizontalSheatingPlacementDirection
        {
            get
            {
                return horizontalSheatingPlacementDirection;
            }
            set
            {
                // The static LastPickedHorizontalSheatingPlacementDirection gets the same value,
                // so it holds the latest choice from any instance, including values set during XML
                // deserialization.
                horizontalSheatingPlacementDirection = value;
                LastPickedHorizontalSheatingPlacementDirection = value;
            }
        }

        [XmlIgnore]
        public static HorizontalSheathingDirection LastPickedHorizontalSheatingPlacementDirection;
        private HorizontalSheathingDirection horizontalSheatingPlacementDirection = HorizontalSheathingDirection.FromStart;
        [XmlIgnore]
        public static SpliSinglePartForm modelessSplitForm;

        [XmlIgnore]
        public System.Windows.Input.ICommand CloseCommand
        {
            get {
                // A new command is built on each read, and its parameter must be the Window to
                // close. Closing the split form this way still runs FormClosing.
                return new RelayCommandWithRS((o) => ((Window)o).Close());
            }
        }

        /// <summary>
        /// Shows split part form 
        /// </summary>
        public bool ShowSpliPartForm()
        {
            if (!IsFormShowing())
            {
                try
                {
                    // Any load failure is ignored and the current direction is kept. Only the
                    // direction is taken from the loaded object.
                    SplitSingleVM viewModel = AppDomainUtils.ApplicationData.DeserializeXml(typeof(SplitSingleVM), "SplitSingleWindowDataSettings.xml") as SplitSingleVM;
                    if (viewModel != null)
                    {                        
                        HorizontalSheatingPlacementDirection = viewModel.HorizontalSheatingPlacementDirection;
                    }
                }
                catch
                {
                }


                modelessSplitForm = new SpliSinglePartForm();
                modelessSplitForm.DataContext = this;
                modelessSplitForm.Title = Ac.Mui.Localization.GetString("globalMessageSelectPartToSplit");

                BelveTra.Common.UI.RevitOwnerWindowHandler.SetOwner(modelessSplitForm);
                BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(modelessSplitForm, "SplitSingleWindowSettings.xml");

                modelessSplitForm.Closing += new System.ComponentModel.CancelEventHandler(FormClosing);

                // Keeps the window above other windows. ShowActivated = false means focus stays
                // where it was when the window appears.
                modelessSplitForm.Topmost = true;
                modelessSplitForm.ShowActivated = false;
                modelessSplitForm.Show();

                return true;
            }

            return false;
        }

        public static bool IsFormShowing()
        {
            return modelessSplitForm != null;
        }

        public void Close()
        {
            if (IsFormShowing())
            {
                modelessSplitForm.Close();
            }
        }

        /// <summary>
        /// Event occurs when form is closing and ends the running command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Window window = (Window)sender;

                // Clearing the static field lets the next ShowSpliPartForm call create a new
                // window.
                modelessSplitForm = null;

                //end command
                InputSimulator inputSim = new InputSimulator();


                inputSim.Keyboard.KeyPress(VirtualKeyCode.ESCAPE);
            }
            catch
            {

            }
        }
    }
}
