/*
 * Adds two extension methods on Revit's Part that forward to PartUtilities static helpers,
 * swapping argument order for the front-face lookup.
 */
namespace BelveTra.ElementUtils.PartUtilities
{
    using Autodesk.Revit.DB;

    public static class PartExtensionMethods
    {
        public static Element GetPartHost(this Part part)
        {
            return PartUtilities.GetPartsHost(part);
        }

        public static Face GetPartFrontFace(this Part part, XYZ normal)
        {
            return PartUtilities.GetPartFrontFace(normal, part);
        }
    }
}
