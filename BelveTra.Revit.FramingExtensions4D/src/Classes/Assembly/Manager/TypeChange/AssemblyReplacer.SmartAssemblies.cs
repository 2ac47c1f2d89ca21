/*
 * Extends AssemblyReplacer so that a type change carries the smart-assembly data along with it.
 * After the base change, the main assembly's AssemblyInfo is written to every assembly in the
 * given list, and the creation date is also stored on each assembly and on its main element.
 * Around each replaced assembly, PreChangeGetFreeViews captures the makeshift views hosted on it,
 * and PostChangeSetFreeViews stamps those views with the assembly's identity again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Autodesk.Revit.DB;

using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange
{
    // Piece of AssemblyReplacer.cs (moved unchanged): the smart-assemblies replacer, which needs
    // the smart assemblies' AssemblyInfo (Classes.WorkShop.ExtendedData) and the makeshift views.
    public class SmartAssembliesAssemblyReplacer : AssemblyReplacer
    {
        private Dictionary<string, List<ViewSection>> _groupedMakeshiftViews;
        private List<View> _assemblyFreeViews;


        public SmartAssembliesAssemblyReplacer(AssemblyInstance mainAssemblie, Transaction tr) : base(mainAssemblie, tr)
        {
            // Makeshift views are grouped by host once, when the replacer is built, so views
            // created later are never seen by this replacer.
            _groupedMakeshiftViews = DetailViewMakeshiftAssemblyUtils.GroupMakeshiftViewsByHost(mainAssemblie.Document);


        }

        public override void PostChangeType(List<AssemblyInstance> asseembliesWithSameTypeAsMain)
        {
            base.PostChangeType(asseembliesWithSameTypeAsMain);

            // When the main assembly has no AssemblyInfo, nothing is copied to the other
            // assemblies.
            var info = AssemblyInfo.Get(_mainAssemblie);

            if (info != null)
            {
                foreach (var assembly in asseembliesWithSameTypeAsMain)
                {
                    SmartAssembliesChangeTypeUtils.SetAssemblyInfo(info, assembly);
                }
            }
        }



        public void PreChangeGetFreeViews(AssemblyInstance assembly)
        {
            // Must be called before PostChangeSetFreeViews for the same assembly, because the
            // views are held in this field between the two calls.
            _assemblyFreeViews = DetailViewMakeshiftAssemblyUtils.GetHostViews(_groupedMakeshiftViews, assembly);
        }

        public void PostChangeSetFreeViews(AssemblyInstance assembly)
        {

            try
            {
                if (_assemblyFreeViews != null)
                {
                    foreach (var view in _assemblyFreeViews)
                    {
                        // Each view is given an identity built from the assembly's UniqueId. The
                        // catch surrounds the whole loop, so a failure on one view stops the
                        // remaining views.
                        var identity = new MakeshiftAssemblyIdentity(assembly.UniqueId);
                        identity.PersistOn(view);
                    }
                }
            }
            catch
            { }

            // Cleared after each use, so the views caught for one assembly are never stamped on
            // the next.
            _assemblyFreeViews = new List<View>();

        }
    }

    public static class SmartAssembliesChangeTypeUtils
    {
        public static void SetAssemblyInfo(AssemblyInfo assemblyInfo, AssemblyInstance ass)
        {
            assemblyInfo.Persist(ass);
            // The creation date is written in the current culture's format, so the stored text
            // depends on the user's locale.
            ParameterUtilsAc.SetParameterValue(ass, GLOBAL_SETTINGS.ASSEMBLY_CREATED, assemblyInfo.DateOfCreation.ToString(CultureInfo.CurrentCulture));


            // The date is also written to the assembly's main element, but only when the assembly
            // has one.
            var main = ass.GetMainElementOfAssembly();

            if (main != null)
            {
                ParameterUtilsAc.SetParameterValue(main, GLOBAL_SETTINGS.ASSEMBLY_CREATED, assemblyInfo.DateOfCreation.ToString(CultureInfo.CurrentCulture));
            }
        }
    }
}
