/*
 * Holds a main assembly instance together with the list of instances of its type. Every
 * constructor that takes arguments stores them through Init.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly
{
    public class MainAssemblyBase
    {
        AssemblyInstance _mainAssemblie;
        protected List<AssemblyInstance> _allAssembliesOfMainType;

        public MainAssemblyBase()
        { }

        public MainAssemblyBase(AssemblyInstance mainAssembly)
        {
            // The list is fetched by GetAllAssemblyInstancesOfSameType, with the given instance
            // passed in as the main.
            Init(mainAssembly, Manager.FramingAssemblyManagerUtils.GetAllAssemblyInstancesOfSameType(mainAssembly));
        }

        public MainAssemblyBase(AssemblyInstance mainAssemblie, List<AssemblyInstance> allAssembliesOfSameType)
        {
            Init(mainAssemblie, allAssembliesOfSameType);
        }

        public AssemblyInstance MainAssemblie { get => _mainAssemblie; set => _mainAssemblie = value; }
        public List<AssemblyInstance> AllAssembliesOfMainType { get => _allAssembliesOfMainType; set => _allAssembliesOfMainType = value; }

        /// <summary>
        /// Stores both references as given and does not check them for null or for the main being
        /// in the list.
        /// </summary>
        protected void Init(AssemblyInstance mainAssemblie, List<AssemblyInstance> allAssembliesOfSameType)
        {
            _mainAssemblie = mainAssemblie;
            _allAssembliesOfMainType = allAssembliesOfSameType;
        }
    }
}
