/*
 * Creates red materials and finds the material an element uses, trying the structural material
 * first and then the first material id that resolves. Lookups go through CollectorUtils.GetElement
 * and swallow exceptions, returning null. IsMaterialsEqual compares by id and then by name.
 */
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.MaterialUtils
{
    public static class MaterialUtils
    {
        /// <summary>
        /// creates a new material colored red
        /// </summary>
        /// <param name="name"></param>
        public static Material CreateMaterial(Document doc, string name)
        {
            // Any exception returns what result holds: null if Material.Create fails, for example
            // on a name already in use, or the fetched material with whichever colors were set
            // before the failure.
            Material result = null;

            try
            {
                ElementId materialIdVoid = Material.Create(doc, name);
                result = CollectorUtils.GetElement(doc, materialIdVoid) as Material;

                if (result != null)
                {
                    // One red value is used for the base color and both background pattern colors,
                    // so the material reads as red in shaded, cut and surface views.
                    Color matColorRed = new Color(255, 0, 0);
                    result.Color = matColorRed;
                    // These setters change the document, so the caller needs an open transaction.
                    result.SetCutPatternColor(matColorRed);
                    result.SetSurfacePatternColor(matColorRed);
                }
            }
            catch
            {
            }

            return result;
        }


        #region Getting Material from Familyinstance (beam )

        /// <summary>
        /// gets structural material. this property works only if AnalyticalMode is set.
        /// </summary>
        /// <param name="beam"></param>
        /// <returns></returns>
        public static Material GetStructuralMaterial(FamilyInstance beam)
        {
            // A null beam or null StructuralMaterialId skips the lookup; a failed lookup also
            // returns null.
            Material result = null;
            if (beam != null && beam.StructuralMaterialId != null)
            {
                try
                {
                    result = CollectorUtils.GetElement(beam.Document, beam.StructuralMaterialId) as Material;
                }
                catch
                {
                }
            }

            return result;
        }

        public static Material GetFirstMaterialOfElement(Element element)
        {
            if (element != null)
            {
                try
                {
                    // GetMaterialIds(false) returns non-paint material ids; the first id that
                    // resolves to a Material is returned, and an element with none gives null.
                    var result = element.GetMaterialIds(false);

                    if (result != null)
                    {
                        foreach (var materialId in result)
                        {
                            Material tryGetMaterial = CollectorUtils.GetElement(element.Document, materialId) as Material;
                            if (tryGetMaterial != null)
                                return tryGetMaterial;
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        public static Material GetStructuralOrFirstElementMaterial(FamilyInstance element)
        {
            // Falls back to the element's own materials only when no structural material resolves.
            Material result = GetStructuralMaterial(element);

            if (result == null)
            {
                result = GetFirstMaterialOfElement(element);
            }

            return result;
        }

        #endregion 

        public static bool IsMaterialsEqual(this Material material1, Material material2)
        {
            // Two nulls count as equal; otherwise equality holds on the same id or, failing that,
            // the same name, so two distinct materials both named "Concrete" compare equal.
            if (material1 == null && material2 == null) return true;
            else if (material1 == null || material2 == null) return false;
            else if (material1.Id == material2.Id) return true;
            else if (material1.Name == material2.Name) return true;
            else return false;
        }
    }
}
