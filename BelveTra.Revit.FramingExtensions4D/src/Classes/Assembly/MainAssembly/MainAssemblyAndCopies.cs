/*
 * Pairs an input assembly instance with a main instance chosen from the instances of the same
 * type. The choice and the list are stored through MainAssemblyBase.Init.
 */
using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly
{
    public class MainAssemblyAndCopies : MainAssemblyBase
    {
        private readonly AssemblyInstance _inputAssemblie;

        /// <summary>
        /// If the callback is null, the virtual GetMainAssemblie is used. If the chosen main is
        /// null, the input itself becomes the main, so a constructed object always ends up with a
        /// non-null main when the input is non-null.
        /// </summary>
        public MainAssemblyAndCopies(AssemblyInstance inputAssembly, Func<List<AssemblyInstance>, AssemblyInstance> getMainAssemblie)
        {
            if (getMainAssemblie == null)
                getMainAssemblie = GetMainAssemblie;

            _inputAssemblie = inputAssembly;
            var allAssembliInstancesOfSameType = Manager.FramingAssemblyManagerUtils.GetAllAssemblyInstancesOfSameType(_inputAssemblie);
            var mainAssemblie = getMainAssemblie(allAssembliInstancesOfSameType);
            if (mainAssemblie == null)
                mainAssemblie = inputAssembly;

            Init(mainAssemblie, allAssembliInstancesOfSameType);
        }

        /// <summary>
        /// No lookup happens here: the input is the main and the given list is stored as it is.
        /// </summary>
        public MainAssemblyAndCopies(AssemblyInstance inputAssembly, List<AssemblyInstance> assembliesOfSameType)
        {
            _inputAssemblie = inputAssembly;
            Init(inputAssembly, assembliesOfSameType);
        }

        public virtual AssemblyInstance GetMainAssemblie(List<AssemblyInstance> assembliesOfSameType)
        {
            return Manager.FramingAssemblyManagerUtils.GetMainAssemblie(assembliesOfSameType);
        }

        /// <summary>
        /// True only when a main instance has been set.
        /// </summary>
        public bool IsValid()
        {
            return MainAssemblie != null;
        }
    }
}
