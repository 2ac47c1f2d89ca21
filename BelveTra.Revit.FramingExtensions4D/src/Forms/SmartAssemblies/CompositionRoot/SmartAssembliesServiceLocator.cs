/*
 * Supplies the selection filters used when picking assemblies, with one static factory method for
 * creating and one for updating SmartAssemblies; each call builds new filter instances.
 */
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.ExternalAssemblyToSmartAssembly.Filter;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;

using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.CompositionRoot;

public class SmartAssembliesServiceLocator
{
    /// <summary>
    /// Creating accepts existing SmartAssemblies as well as plain assemblies, but updating accepts
    /// SmartAssemblies only.
    /// </summary>
    public static ISelectionFilter GetCreateAssembliesSelectionFilter()
    {
        // An element passes if either filter accepts it.
        return new LogicalOrSelectionFilter(
            new FramingAssemblySelectionFilter(false),
            new NotZaltezaAssemblySelectionFilter());
    }

    public static ISelectionFilter GetUpdateAssembliesSelectionFilter()
    {
        // Unlike the create filter, this passes true and adds no plain-assembly alternative.
        return new FramingAssemblySelectionFilter(true);
    }
}
