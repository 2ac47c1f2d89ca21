/*
 * Pairs an element id with a display name for list items, taking the name from the type itself or
 * from an optional formatter. Two items are equal when their ids are equal, so list lookups and
 * selection match by element whatever name is displayed.
 */
using System;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM
{
    public class ElementIdAndName
    {
        public Func<ElementType, string> CustomNameFormatter;

        private ElementId _elementID;
        private string _name;

        public ElementId ElementID
        {
            get { return _elementID; }
            set { _elementID = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public ElementIdAndName(ElementType fs, Func<ElementType, string> customNameFormatter)
        {
            // Set before Init because SetName reads it to decide how to build the name.
            CustomNameFormatter = customNameFormatter;
            Init(fs);
        }

        public ElementIdAndName(ElementType fs)
        {
            Init(fs);
        }

        /// <summary>
        /// With a null type, both ElementID and Name stay null.
        /// </summary>
        private void Init(ElementType fs)
        {
            if (fs != null)
            {
                ElementID = fs.Id;

                SetName(fs);
            }
        }

        /// <summary>
        /// With a formatter such as ElementInfoUtils.GetFamilyAndTypeName, the name comes from that
        /// function instead of from the type's own Name.
        /// </summary>
        private void SetName(ElementType fs)
        {
            if(CustomNameFormatter == null)
            {
                Name = fs.Name;
            }
            else
            {
                Name = CustomNameFormatter.Invoke(fs);
            }
        }

        public ElementIdAndName(ElementId elementId, string name)
        {
            ElementID = elementId;
            Name = name;
        }

        public override bool Equals(object obj)
        {
            ElementIdAndName other = obj as ElementIdAndName;

            // Check if types are compatible
            if (other == null)
                return false;

            // Compare property values, it should'n make sense to compare by name.
            return ElementID.Equals(other.ElementID);
        }
        /// <summary>
        /// Hashes only the id, matching Equals so that equal items give equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return ElementID.GetHashCode();
        }
    }
}
