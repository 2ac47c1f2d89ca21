using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager
{
    /// <summary>
    /// A main assembly and its copies, with the main assembly's type name and location as they
    /// were when the manager was made; MainAssemblyChanged brings the copies in step with it.
    /// </summary>
    public abstract class MainAssemblyManagerBase
    {
        protected MainAssemblyAndCopies _mainAssemblyAndCopies;
        protected string _mainAssemblyTypeName;
        protected AssemblyInstanceLocationState _mainAssemblieLocationStateBefore;

        protected MainAssemblyManagerBase(MainAssemblyAndCopies main)
        {
            _mainAssemblyAndCopies = main;
            if (main?.MainAssemblie != null)
            {
                _mainAssemblyTypeName = main.MainAssemblie.AssemblyTypeName;
                _mainAssemblieLocationStateBefore = new AssemblyInstanceLocationState(main.MainAssemblie);
            }
        }

        public abstract void MainAssemblyChanged();

        public virtual AssemblyInstance GetMainAssemblie()
        {
            return _mainAssemblyAndCopies?.MainAssemblie;
        }
    }
}
