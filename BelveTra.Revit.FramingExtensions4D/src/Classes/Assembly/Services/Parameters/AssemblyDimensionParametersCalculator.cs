/*
 * Measures an assembly along its own axes and writes depth, width, length, height, volume and area
 * parameters to the assembly and its frame hosts. Members that pass the caller's predicate are
 * gathered, and doors, gravity points and frame hosts are removed. The geometry points of the
 * remaining members are then measured along the normal, bottom-to-top and left-to-right vectors of
 * the assembly transform. Floor/roof mode swaps which axis counts as length and which as depth,
 * and an optional area calculator overrides the computed area. The same values are then copied to
 * the frame hosts, taken from the members or, if none are found there, from the assembly's frame
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Parameters
{
    public class AssemblyDimensionParametersCalculator
    {
        public AssemblyDimensionParametersCalculator()
        {
        }

        public void CalculateAssemblyDimensionParameters(AssemblyInstance assemblyInstance,
            IAssemblyAreaCalculator assemblyAreaCalculator, Predicate<Element> validToDimensionPredicate)
        {
            if (assemblyInstance != null)
            {
                var validMembers = GetValidMembers(assemblyInstance, validToDimensionPredicate);

                // Hosts are found before doors and gravity points are removed, so they come from
                // all valid members.
                var frameHosts = FrameAssemblyUtils.GetFrameHostFromMembers(validMembers)
                    .Cast<Element>()
                    .ToList();

                validMembers.RemoveAll(x => x.IsElementOfCategory(BuiltInCategory.OST_Doors));
                validMembers.RemoveAll(GravityPointManager.IsElementPelreLiaGravityPoint);

                if (frameHosts.Any())
                {
                    // Hosts are removed by Id, so only the remaining members' geometry sets the
                    // dimensions.
                    validMembers.RemoveAll(x => frameHosts.Any(y => y.Id == x.Id));
                }

                var assemblyPoints = validMembers.GetAllPointsInGeometry();
                // All measurements use the assembly's own transform, so they follow the assembly's
                // rotation and not the model axes.
                var assemblyFrameVectors = FrameVectorBase.FromTransform(assemblyInstance.GetTransform());

                var depth = PointUtils.GetDimensionInVector(assemblyPoints, assemblyFrameVectors.Normal);
                var height = PointUtils.GetDimensionInVector(assemblyPoints, assemblyFrameVectors.BottomToTop);
                var length = PointUtils.GetDimensionInVector(assemblyPoints, assemblyFrameVectors.LeftToRight);

                // Example with extents of 4 along LeftToRight, 3 along BottomToTop and 0.5 along
                // Normal: by default length is 4, height 3, depth 0.5 and area 12. In floor/roof
                // mode length becomes 0.5 and depth 4, height stays 3, and area is 0.5 × 4 = 2.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    length = PointUtils.GetDimensionInVector(assemblyPoints, assemblyFrameVectors.Normal);
                    height = PointUtils.GetDimensionInVector(assemblyPoints, assemblyFrameVectors.BottomToTop);
                    depth = PointUtils.GetDimensionInVector(assemblyPoints, assemblyFrameVectors.LeftToRight);
                }

                // Dimensions are written now; the area is written by SetArea below once its final
                // value is known.
                SetDimensions(assemblyInstance, depth, length, height);
                var area = length * height;
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    area = length * depth;
                }

                // When a calculator is given, its result replaces the box area completely, while
                // volume stays length × height × depth.
                if (assemblyAreaCalculator != null)
                {
                    area = assemblyAreaCalculator.Calculate(assemblyInstance);
                }

                SetArea(assemblyInstance, area);

                // Used only when no member is a frame host: first the assembly's Frame data, then
                // its FramedPart data, each giving its DirectFrameHost. These hosts receive the
                // values but played no part in the measurement.
                if (!frameHosts.Any())
                {
                    frameHosts = BelveTra.Revit.FramingExtensions4D.Classes.Selection.ExtractFrameRelatedDataFromElement
                        .GetFrameHostFromAssemblie(assemblyInstance,
                            FrameAssemblyType.Frame)
                        .Select(x => x.DirectFrameHost)
                        .ToList();

                    if (!frameHosts.Any())
                    {
                        frameHosts = BelveTra.Revit.FramingExtensions4D.Classes.Selection.ExtractFrameRelatedDataFromElement
                            .GetFrameHostFromAssemblie(assemblyInstance,
                                FrameAssemblyType.FramedPart)
                            .Select(x => x.DirectFrameHost)
                            .ToList();
                    }
                }

                if (frameHosts.Any())
                {
                    // Each host gets exactly the assembly's values, not measurements of its own.
                    frameHosts.ForEach(frameHost =>
                    {
                        SetDimensions(frameHost, depth, length, height);
                        SetArea(frameHost, area);
                    });
                }
            }
        }

        /// <summary>
        /// Applies the predicate to every assembly element and returns a new list, which the caller
        /// then trims in place.
        /// </summary>
        public static List<Element> GetValidMembers(AssemblyInstance assemblyInstance,
            Predicate<Element> validToDimensionPredicate)
        {
            var allMembers = assemblyInstance.GetAllAssemblyElements();
            var validMembers = allMembers.Where(x => validToDimensionPredicate.Invoke(x)).ToList();
            return validMembers;
        }

        /// <summary>
        /// Assembly Depth and Assembly Width are both set from depth. Volume is the product of the
        /// three measures, for example 4 × 3 × 0.5 = 6.
        /// </summary>
        public static void SetDimensions(Element element, double depth, double length, double height)
        {
            FramingParameterUtils.SetParameterValue(element, "Assembly Depth", depth);
            FramingParameterUtils.SetParameterValue(element, "Assembly Width", depth);
            FramingParameterUtils.SetParameterValue(element, "Assembly Length", length);
            FramingParameterUtils.SetParameterValue(element, "Assembly Height", height);
            FramingParameterUtils.SetParameterValue(element, "Assembly Volume", length * height * depth);
        }

        public static void SetArea(Element element, double area)
        {
            FramingParameterUtils.SetParameterValue(element, "Assembly Area", area);
        }
    }
}
