/*
 * Changes a copy's type in place and, once all copies are changed, moves each non-main copy by the
 * main's shift. That shift is taken in the main's own axes and re-applied in the copy's axes.
 * SetMainAssemblyDelta has to be called before PostChangeType so the delta is set; PreChangeType
 * does nothing.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange
{
    public class AssemblyTypeChanger : IAssemlyChangeType
    {
        private readonly AssemblyInstance _mainAssemblie;
        private XYZ _deltaOfMainAssemblie;

        public AssemblyTypeChanger(AssemblyInstance mainAssemblie)
        {
            _mainAssemblie = mainAssemblie;
        }


        public void PreChangeType(AssemblyInstance assemblie)
        {

        }

        public AssemblyInstance ChangeType(AssemblyInstance assemblie, ElementId mainAssemblieType)
        {
            assemblie.ChangeTypeId(mainAssemblieType);


            return assemblie;
        }

        public void PostChangeType(List<AssemblyInstance> asseembliesWithSameTypeAsMain)
        {
            try
            {


                foreach (var assemblie in asseembliesWithSameTypeAsMain)
                {
                    if (assemblie.Id != _mainAssemblie.Id)
                    {

                        // Copies stay where they are when the delta is almost zero.
                        if (!this._deltaOfMainAssemblie.IsAlmostEqualTo(XYZ.Zero))
                        {
                            var transformOfAssemnlie = assemblie.GetTransform();
                            // The world delta is taken back into the main's frame and then mapped
                            // into world coordinates through the copy's frame, keeping only the direction.
                            var cutVectorTransformed = transformOfAssemnlie.OfVector(_mainAssemblie.GetTransform().Inverse.OfVector(this._deltaOfMainAssemblie));


                            ElementTransformUtils.MoveElement(assemblie.Document, assemblie.Id, cutVectorTransformed);

                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The delta is read as a vector in the main's local axes; subtracting the transformed
        /// origin leaves only the rotation, e.g. a main turned 90° about Z maps (1,0,0) to (0,1,0)
        /// in world space.
        /// </summary>
        public void SetMainAssemblyDelta(XYZ delta)
        {
            var transofrmOfMain = _mainAssemblie.GetTransform();
            this._deltaOfMainAssemblie = (_mainAssemblie.GetTransform().OfPoint(delta) - transofrmOfMain.OfPoint(XYZ.Zero));
        }
    }
}
