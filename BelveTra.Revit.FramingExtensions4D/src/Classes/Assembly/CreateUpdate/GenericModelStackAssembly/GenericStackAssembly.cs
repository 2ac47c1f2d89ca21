using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.GenericModelStackAssembly
{
	/// <summary>
	/// Framing for Revit to make frame host panels using an assembly
	/// </summary>
	public class GenericStackAssembly
	{
		/// <summary>
		/// Same filter used for picking, so conversion accepts exactly what selection accepts.
		/// </summary>
		private ISelectionFilter _genericAssemblyFilter;

		public GenericStackAssembly()
		{
			_genericAssemblyFilter = new GenericStackAssemblySelectionFilter();
		}

		/// <summary>
		/// Returns a new filter instance on each call rather than the stored one.
		/// </summary>
		public ISelectionFilter GetFilter()
		{
			return new GenericStackAssemblySelectionFilter();
		}

		/// <summary>
		/// Make <see cref="MultiHostAssemblyInstanceInfo"/> from assembly instance
		/// </summary>
		/// <param name="assemblyInstance"></param>
		/// <returns><see cref="MultiHostAssemblyInstanceInfo"/> if selected element is a generic model <see cref="AssemblyInstance"/> and contains a 'framing assembly' family instance.</returns>
		public MultiHostAssemblyInstanceInfo MakeFramingAssemblyFromGenericAssembly(
				AssemblyInstance assemblyInstance)
		{
			// Elements the filter rejects give null, so callers must check the result.
			if (_genericAssemblyFilter.AllowElement(assemblyInstance))
			{
				// The info starts with no walls or frames; only the assembly itself is carried
				// over.
				return new MultiHostAssemblyInstanceInfo(assemblyInstance, new List<WallAndFrames>());
			}

			return null;
		}
	}
}
