/*
 * Wraps a Revit element with its id, name and, for sheets, number, so lists can show and sort it
 * by text. Name is computed: for a ViewSheet it prefixes the sheet number, and ToString returns
 * that Name, so any control showing the object by ToString shows the prefixed text. Number is
 * filled only by the ViewSheet constructor or by a caller.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM
{
    public class ElementAndIdAndName
    {
        private ElementId _elementID;
        private Element _elem;
        private string _name;
        private string _number;
        private string _aditionalData;
        private string _assemblyName;
        public Element Elem
        {
            get
            {
                return _elem;
            }
            set
            {
                _elem = value;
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
                try
                {
                    // For a sheet with Number "A101" and name "Plan" this returns "A101 - Plan";
                    // with Number null it returns " - Plan".
                    if (Elem != null && Elem is ViewSheet)
                    {
                        return Number + " - " + _name;
                    }
                }
                catch { }
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        /// <summary>
        /// With a null element every field stays null.
        /// </summary>
        public ElementAndIdAndName(Element e)
        {
            if (e != null)
            {
                Elem = e;
                ElementID = e.Id;
                Name = e.Name;
            }
        }
        /// <summary>
        /// Takes the id and name as given, so they need not belong to e.
        /// </summary>
        public ElementAndIdAndName(Element e, ElementId elementId, string name)
        {
            Elem = e;
            ElementID = elementId;
            Name = name;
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
        public string AditionalData
        {
            get
            {
                return _aditionalData;
            }
            set
            {
                _aditionalData = value;
            }
        }
        public string AssemblyName
        {
            get
            {
                return _assemblyName;
            }
            set
            {
                _assemblyName = value;
            }
        }
        /// <summary>
        /// Adds Number to Name again; for that sheet it gives "A101 - A101 - Plan", and for a
        /// non-sheet with no Number " - Plan".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Number + " - " + Name;
            }
        }

        /// <summary>
        /// A ViewSheet-typed argument picks this overload over the Element one at compile time;
        /// only this one sets Number.
        /// </summary>
        public ElementAndIdAndName(ViewSheet fs)
        {
            if (fs != null)
            {
                Elem = fs;
                ElementID = fs.Id;
                Name = fs.Name;
                Number = fs.SheetNumber;
            }
        }
        /// <summary>
        /// Returns the computed Name, so sheets show with their number prefix.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
