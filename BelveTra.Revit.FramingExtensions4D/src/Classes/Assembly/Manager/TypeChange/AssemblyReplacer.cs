/*
 * Gives each copy of a main assembly the main's type, choosing one of two routes per assembly.
 * Copies with no host object or part among their members have their type changed in place through
 * an AssemblyTypeChanger. The others are deleted, and a copy of the main is moved onto the old
 * origin and turned about Z to the old Y direction. The route and the original location are fixed
 * the first time an assembly is checked, so PreChangeType should see each copy before it changes.
 * FrameAssemblyRelacer then copies the main's stored info onto all of them.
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
    public class AssemblyReplacer : IAssemlyChangeType
    {
        private AssemblyTypeChanger _typeChanger;

        private AssemblyInstanceLocationState _mainAssemblyLocationState;
        protected readonly AssemblyInstance _mainAssemblie;

        Transaction _tr;

        /// <summary>
        /// Keyed by the id of the checked assembly; entries are only ever added, and a replacement
        /// made by ChangeType has a new id that is absent until it is checked itself.
        /// </summary>
        Dictionary<ElementId, AssemblyReplaceItem> _assembliesForDeleteAndReplace = new Dictionary<ElementId, AssemblyReplaceItem>();
        private bool _useMainLocation = true;

        public AssemblyReplacer(AssemblyInstance mainAssemblie, Transaction tr)
        {
            _tr = tr;
            _mainAssemblie = mainAssemblie;
            _typeChanger = new AssemblyTypeChanger(mainAssemblie);
            _mainAssemblyLocationState = new AssemblyInstanceLocationState(_mainAssemblie);
        }



        public AssemblyInstance ChangeType(AssemblyInstance assemblie, ElementId mainAssemblieType)
        {


            if (!IsDeleteAndReplaceAssembly(assemblie))
            {
                return _typeChanger.ChangeType(assemblie, mainAssemblieType);
            }
            else
            {

                var doc = assemblie.Document;

                var mainElement = assemblie.GetMainElementOfAssembly();
                // The mark and the replace item are read before the assembly is deleted, while it
                // is still a valid element.
                var mark = mainElement.GetMark();


                var info = _assembliesForDeleteAndReplace[assemblie.Id];


                assemblie.DeleteElement();

                _tr.CommitAndStartAgain();

                // Translation from the main's current origin to the deleted copy's original
                // origin; e.g. an original origin of (10,4,0) and a main at (2,4,0) give (8,0,0),
                // so the copied main lands on the old origin.
                var deltaVector = info.OrgLocationInfo.Transform.Origin - new AssemblyInstanceLocationState(_mainAssemblie).Transform.Origin;

                var transform = Transform.CreateTranslation(deltaVector);


                // Copying the main yields the new assembly and its members; the first
                // AssemblyInstance among the returned ids is taken as the replacement.
                var copiedElements = ElementTransformUtils.CopyElements(doc, new List<ElementId>() { _mainAssemblie.Id }, doc, transform, null);

                doc.RegenerateDocument();

                var newElementsList = new List<Element>();

                foreach (var item in copiedElements)
                {
                    newElementsList.Add(CollectorUtils.GetElement(doc, item));
                }

                var newAssembly = newElementsList.FirstOrDefault(x => x is AssemblyInstance) as AssemblyInstance;
                doc.RegenerateDocument();

                var newMainElement = newAssembly.GetMainElementOfAssembly();
                // The replacement's main element gets the mark the deleted copy had.
                newMainElement.SetMark(mark);




                var newTransform = newAssembly.GetTransform();

                var oldAssemblytransform = info.OrgLocationInfo.Transform;

                _tr.CommitAndStartAgain();

                // Angle about world Z from the new Y axis to the old one, in radians; e.g. a new Y
                // of (0,1,0) and an old Y of (-1,0,0) give π/2, and the copy is turned by that
                // much about a vertical line through the old origin. Zero or a full turn means the
                // axes already agree, so no rotation is made.
                var angle = newTransform.BasisY.AngleOnPlaneTo(oldAssemblytransform.BasisY, XYZ.BasisZ);

                if (!DoubleUtilities.IsDoublesEqual(angle, 0) && !DoubleUtilities.IsDoublesEqual(angle, Math.PI * 2))
                {
                    ElementTransformUtils.RotateElement(doc, newAssembly.Id, LineUtils.NewLineUnbound(info.OrgLocationInfo.Transform.Origin, XYZ.BasisZ), angle);
                }







                return newAssembly;
            }



        }

        public virtual void PostChangeType(List<AssemblyInstance> asseembliesWithSameTypeAsMain)
        {
            // Only copies that were changed in place get the type changer's post step; replaced
            // ones are filtered out by id.
            var deleteAndReplace = asseembliesWithSameTypeAsMain.Where(IsDeleteAndReplaceAssembly).ToList();

            var usualRelacne = asseembliesWithSameTypeAsMain.Where(x => deleteAndReplace.All(y => y.Id != x.Id)).ToList();

            _typeChanger.PostChangeType(usualRelacne);
        }

        public virtual void PreChangeType(AssemblyInstance assemblie)
        {



            if (!IsDeleteAndReplaceAssembly(assemblie))
            {
                _typeChanger.PreChangeType(assemblie);
            }
            else
            {

            }
        }


        /// <summary>
        /// True when the assembly is already in the map, or when any of its members is a HostObject
        /// or Part, in which case its current location is recorded. A false result is not stored,
        /// so the members are read again on the next call.
        /// </summary>
        public bool IsDeleteAndReplaceAssembly(AssemblyInstance assembly)
        {
            if (!_assembliesForDeleteAndReplace.ContainsKey(assembly.Id))
            {
                var members = assembly.GetMembers();

                var allHostsMembers = members.Any(x => x is HostObject || x is Part);

                if (allHostsMembers)
                {
                    _assembliesForDeleteAndReplace.Add(assembly.Id, new AssemblyReplaceItem(assembly));
                }
            }

            return _assembliesForDeleteAndReplace.ContainsKey(assembly.Id);
        }

        public void SetMainAssemblyDelta(XYZ delta)
        {
            _typeChanger.SetMainAssemblyDelta(delta);
        }
    }

    public static class FrameAssemblyChangeTypeUtils
    {
        public static void SetAssemblyInfo(FrameAssemblyInfo assemblyInfo, AssemblyInstance ass)
        {
            assemblyInfo.Perist(ass);

        }
    }

    public class FrameAssemblyRelacer : AssemblyReplacer
    {
        public FrameAssemblyRelacer(AssemblyInstance mainAssemblie, Transaction tr) : base(mainAssemblie, tr)
        {

        }

        /// <summary>
        /// Runs the base post step first, then writes the main's stored info onto every assembly in
        /// the list.
        /// </summary>
        public override void PostChangeType(List<AssemblyInstance> asseembliesWithSameTypeAsMain)
        {
            base.PostChangeType(asseembliesWithSameTypeAsMain);

            SetAsseblyInfo(this._mainAssemblie, asseembliesWithSameTypeAsMain);
        }

        /// <summary>
        /// Reads the main's info once and persists it onto each listed assembly; a null info writes
        /// nothing, and an exception stops the loop at that assembly.
        /// </summary>
        public static void SetAsseblyInfo(AssemblyInstance main, List<AssemblyInstance> asseembliesWithSameTypeAsMain)
        {

            try
            {
                var info = main.Get();

                if (info != null)
                {
                    foreach (var assembly in asseembliesWithSameTypeAsMain)
                    {
                        FrameAssemblyChangeTypeUtils.SetAssemblyInfo(info, assembly);
                    }
                }
            }
            catch
            { }
        }
    }
}
