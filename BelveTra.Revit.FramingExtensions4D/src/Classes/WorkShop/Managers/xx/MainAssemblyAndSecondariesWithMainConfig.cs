using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    /// <summary>
    /// A main assembly with the other instances of its type and the workshop configuration its
    /// views are made by (set once it is found).
    /// </summary>
    public class MainAssemblyAndSecondariesWithMainConfig : MainAssemblyBase
    {
        public MainAssemblyAndSecondariesWithMainConfig(AssemblyInstance mainAssemblie, List<AssemblyInstance> allAssembliesOfSameType)
            : base(mainAssemblie, allAssembliesOfSameType)
        {
        }

        public DefaultWorkShopmanager MainAssemblyConfig { get; set; }
    }
}
