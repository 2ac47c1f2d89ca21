// Stand-in for the Revit host (RevitAPIUI): a ribbon panel on a tab. It holds the items added to it
// and adds each one to its panel in the AdWindows ribbon as well.
using System.Collections.Generic;
using System.Linq;
using AdWindows = Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Each added item is kept both in the list that GetItems returns and in the AdWindows panel.
    /// </summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();
        private readonly AdWindows.RibbonPanel adPanel;

        internal RibbonPanel(string tabName, string name, AdWindows.RibbonPanel adPanel)
        {
            TabName = tabName;
            Name = name;
            this.adPanel = adPanel;
        }

        internal string TabName { get; }
        public string Name { get; set; }
        public string Title { get => adPanel.Source.Title; set => adPanel.Source.Title = value; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = Create(itemData);
            item.AdItem.Size = AdWindows.RibbonItemSize.Large;
            adPanel.Source.Items.Add(item.AdItem);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData itemData1, RibbonItemData itemData2) => AddStacked(itemData1, itemData2);

        public IList<RibbonItem> AddStackedItems(RibbonItemData itemData1, RibbonItemData itemData2, RibbonItemData itemData3) => AddStacked(itemData1, itemData2, itemData3);

        public void AddSeparator() => adPanel.Source.Items.Add(new AdWindows.RibbonSeparator());

        public IList<RibbonItem> GetItems() => items.ToList();

        private IList<RibbonItem> AddStacked(params RibbonItemData[] itemDatas)
        {
            var row = new AdWindows.RibbonRowPanel();
            List<RibbonItem> stacked = itemDatas.Select(Create).ToList();
            row.Items.AddRange(stacked.Select(i => i.AdItem));
            adPanel.Source.Items.Add(row);
            return stacked;
        }

        private RibbonItem Create(RibbonItemData itemData)
        {
            if (items.Any(i => i.Name == itemData.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The panel already has an item named \"" + itemData.Name + "\".");
            // Data other than a pulldown or split button is cast to PushButtonData, so text box or
            // combo box data throws InvalidCastException here, where Revit accepts it.
            RibbonItem item = itemData is SplitButtonData ? new SplitButton(itemData, adPanel.Source.Id)
                : itemData is PulldownButtonData ? new PulldownButton(itemData, adPanel.Source.Id)
                : (RibbonItem)new PushButton((PushButtonData)itemData, adPanel.Source.Id);
            items.Add(item);
            return item;
        }
    }
}
