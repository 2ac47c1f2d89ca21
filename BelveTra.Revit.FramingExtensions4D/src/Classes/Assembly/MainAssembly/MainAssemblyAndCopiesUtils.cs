/*
 * Turns a flat list of assembly instances into MainAssemblyAndCopies groups. In the grouping modes
 * there is one group per AssemblyTypeName, and the main of each group is picked by a mode-specific
 * callback. When the SA mode flag is off, each instance becomes its own one-item group and is its
 * own main.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly
{
    public static class MainAssemblyAndCopiesUtils
    {
        public static List<MainAssemblyAndCopies> GroupAssemblyInstancesSA(List<AssemblyInstance> assemblies)
        {
            List<MainAssemblyAndCopies> ong = new List<MainAssemblyAndCopies>();

            if (GLOBAL_SETTINGS.SA_ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE)
            {
                ong = Group(assemblies);
                
            }
            else
            {
                foreach (var item in assemblies)
                {
                    // For example, three instances give three groups, each holding one instance
                    // that is also its main.
                    ong.Add(new MainAssemblyAndCopies(item, new List<AssemblyInstance>() { item }));
                }
            }

            return ong;
        }
        
        public static List<MainAssemblyAndCopies> Group(List<AssemblyInstance> assemblies)
        {
            List<MainAssemblyAndCopies> ong = new List<MainAssemblyAndCopies>();

            MainAssemblyAndCopies maa;

            // Only the first instance of each name group is passed on. The constructor then
            // fetches the instance list through GetAllAssemblyInstancesOfSameType, so the group's
            // members come from that call rather than from the input list.
            foreach (var assembliesOfSameType in assemblies.GroupBy(x => x.AssemblyTypeName))
            {
                maa = new MainAssemblyAndCopies(assembliesOfSameType.FirstOrDefault(), Manager.FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews);
                ong.Add(maa);
            }

            return ong;
        }

        public static List<MainAssemblyAndCopies> GroupAssemblyInstancesFraming(List<AssemblyInstance> assemblies)
        {
            List<MainAssemblyAndCopies> ong = new List<MainAssemblyAndCopies>();

            MainAssemblyAndCopies maa;

            foreach (var assembliesOfSameType in assemblies.GroupBy(x => x.AssemblyTypeName))
            {
                // If FramingMainAssemblyCallback is null, the constructor falls back to the
                // virtual GetMainAssemblie.
                maa = new MainAssemblyAndCopies
                    (assembliesOfSameType.FirstOrDefault(), GLOBAL_SETTINGS.FramingMainAssemblyCallback);
                ong.Add(maa);
            }

            return ong;
        }
    }
}
