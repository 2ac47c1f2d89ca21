using System.ComponentModel;

namespace BelveTra.Revit.Extentions.IFC
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Reflection;
    using System.Resources;
    using System.Globalization;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0"), DebuggerNonUserCode]
    internal class IfcShapeNames
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal IfcShapeNames()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    ResourceManager temp = new ResourceManager("BelveTra.Revit.Extentions.IFC.IfcShapeNames", typeof(IfcShapeNames).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string OvalDuct
        {
            get
            {
                return ResourceManager.GetString("OvalDuct", resourceCulture);
            }
        }

        internal static string PipeTypes
        {
            get
            {
                return ResourceManager.GetString("PipeTypes", resourceCulture);
            }
        }

        internal static string RectangularDuct
        {
            get
            {
                return ResourceManager.GetString("RectangularDuct", resourceCulture);
            }
        }

        internal static string RoundDuct
        {
            get
            {
                return ResourceManager.GetString("RoundDuct", resourceCulture);
            }
        }
    }

}
