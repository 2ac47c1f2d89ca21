/*
 * Turns a Panel description into Revit ribbon controls, reusing any panel, pulldown or push button
 * whose name already exists and creating it otherwise, then copying text, images, tooltips and
 * enabled state onto it. Create picks a tab, builds the panel, then each pulldown, then each
 * pulldown's items in order. Each level stores its Revit control on the description object
 * (CreatedPanel, CreatedButton), and the next level reads that field, so the order cannot change.
 * A missing small or large image is made by resizing the other one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelveTra.Revit.MenuBuilder
{
    public class MenuCreator
    {
        /// <summary>
        /// CreatePanel must run before the pulldowns because CreateDropDownButton reads
        /// panel.CreatedPanel.
        /// </summary>
        public static void Create(Autodesk.Revit.UI.UIControlledApplication application, Panel panel)
        {
            CreatePanel(application, panel);

            foreach (DropDownButton button in panel.Items)
            {
                CreateDropDownButton(panel, button);
            }
        }

        /// <summary>
        /// A non-null, non-empty componentTabName wins, then a non-null, non-empty packageTabName,
        /// else null, which the three-argument Create treats as no tab. Example: (\"Pkg\", \"\")
        /// uses \"Pkg\"; (null, null) builds without a tab.
        /// </summary>
        public static void Create(Autodesk.Revit.UI.UIControlledApplication application, Panel panel, string packageTabName, string componentTabName)
        {
            string tabName = string.Empty;

            if (componentTabName != null)
            {
                if(componentTabName != string.Empty)
                {
                    Create(application, panel, componentTabName);
                    return;
                }
            }
            
            if (packageTabName != null)
            {
                if(packageTabName != string.Empty)
                {
                    Create(application, panel, packageTabName);
                    return;
                }
            }

            Create(application, panel, null);

        }

        /// <summary>
        /// An ArgumentException from CreateRibbonTab goes to HandleExeption and building continues
        /// on that tab, whereas any other exception falls back to the no-tab overload and returns.
        /// </summary>
        public static void Create(Autodesk.Revit.UI.UIControlledApplication application, Panel panel, string tabName)
        {
            if(tabName != null)
            {
                try
                {
                    application.CreateRibbonTab(tabName);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException ex)
                {
                    HandleExeption(ex);
                }
                catch (Exception ex)
                {
                    Create(application, panel);
                    HandleExeption(ex);
                    return;
                }

                CreatePanel(application, panel, tabName);

                foreach (DropDownButton button in panel.Items)
                {
                    CreateDropDownButton(panel, button);
                }
            }
            else
            {
                Create(application, panel);
            }
        }

        /// <summary>
        /// Reuses the first panel on the tab with the same name, so calling Create again updates
        /// that panel instead of adding a second one; a new panel is created only when none
        /// matches.
        /// </summary>
        private static void CreatePanel(Autodesk.Revit.UI.UIControlledApplication application, Panel panel, string tabName)
        {
            Autodesk.Revit.UI.RibbonPanel ribbonPanel = null;

            var panels =
            from p in application.GetRibbonPanels(tabName)
            where p != null && p.Name == panel.Name
            select p;

            ribbonPanel = panels.FirstOrDefault();

            if (ribbonPanel == null)
            {
                ribbonPanel = application.CreateRibbonPanel(tabName, panel.Name);
            }

            ribbonPanel.Name = panel.Name;
            ribbonPanel.Title = panel.Title;

            panel.CreatedPanel = ribbonPanel;
        }

        /// <summary>
        /// Same lookup-or-create as the tab overload, but over the panels from the no-argument
        /// GetRibbonPanels and created with CreateRibbonPanel(name).
        /// </summary>
        private static void CreatePanel(Autodesk.Revit.UI.UIControlledApplication application, Panel panel)
        {
            Autodesk.Revit.UI.RibbonPanel ribbonPanel = null;

            var panels =
            from p in application.GetRibbonPanels()
            where p != null && p.Name == panel.Name
            select p;

            ribbonPanel = panels.FirstOrDefault();

            if (ribbonPanel == null)
            {
                ribbonPanel = application.CreateRibbonPanel(panel.Name);
            }

            ribbonPanel.Name = panel.Name;
            ribbonPanel.Title = panel.Title;

            panel.CreatedPanel = ribbonPanel;
        }

        /// <summary>
        /// Reuses the pulldown on the created panel whose Name matches, or creates one from Name
        /// and Text, then overwrites its text, state, images and tooltip so a repeated run reflects
        /// the current description.
        /// </summary>
        private static void CreateDropDownButton(Panel panel, DropDownButton button)
        {
            Autodesk.Revit.UI.PulldownButton pulldownButton = null;

            IEnumerable<Autodesk.Revit.UI.PulldownButton> buttons =
            from b in panel.CreatedPanel.GetItems()
            where b is Autodesk.Revit.UI.PulldownButton && (b as Autodesk.Revit.UI.PulldownButton).Name == button.Name
            select (b as Autodesk.Revit.UI.PulldownButton);

            if (buttons.Count() > 0) pulldownButton = buttons.First();

            if (pulldownButton == null)
            {
                Autodesk.Revit.UI.PulldownButtonData pulldownButtonData = new Autodesk.Revit.UI.PulldownButtonData(button.Name, button.Text);
                pulldownButton = panel.CreatedPanel.AddItem(pulldownButtonData) as Autodesk.Revit.UI.PulldownButton;
            }

            pulldownButton.ItemText = button.Text;

            pulldownButton.Enabled = button.Enabled;

            // The small slot is 16x16 and the large one 32x32: with only LargeImage set it is
            // scaled down to 16x16, with only SmallImage set it is scaled up to 32x32, and with
            // neither the image is set to null.
            pulldownButton.Image = BitmapToImageSource(GetFirstImageOrResizeOther(button.SmallImage, button.LargeImage, 16, 16));
            pulldownButton.LargeImage = BitmapToImageSource(GetFirstImageOrResizeOther(button.LargeImage, button.SmallImage, 32, 32));
            pulldownButton.ToolTip = button.ToolTip;
            pulldownButton.LongDescription = button.LongDescription;
            pulldownButton.ToolTipImage = BitmapToImageSource(button.ToolTipImage);
            // Stored before the items are added because CreateSeparator and CreateCommand add to
            // button.CreatedButton.
            button.CreatedButton = pulldownButton;

            // Items are handled in list order, so separators land between the commands around
            // them; an Item that is neither a Separator nor a Command is skipped.
            foreach (Item item in button.Items)
            {
                if (item is Separator)
                {
                    CreateSeparator(button, item as Separator);
                }
                else if (item is Command)
                {
                    CreateCommand(button, item as Command);
                }
            }
        }

        /// <summary>
        /// Appends after whatever items were already added, which is why the order of
        /// DropDownButton.Items matters.
        /// </summary>
        private static void CreateSeparator(DropDownButton button, Separator separator)
        {
            button.CreatedButton.AddSeparator();
        }

        /// <summary>
        /// Reuses the pulldown's push button with the same Name, or adds one built from name, text,
        /// assembly path and class name; either way the assembly, class, text, state, images and
        /// tooltip are then overwritten from the Command.
        /// </summary>
        private static void CreateCommand(DropDownButton button, Command command)
        {
            Autodesk.Revit.UI.PushButton pushButton = null;

            IEnumerable<Autodesk.Revit.UI.PushButton> buttons =
            from b in button.CreatedButton.GetItems()
            where b != null && b.Name == command.Name
            select (b);


            pushButton = buttons.FirstOrDefault();

            if (pushButton == null)
            {
                Autodesk.Revit.UI.PushButtonData pushButtonData = new Autodesk.Revit.UI.PushButtonData(
                    command.Name, command.Text, command.AssemblyPath, command.ClassName);
                pushButton = button.CreatedButton.AddPushButton(pushButtonData);
            }

            pushButton.ItemText = command.Text;
            pushButton.AssemblyName = command.AssemblyPath;
            pushButton.ClassName = command.ClassName;
            pushButton.Enabled = command.Enabled;

            pushButton.Image = BitmapToImageSource(GetFirstImageOrResizeOther(command.SmallImage, command.LargeImage, 16, 16));
            pushButton.LargeImage = BitmapToImageSource(GetFirstImageOrResizeOther(command.LargeImage, command.SmallImage, 32, 32));
            pushButton.ToolTip = command.ToolTip;
            pushButton.LongDescription = command.LongDescription;
            pushButton.ToolTipImage = BitmapToImageSource(command.ToolTipImage);

            command.CreatedButton = pushButton;
        }

        /// <summary>
        /// Converts a GDI+ bitmap to the WPF ImageSource the Revit button properties take, via an
        /// HBITMAP; a null bitmap yields null.
        /// </summary>
        private static ImageSource BitmapToImageSource(System.Drawing.Bitmap image)
        {
            if (image != null)
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                         image.GetHbitmap(),
                         System.IntPtr.Zero,
                         System.Windows.Int32Rect.Empty,
                         System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Stretches the whole source into a new width x height bitmap with bicubic interpolation,
        /// ignoring aspect ratio: a 64x32 source drawn to 32x32 is halved in width but keeps its
        /// full height.
        /// </summary>
        private static System.Drawing.Bitmap ResizeImage(System.Drawing.Bitmap image, int width, int height)
        {
            System.Drawing.Bitmap resizedImage = new System.Drawing.Bitmap(width, height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(resizedImage);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
            g.DrawImage(image, 0, 0, width, height);
            g.Dispose();
            return resizedImage;
        }

        /// <summary>
        /// Returns firstImage unchanged when present, even if its size differs from width x height,
        /// else a resized copy of otherImage, else null.
        /// </summary>
        private static System.Drawing.Bitmap GetFirstImageOrResizeOther(System.Drawing.Bitmap firstImage, System.Drawing.Bitmap otherImage, int width, int height)
        {
            if (firstImage != null)
            {
                return firstImage;
            }
            else
            {
                if (otherImage != null)
                {
                    return ResizeImage(otherImage, width, height);
                }
                else
                {
                    return null;
                }
            }
        }

        private static void HandleExeption(Exception ex)
        {
        }
    }

}
