using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    /// <summary>
    /// A workshop configuration of the smart views; WorkShopmanagerBase.Persist writes it to the
    /// smart views folder.
    /// </summary>
    [Serializable]
    public class SmartViewsWorkShopmanager : WorkShopmanagerBase
    {
        public SmartViewConfig SmartViewsConfig { get; set; }
    }
}
