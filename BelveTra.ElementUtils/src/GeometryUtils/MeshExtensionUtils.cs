/*
 * Gathers the meshes in an element's geometry, each paired with the transform that places it, and
 * can also walk nested family subcomponents. The two-argument overload reads one element's
 * geometry. The recursive overload calls it for the element, then calls itself for each
 * subcomponent, appending everything to one list. Options passed in go down unchanged to every
 * level; when none are given, each element builds its own.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public static class MeshExtensionUtils
    {
        /// <summary>
        /// Collects this element's meshes, then, when recursive, those of every nested
        /// subcomponent, depth first.
        /// </summary>
        public static List<Tuple<Transform, Mesh>> GetMeshAndTransforms(Element element, bool recursive, Options opt = null)
        {
            // The element's own meshes are added first, so in the result a parent's meshes come
            // before those of its subcomponents.
            var meshesAndTransform = GetMeshAndTransforms(element, opt);

            if (recursive)
            {
                if (element is FamilyInstance nestedFi)
                {
                    var subcomponents = SubComponentsUtils.GetSubComponents(nestedFi);
                    // Elements that are not family instances, or that have no subcomponent list,
                    // end the walk here even when recursive is true.
                    if (subcomponents != null)
                    {
                        foreach (var subcomponent in subcomponents)
                        {
                            // recursive is always true on this path, so every depth of nesting is
                            // visited.
                            meshesAndTransform.AddRange(GetMeshAndTransforms(subcomponent, recursive, opt));
                        }
                    }
                }
            }

            return meshesAndTransform;
        }

        public static List<Tuple<Transform, Mesh>> GetMeshAndTransforms(Element element, Options opt = null)
        {
            // A null element or an element with no geometry gives an empty list rather than null.
            var meshesAndTransform = new List<Tuple<Transform, Mesh>>();

            if (element != null)
            {
                // Without given options, fine detail with references is used.
                if (opt == null)
                {
                    opt = element.Document.Application.Create.NewGeometryOptions();
                    opt.ComputeReferences = true;
                    opt.DetailLevel = ViewDetailLevel.Fine;
                }

                var revitGeomObjects = element.get_Geometry(opt);

                {
                    if (revitGeomObjects != null)
                    {
                        foreach (var item in revitGeomObjects)
                        {
                            // Meshes directly in the geometry get the identity transform; meshes
                            // inside a geometry instance keep that instance's transform, only one
                            // level deep.
                            if (item is Mesh)
                            {
                                meshesAndTransform.Add(new Tuple<Transform, Mesh>(Transform.Identity,
                                    item as Mesh));
                            }

                            if (item is GeometryInstance)
                            {
                                var gi = (GeometryInstance)item;
                                // Symbol geometry is in the family's own coordinates, which is why
                                // gi.Transform is stored with each of its meshes to place them in
                                // the model.
                                var ge = gi.GetSymbolGeometry();

                                if (ge != null)
                                {
                                    // Only meshes are taken here; solids, curves and any geometry
                                    // instances nested inside the symbol are ignored.
                                    foreach (var symbolObject in ge)
                                    {
                                        if (symbolObject is Mesh)
                                        {
                                            var mesh = (Mesh)symbolObject;
                                            meshesAndTransform.Add(new Tuple<Transform, Mesh>(gi.Transform, mesh));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return meshesAndTransform;
        }
    }
}
