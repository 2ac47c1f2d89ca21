using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// One item of a custom joint: the beam type it uses and how the item is placed in the joint.
    /// </summary>
    public class CustomJoinItemWithType
    {
        public SerializedTypeByDepth TypeDefinition { get; set; }

        public ItemInJoinVm JoinItemDefinition { get; set; } = new ItemInJoinVm();

        /// <summary>
        /// Type selector of the item in the joint editor (not saved).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public BelveTra.CommonControls.UI.ItemsSelection.ComboBoxRevitVM ComboBoxRevitVMDataContext { get; set; }

        public CustomJoinItemWithType()
        {
        }

        /// <summary>
        /// Copy of another item: same placement definition, its own copy of the type.
        /// </summary>
        public CustomJoinItemWithType(CustomJoinItemWithType other)
        {
            if (other == null) return;
            JoinItemDefinition = other.JoinItemDefinition;
            TypeDefinition = other.TypeDefinition != null ? new SerializedTypeByDepth(other.TypeDefinition) : null;
            ComboBoxRevitVMDataContext = other.ComboBoxRevitVMDataContext;
        }

        /// <summary>
        /// The width of one member of this item along the wall: the type's b, or its h when the
        /// item is turned by 90 degrees.
        /// </summary>
        public double GetItemSideWidth(Document doc, double currentLayerWidth)
        {
            var symbol = TypeDefinition?.GetSymbol(doc, currentLayerWidth);
            if (symbol == null)
            {
                return 0;
            }

            return JoinItemDefinition?.Rotate90 == true ? symbol.GetH() : symbol.GetB();
        }
    }
}
