/*
 * Collects menu item descriptions and turns them into Revit ribbon controls on one panel. Callers
 * register items with AddMenuItem, which flattens each item and up to two levels of its children
 * into MenuItemsList. BuildMenu then creates the tab and panel and drops entries that other items
 * own: panel records, members of stacks and children of split buttons. It builds the rest in list
 * order, choosing a builder from the item's type name. Children of pulldowns stay in the list and
 * attach to their parent by its Parent name, so the parent must come first. Bitmaps become frozen
 * WPF images, and each button gets contextual help from the help-link callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using Autodesk.Revit.UI;
using Bitmap = System.Drawing.Bitmap;
using DrawingImageFormat = System.Drawing.Imaging.ImageFormat;
using UIControlledApplication = Autodesk.Revit.UI.UIControlledApplication;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class MenuBuilder
    {
        private UIControlledApplication _application;
        /// <summary>
        /// Assembly path handed to each PushButtonData together with the item's ClassName, which
        /// names the command class Revit loads.
        /// </summary>
        private string _assembly;
        private Func<string, string> _getLocalizedString;
        private Func<string, Bitmap> _getLocalizedBitmap;
        /// <summary>
        /// Unlike the other two callbacks this one has no fallback, so it must be set whenever
        /// buttons are built.
        /// </summary>
        private Func<string> _getLocalizedEHeplLink;
        /// <summary>
        /// Flat list of every registered item plus its children and grandchildren; BuildMenu builds
        /// from it, and MakeStack and GetPushButtonData look items up in it by Name.
        /// </summary>
        public IList<IMenuItem> MenuItemsList { get; set; } = new List<IMenuItem>();
        /// <summary>
        /// Holds only the items passed directly to AddMenuItem; BuildMenu hands it to CustomMenu
        /// and, unlike MenuItemsList, does not reset it.
        /// </summary>
        public IList<IMenuItem> MenuItemsTopLevelList { get; set; } = new List<IMenuItem>();
        /// <summary>
        /// Leaves the application, assembly and callbacks null, so BuildMenu and any button
        /// creation need the full constructor.
        /// </summary>
        public MenuBuilder()
        {

        }
        public MenuBuilder(
            UIControlledApplication application, 
            string assembly, 
            Func<string, string> getLocalizedString,
            Func<string, Bitmap> getLocalizedBitmap,
            Func<string> getLocalizedEHeplLink)
        {
            _application = application;
            _assembly = assembly;
            _getLocalizedString = getLocalizedString;
            _getLocalizedBitmap = getLocalizedBitmap;
            _getLocalizedEHeplLink = getLocalizedEHeplLink;
        }
        /// <summary>
        /// Returns an empty string when no callback was supplied.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            if (_getLocalizedString != null)
            {
                return _getLocalizedString.Invoke(key);
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns null without a callback; GetRibbonImages treats a null bitmap as no image.
        /// </summary>
        public Bitmap GetLocalizedBitmap(string key)
        {
            if (_getLocalizedBitmap != null)
            {
                return _getLocalizedBitmap.Invoke(key);
            }

            return null;
        }
        public string GetLocalizedEHeplLink()
        {
            return _getLocalizedEHeplLink.Invoke();
        }
        private IList<RibbonMenuItem> RibbonMenuItemsList { get; set; }
        private IList<PulldownMenuItem> PulldownMenuItemsList { get; set; }

        /// <summary>
        /// Filtering comes before building so that stack members and split-button children appear
        /// only inside their container. The filtered sequence is lazy, so ProcessBuildingMenu and
        /// CustomizeMenu each rerun the filters over the same list. MenuItemsList is replaced at
        /// the end so the next call starts with no items.
        /// </summary>
        public void BuildMenu(string tabName, string panelName)
        {
            try
            {
                _application.CreateRibbonTab(tabName);
            }
            catch
            {
                //ignore if the tab already exists
            }
            RibbonPanel panel = _application.CreateRibbonPanel(tabName, panelName);
            IEnumerable<IMenuItem> filteredItemsList = ExcludingUnnecessaryMenuItems(MenuItemsList);
            ProcessBuildingMenu(filteredItemsList, panel);
            new CustomMenu().CustomizeMenu(tabName, panelName, filteredItemsList);
            new CustomMenu().CreateNamesForUnnamedTopLevelMenuItems(
                MenuItemsTopLevelList, 
                tabName, 
                panelName);
            MenuItemsList = new List<IMenuItem>();
        }
        
        /// <summary>
        /// Example: MenuItemsList [R, S, A, B, X, C, D], where R is a panel record, stack S names A
        /// and B, and split X holds C and D, filters down to [S, X].
        /// </summary>
        private IEnumerable<IMenuItem> ExcludingUnnecessaryMenuItems(IList<IMenuItem> fullMenuItemsList)
        {
            IEnumerable<IMenuItem> menuItemsListExcluedingRibons = ExcludeRibonItemsFromMenuItemsList(fullMenuItemsList);
            IEnumerable<IMenuItem> menuItemsListExcluedingStacks = ExcludeStackItemsFromMenuItemsList(menuItemsListExcluedingRibons);
            return ExcludeSplitItemsFromMenuItemsList(menuItemsListExcluedingStacks);
        }
        private IEnumerable<IMenuItem> ExcludeRibonItemsFromMenuItemsList(IList<IMenuItem> menuItemsList)
        {
            // Matches on the full type name, so any type whose name contains RibbonMenuItem is
            // removed; AddPanel's records are never built as buttons.
            return menuItemsList.Where(x => !x.GetType().ToString().Contains("RibbonMenuItem"));
        }
        private IEnumerable<IMenuItem> ExcludeStackItemsFromMenuItemsList(IEnumerable<IMenuItem> menuItemsList)
        {
            // A stack names its members by Name; removing them here leaves MakeStack as the only
            // place they are created.
            IList<IMenuItem> stackMenuList = GetStackMenuItemsList(menuItemsList);
            // Except compares by reference because the item classes do not override Equals, and it
            // also drops repeated occurrences of the same object.
            return menuItemsList.Except(stackMenuList);
        }
        private IEnumerable<IMenuItem> ExcludeSplitItemsFromMenuItemsList(IEnumerable<IMenuItem> menuItemsList)
        {
            // Split children are built inside MakeSplitButton, so they are removed from the
            // panel-level build to avoid creating them twice.
            IList<IMenuItem> splitMenuList = GetSplitMenuListItems(menuItemsList);
            return menuItemsList.Except(splitMenuList);
        }
        private void ProcessBuildingMenu(IEnumerable<IMenuItem> menuItemsList, RibbonPanel ribbonPanel)
        {
            if (menuItemsList.Any())
            {
                foreach (var menuItem in menuItemsList)
                {
                    // The builder is chosen by a substring of the type's full name; an item
                    // matching none of the five checks is skipped silently. Items reach the panel
                    // in list order.
                    if (menuItem.GetType().ToString().Contains("PulldownMenuItem"))
                    {
                        MakePullDownButton(menuItem, ribbonPanel);
                    }
                    else if (menuItem.GetType().ToString().Contains("SplitMenuItem"))
                    {
                        MakeSplitButton(menuItem, ribbonPanel);
                    }
                    else if (menuItem.GetType().ToString().Contains("PushMenuItem"))
                    {
                        MakePushButton(menuItem, ribbonPanel);
                    }
                    else if (menuItem.GetType().ToString().Contains("StackMenuItem"))
                    {
                        MakeStack(menuItem, ribbonPanel);
                    }
                    else if (menuItem.GetType().ToString().Contains("SeparatorMenuItem"))
                    {
                        MakeSeparator(menuItem, ribbonPanel);
                    }
                }
            }
          
        }
        /// <summary>
        /// Reads TabName and PanelName from the first element, so that element must be a
        /// RibbonMenuItem; an empty sequence gives null.
        /// </summary>
        private RibbonPanel MakeRibbonPanel(IEnumerable<IMenuItem> ribbonsList)
        {
            if (ribbonsList.Any()) 
            {
                var ribbonMenu = ribbonsList.FirstOrDefault() as RibbonMenuItem;
                return _application.CreateRibbonPanel(ribbonMenu.TabName, ribbonMenu.PanelName);
            }

            return null;
        }
        /// <summary>
        /// Creates only the pulldown itself; its children are built later by MakePushButton and
        /// MakeSeparator, which find it on the panel through their Parent.
        /// </summary>
        private void MakePullDownButton(IMenuItem menuItem, RibbonPanel ribbonPanel)
        {
            var menu = menuItem as PulldownMenuItem;
            var pulldownButtonData = new PulldownButtonData(menu.Name, menu.Title);
            pulldownButtonData.SetContextualHelp(GetContextualHelp());
            var button = ribbonPanel.AddItem(pulldownButtonData) as PulldownButton;
            if (button != null)
            {
                button.Visible = menuItem.IsVisible;
            }
            SetPulldownButtonBitmapsAndTooptips(menu, button);
        }
        /// <summary>
        /// Fills the split button directly from menu.Items. Push children become buttons with their
        /// own images and tips, separator children become split-button separators, and any other
        /// child type is skipped. Visibility is applied after the children are added.
        /// </summary>
        private void MakeSplitButton(IMenuItem menuItem, RibbonPanel ribbonPanel)
        {
            var menu = menuItem as SplitMenuItem;
            var splitButtonData = new SplitButtonData(menu.Name, menu.Title);
            splitButtonData.SetContextualHelp(GetContextualHelp());
            var button = ribbonPanel.AddItem(splitButtonData) as SplitButton;
            foreach (var item in menu.Items)
            {
                if (GetMenuItemType(item) == MenuItemType.Push)
                {
                    // GetPushButtonData looks the child up again in MenuItemsList by Name, so
                    // Title and ClassName come from the first registered item with that name,
                    // while images and tips come from the child itself.
                    var pushButtonData = GetPushButtonData(item);
                    pushButtonData.SetContextualHelp(GetContextualHelp());
                    var pushMenuItem = item as PushMenuItem;
                    var ribbonImages = GetRibbonImages(pushMenuItem.SmallImage, pushMenuItem.LargeImage);
                    pushButtonData.Image = ribbonImages.SmallImageOutput;
                    pushButtonData.LargeImage = ribbonImages.LargeImageOutput;
                    pushButtonData.ToolTip = pushMenuItem.ToolTip;
                    pushButtonData.LongDescription = pushMenuItem.LongDescription;
                    button.AddPushButton(pushButtonData);
                }
                else if (GetMenuItemType(item) == MenuItemType.Separator)
                {
                    button.AddSeparator();
                }
            }
            if (button != null)
            {
                button.Visible = menuItem.IsVisible;
            }
        }
        /// <summary>
        /// With an empty Parent the button goes straight onto the panel; otherwise it goes into the
        /// pulldown whose Name equals Parent. That pulldown must already be on the panel, which
        /// holds when it precedes its children in the list, as AddChildMenuItems arranges.
        /// </summary>
        private void MakePushButton(IMenuItem menuItem, RibbonPanel ribbonPanel)
        {
            var menu = menuItem as PushMenuItem;
            PushButton pushButton = null;
            var pushButtonData = new PushButtonData(menu.Name, menu.Title, _assembly, menu.ClassName);
            pushButtonData.SetContextualHelp(GetContextualHelp());
            if (string.IsNullOrEmpty(menu.Parent))
            {
                pushButton = ribbonPanel.AddItem(pushButtonData) as PushButton;
            }
            else
            {
                // The as-cast gives null unless the matched panel item is a PulldownButton.
                var parentButton = ribbonPanel.GetItems().FirstOrDefault(x => x.Name == menu.Parent) as PulldownButton;
                pushButton = parentButton.AddPushButton(pushButtonData);
            }
            if (pushButton != null)
            {
                pushButton.Visible = menuItem.IsVisible;
            }            
            SetPushButtonBitmapsAndTooptips(menu, pushButton);
        }
        /// <summary>
        /// Looks the named items up in the full MenuItemsList because they were filtered out of the
        /// build list. Example: Item1=A, Item2=B and Item3 empty adds a stack of two; with Item3=C
        /// the first block skips its call and the second adds A, B, C. If Item1 or Item2 is empty
        /// nothing is added, and Item3 alone is ignored.
        /// </summary>
        private void MakeStack(IMenuItem menuItem, RibbonPanel ribbonPanel)
        {
            RibbonItemData ribbonItemData1 = null;
            RibbonItemData ribbonItemData2 = null;
            RibbonItemData ribbonItemData3 = null;
            var menu = menuItem as StackMenuItem;
            if (!string.IsNullOrEmpty(menu.Item1) && !string.IsNullOrEmpty(menu.Item2))
            {
                ribbonItemData1 = GetRibbonItemData(
                    MenuItemsList.FirstOrDefault(x => x.Name == menu.Item1));
                ribbonItemData2 = GetRibbonItemData(
                    MenuItemsList.FirstOrDefault(x => x.Name == menu.Item2));
                if (string.IsNullOrEmpty(menu.Item3))
                {
                    ribbonPanel.AddStackedItems(ribbonItemData1, ribbonItemData2);
                }
            }
            if (
                !string.IsNullOrEmpty(menu.Item1) && 
                !string.IsNullOrEmpty(menu.Item2) && 
                !string.IsNullOrEmpty(menu.Item3))
            {
                ribbonItemData3 = GetRibbonItemData(
                    MenuItemsList.FirstOrDefault(x => x.Name == menu.Item3));
                ribbonPanel.AddStackedItems(ribbonItemData1, ribbonItemData2, ribbonItemData3);
            }
        }
        /// <summary>
        /// With no Parent the separator goes on the panel; otherwise it goes into the named
        /// pulldown, which must already be on the panel.
        /// </summary>
        private void MakeSeparator(IMenuItem menuItem, RibbonPanel ribbonPanel)
        {
            var menu = menuItem as SeparatorMenuItem;
            if (string.IsNullOrEmpty(menu.Parent))
            {
                ribbonPanel.AddSeparator();
            }
            else
            {
                var parentButton = ribbonPanel.GetItems().FirstOrDefault(x => x.Name == menu.Parent) as PulldownButton;
                parentButton.AddSeparator();
            }
        }
        /// <summary>
        /// Takes panelName before tabName, the reverse of BuildMenu. The registered RibbonMenuItem
        /// is filtered out by BuildMenu, so this alone creates no panel.
        /// </summary>
        public void AddPanel(string panelName, string tabName)
        {
            var panelData = new RibbonMenuItem
            {
                PanelName = panelName,
                TabName = tabName
            };
            AddMenuItem(panelData);

            TaskDialog td = new TaskDialog("Hello, Revit!");
            td.MainInstruction = "Hello, Revit!";
            td.MainContent = "This sample shows how to use a Revit task dialog to communicate with the user.The command links below open additional task dialogs with more information.";
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "View information about the Revit installation");
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "View information about the active document");
        }
        public void UpdateMenuItemVisibility(string tabName, string panelName, string itemName, bool? isVisible = null)
        {
            // A null isVisible is passed through unchanged.
            new CustomMenu().CustomizeMenuItemVisibility(tabName, panelName, itemName, isVisible);
        }
        /// <summary>
        /// Example: pulldown P with children A and B, where A has child C, gives MenuItemsList [P,
        /// A, B, C] and MenuItemsTopLevelList [P]. Levels below grandchildren are not added.
        /// </summary>
        public void AddMenuItem(IMenuItem menuItem)
        {
            MenuItemsList.Add(menuItem);
            MenuItemsTopLevelList.Add(menuItem);
            AddChildMenuItems(menuItem);
        }
        private void AddChildMenuItems(IMenuItem menuItem)
        {
            var menu = new List<IMenuItem>();
            // Children are appended before grandchildren, so each parent precedes its own children
            // in the list, which MakePushButton and MakeSeparator depend on.
            menu.AddRange(menuItem.Items);
            menu.AddRange(menuItem.Items.SelectMany(x => x.Items).ToList());
            AddMenuItems(menu);
        }
        private void AddMenuItems(IList<IMenuItem> menuItems)
        {
            if (menuItems == null) return;
            foreach (IMenuItem menuItem in menuItems)
            {
                MenuItemsList.Add(menuItem);
            }
        }
        /// <summary>
        /// Returns the items that stacks own, matched by Name within the given sequence; a name
        /// with no match adds null. Example: Item1=A, Item2=B, Item3=C gives [A, B, C], while an
        /// empty Item2 gives nothing for that stack.
        /// </summary>
        public IList<IMenuItem> GetStackMenuItemsList(IEnumerable<IMenuItem> menuItemsList)
        {
            var stackMenuItems = menuItemsList.Where(x => x.GetType().ToString().Contains("StackMenuItem"));
            IList<IMenuItem> stackMenuList = new List<IMenuItem>();
            if (!stackMenuItems.Any()) return stackMenuList;
            foreach (var menuItem in stackMenuItems)
            {
                var menu = menuItem as StackMenuItem;
                if (!string.IsNullOrEmpty(menu.Item1) && !string.IsNullOrEmpty(menu.Item2))
                {
                    stackMenuList.Add(menuItemsList.FirstOrDefault(x => x.Name == menu.Item1));
                    stackMenuList.Add(menuItemsList.FirstOrDefault(x => x.Name == menu.Item2));                    
                }
                if (
                    !string.IsNullOrEmpty(menu.Item1) && 
                    !string.IsNullOrEmpty(menu.Item2) &&
                    !string.IsNullOrEmpty(menu.Item3))
                {
                    stackMenuList.Add(
                        menuItemsList.FirstOrDefault(x => x.Name == menu.Item3));
                }

            }
            return stackMenuList;
        }
        /// <summary>
        /// Collects only the direct children of each split item; grandchildren are not included.
        /// </summary>
        public IList<IMenuItem> GetSplitMenuListItems(IEnumerable<IMenuItem> menuItemsList)
        {
            var splitMenuItems = menuItemsList.Where(x => x.GetType().ToString().Contains("SplitMenuItem"));
            IList<IMenuItem> splitMenuList = new List<IMenuItem>();
            if (!splitMenuItems.Any()) return splitMenuList;
            foreach (var menuItem in splitMenuItems)
            {
                foreach (var item in menuItem.Items)
                {
                    splitMenuList.Add(item);
                }
            }
            return splitMenuList;
        }
        /// <summary>
        /// Compares exact types, unlike the substring checks elsewhere, so only PushMenuItem and
        /// PulldownMenuItem yield data and anything else gives null. Images and tips are copied
        /// here because stacked items never pass through the Set...Tooptips helpers.
        /// </summary>
        private RibbonItemData GetRibbonItemData(IMenuItem menuItem)
        {
            if(menuItem.GetType() == typeof(PushMenuItem))
            {
                var menu = menuItem as PushMenuItem;
                var pushButtonData = new PushButtonData(
                    menu.Name, menu.Title, _assembly, menu.ClassName);
                pushButtonData.SetContextualHelp(GetContextualHelp());
                var ribbonImages = GetRibbonImages(menu.SmallImage, menu.LargeImage);
                pushButtonData.Image = ribbonImages.SmallImageOutput;
                pushButtonData.LargeImage = ribbonImages.LargeImageOutput;
                pushButtonData.ToolTip = menu.ToolTip;
                pushButtonData.LongDescription = menu.LongDescription;
                pushButtonData.SetContextualHelp(GetContextualHelp());
                return pushButtonData;
            }
            if(menuItem.GetType() == typeof(PulldownMenuItem))
            {
                var menu = menuItem as PulldownMenuItem;
                var pulldownData = new PulldownButtonData(menu.Name, menu.Title);
                pulldownData.SetContextualHelp(GetContextualHelp());
                var ribbonImages = GetRibbonImages(menu.SmallImage, menu.LargeImage);
                pulldownData.Image = ribbonImages.SmallImageOutput;
                pulldownData.LargeImage = ribbonImages.LargeImageOutput;
                pulldownData.ToolTip = menu.ToolTip;
                pulldownData.LongDescription = menu.LongDescription;
                pulldownData.SetContextualHelp(GetContextualHelp());
                return pulldownData;
            }
            return null;
        }
        /// <summary>
        /// The data carries only name, title, assembly and class, so callers add images, tips and
        /// help themselves.
        /// </summary>
        private PushButtonData GetPushButtonData(IMenuItem menuItem)
        {
            if (menuItem.GetType() == typeof(PushMenuItem))
            {
                var currentItem = menuItem as PushMenuItem;
                var pushItemName = currentItem.Name;
                var menu = MenuItemsList.FirstOrDefault(x => x.Name == pushItemName) as PushMenuItem;
                return new PushButtonData(menu.Name, menu.Title, _assembly, menu.ClassName);
            }
            return null;
        }
        /// <summary>
        /// Applies converted images and tips to a pulldown already on the panel and returns the
        /// same button.
        /// </summary>
        private PulldownButton SetPulldownButtonBitmapsAndTooptips(PulldownMenuItem menuItem, PulldownButton button)
        {
            var ribbonImages = GetRibbonImages(menuItem.SmallImage, menuItem.LargeImage);
            button.Image = ribbonImages.SmallImageOutput;
            button.LargeImage = ribbonImages.LargeImageOutput;
            button.ToolTip = menuItem.ToolTip;
            button.LongDescription = menuItem.LongDescription;
            return button;
        }
        /// <summary>
        /// Applies converted images and tips to a push button already on the panel and returns the
        /// same button.
        /// </summary>
        private PushButton SetPushButtonBitmapsAndTooptips(PushMenuItem menuItem, PushButton button)
        {
            var ribbonImages = GetRibbonImages(menuItem.SmallImage, menuItem.LargeImage);
            button.Image = ribbonImages.SmallImageOutput;
            button.LargeImage = ribbonImages.LargeImageOutput;
            button.ToolTip = menuItem.ToolTip;
            button.LongDescription = menuItem.LongDescription;
            return button;
        }
        /// <summary>
        /// Converts each bitmap supplied; when only the large one exists, the small one is a 16x16
        /// bicubic downscale of it. Example: a 32x32 large image and no small one give a 32x32
        /// large output and a 16x16 small output; with neither, both outputs stay null.
        /// </summary>
        private static RibbonImage GetRibbonImages(Bitmap smallImage, Bitmap largeImage)
        {
            var ribbonImages = new RibbonImage();
            if (largeImage != null)
            {
                ribbonImages.LargeImageOutput = ConvertBitmap(largeImage);
            }
            if (smallImage != null)
            {
                ribbonImages.SmallImageOutput = ConvertBitmap(smallImage);
            }
            else if (largeImage != null && smallImage == null)
            {
                var smallImageFromLarge = ResizeImage(largeImage);
                ribbonImages.SmallImageOutput = ConvertBitmap(smallImageFromLarge);
            }
            return ribbonImages;
        }
        /// <summary>
        /// Builds a WPF source from a GDI bitmap handle rather than the PNG round trip used by
        /// ConvertBitmap; null input gives null.
        /// </summary>
        private static System.Windows.Media.ImageSource BitmapToImageSource(Bitmap image)
        {
            if (image != null)
            {
                return Imaging.CreateBitmapSourceFromHBitmap(
                    image.GetHbitmap(),
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Round-trips through PNG in memory. OnLoad makes EndInit read the whole stream, so the
        /// image stays valid after the using block disposes it; Freeze makes it read-only and
        /// usable from other threads.
        /// </summary>
        private static BitmapImage ConvertBitmap(Bitmap bitmap)
        {
            if (bitmap == null) return null;
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, DrawingImageFormat.Png);
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memory;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
        /// <summary>
        /// Stretches to exactly width by height without keeping the aspect ratio, so a 32x48 source
        /// becomes a distorted 16x16. The caller owns the returned Bitmap.
        /// </summary>
        private static Bitmap ResizeImage(Bitmap image, int width = 16, int height = 16)
        {
            var destImage = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(destImage))
            {
                graphics.InterpolationMode = InterpolationMode.Bicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return destImage;
        }
        /// <summary>
        /// There is no Split case, so split and ribbon items give null, and MakeSplitButton handles
        /// only push and separator children.
        /// </summary>
        public MenuItemType? GetMenuItemType(IMenuItem menuItem)
        {
            if (menuItem.GetType().ToString().Contains("PulldownMenuItem"))
            {
                return MenuItemType.Pull;
            }
            else if (menuItem.GetType().ToString().Contains("PushMenuItem"))
            {
                return MenuItemType.Push;
            }
            else if (menuItem.GetType().ToString().Contains("StackMenuItem"))
            {
                return MenuItemType.Stack;
            }
            else if (menuItem.GetType().ToString().Contains("SeparatorMenuItem"))
            {
                return MenuItemType.Separator;
            }
            else return null;
        }
        /// <summary>
        /// Called for every button built, so the help-link callback runs at least once per button;
        /// a null or empty URL falls back to a fixed product page.
        /// </summary>
        private ContextualHelp GetContextualHelp()
        {
            var url = GetLocalizedEHeplLink();
            if (string.IsNullOrEmpty(url)) 
            {
                url = "https://vendor.example/products/bim-solutions/";
            }
            return new ContextualHelp(ContextualHelpType.Url, url); 
        }
	}
}
