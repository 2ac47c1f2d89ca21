/*
 * Pairs a custom connection block with extra plate settings and derives common type info from the
 * block's first definition item.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System.Linq;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model
{
    public class PlateSettings
    {
        #region Properties
        public CustomConnectionBase Block { get; set; }
        /// <summary>
        /// Starts as a new instance, so Settings is non-null unless it is later set to null.
        /// </summary>
        public PlateAdditionalSettings Settings { get; set; } = new PlateAdditionalSettings();
        #endregion

        #region Life Cycle
        public PlateSettings()
        {

        }
        #endregion

        #region Methods
        public CommonTypeInfoBase GetFirstCommonTypeInfoBase()
        {
            // Returns null if the block, its definition, the item list or the first item's type
            // definition is null, or if the list is empty.
            return Block?.Definition
                        ?.Items
                        ?.FirstOrDefault()
                        ?.TypeDefinition
                        ?.ToCommonTypeInfoBase();
        }
        #endregion
    }
}
