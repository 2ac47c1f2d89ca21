/*
 * Pairs a Revit element id with a name and a number so a list can show each entry as "number -
 * name". One constructor fills all three from a sheet, and the other takes an id and a name and
 * leaves the number unset.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM
{
    public class ElementIdAndNameAndNumber
    {
        private ElementId _elementID;
        private string _name;
        private string _number;
        private string _aditionalData;
        private string _displayName;

        public string AditionalData
        {
            get { return _aditionalData; }
            set { _aditionalData = value; }
        }

        public string Number
        {
            get
            {
                return _number;
            }

            set
            {
                _number = value;
            }
        }

        /// <summary>
        /// Built fresh from Number and Name on each read. After the two-argument constructor Number
        /// is null, which concatenates as empty text, so the result looks like " - Level 1".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Number + " - " + Name;
            }
        }

        public ElementId ElementID
        {
            get
            {
                return _elementID;
            }

            set
            {
                _elementID = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// A null sheet is accepted, and then id, name and number all stay null.
        /// </summary>
        public ElementIdAndNameAndNumber(ViewSheet fs)
        {
            if (fs != null)
            {
                ElementID = fs.Id;
                Name = fs.Name;
                Number = fs.SheetNumber;
            }
        }

        public ElementIdAndNameAndNumber(ElementId elementId, string name)
        {
            this.ElementID = elementId;
            this.Name = name;
        }
    }
}
