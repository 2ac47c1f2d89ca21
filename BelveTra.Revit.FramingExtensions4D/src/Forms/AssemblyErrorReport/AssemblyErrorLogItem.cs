/*
 * Holds one row of an assembly error report: the assembly and element involved, a message, a type
 * and optionally a view. The constructors chain so that the assembly and message are stored before
 * any view. Names are copied as strings at construction, and the getters fall back to these
 * copies.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport
{
    public class AssemblyErrorLogItem
    {

        public ReportItemType TypeOfLogItem;
        private string _message = "";

        private Element _elem;
        private string _viewName = "";
        private View _v;
        private string _assemblyName = "";
        private Autodesk.Revit.DB.AssemblyInstance _assembly;

        private Element Elem
        {
            get => _elem;
            set => _elem = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        private AssemblyInstance Assembly
        {
            get => _assembly;
            set => _assembly = value;
        }

        private Autodesk.Revit.DB.View V
        {
            get => _v;
            set => _v = value;
        }

        /// <summary>
        /// A null, empty or whitespace name reads back as "All", so entries without a view are
        /// reported against all views.
        /// </summary>
        public string ViewName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_viewName))
                {
                    return _viewName;
                }
                else return "All";
            }
            set => _viewName = value;
        }

        public string AssemblyName
        {
            get
            {
                // The live assembly name is tried first; a null assembly or any exception falls
                // back to the name copied at construction.
                try
                {
                    if (Assembly != null)
                    {
                        return Assembly.Name;
                    }
                }
                catch
                {

                }

                return _assemblyName;
            }

            set => _assemblyName = value;
        }

        public AssemblyErrorLogItem()
        {

        }

        public AssemblyErrorLogItem(AssemblyInstance assembly, Element elem,
            string message, ReportItemType typeOfLogItem)
        {
            TypeOfLogItem = typeOfLogItem;
            Assembly = assembly;
            Elem = elem;
            if (Assembly != null)
            {
                AssemblyName = Assembly.Name;
            }

            Message = message;
        }


        public AssemblyErrorLogItem(
            AssemblyInstance assembly, Element elem, 
            string message, Autodesk.Revit.DB.View v, ReportItemType typeOfLogItem) : this(assembly, elem, message, typeOfLogItem)
        {
            // ViewName reads only the stored string, so the view's name is copied here; a null
            // view leaves it reading "All".
            V = v;
            if (V != null)
            {
                ViewName = V.Name;
            }
        }

        public AssemblyErrorLogItem(
            AssemblyInstance assembly, Element elem, 
            string message, string viewName, ReportItemType typeOfLogItem) : this(assembly, elem, message , typeOfLogItem)
        {
            // Assigned directly to the field, so a null or blank name also reads back as "All".
            _viewName = viewName;
        }

        /// <summary>
        /// Returns the assembly rather than the stored element, or null when none was given.
        /// </summary>
        public Element GetElementForShowElement()
        {
            try
            {
                return this.Assembly;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no assembly or reading its document throws.
        /// </summary>
        public string GetProjectName()
        {
            try
            {
                if (Assembly != null)
                {
                    return Assembly.Document.Title;
                }
            }
            catch
            {

            }

            return "";
        }
    }


}
