/*
 * Builds the element list that goes into a Revit assembly from a set of picked main elements.
 * GetAssemblyElementsForCreateUpdateAssembly expands the picks to their super components and hands
 * them to GetAllElementsForAssemblyFromElements. That method descends to the lowest-level
 * subcomponents, adds hosted elements and rebar, and drops elements already in another assembly.
 * The caller then adjusts the result for trusses, curtain walls, framing and an exclusion
 * parameter. IsElementAllowedForGravityPointCalculation is a separate check that rejects elements
 * flagged by either of two boolean parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils.SmartAssemblySpecific
{
    public static class SmartAssemblyUtils
    {
        /// <summary>
        /// Extension on the picked elements. Both branches end in Distinct, which keeps the first
        /// occurrence of each element, so in the non-truss branch the main elements inserted at the
        /// front keep their place. If anything throws, the list gathered so far is returned,
        /// possibly not yet filtered or de-duplicated.
        /// </summary>
        public static List<Element> GetAssemblyElementsForCreateUpdateAssembly(this List<Element> mainElements, bool isT4rConfiguration,
            bool includeOpeningsToAssemblie, ElementId currentAssemblieId = null, bool removeElementsAlreadyInAssemblie = true)
        {
            List<Element> elements = new List<Element>();

            try
            {
                List<Element> superComponents = mainElements.GetSuperComponents();
                elements = GetAllElementsForAssemblyFromElements(
                    superComponents, skipWindowsDoors: !includeOpeningsToAssemblie, removeElementsAlreadyInAssemblie: removeElementsAlreadyInAssemblie, currentAssemblieId: currentAssemblieId);
                // When any picked element is a truss, every truss is removed from the result and
                // the main elements are not inserted, so the truss itself stays out. The
                // curtain-wall, framing and exclusion steps below run only in the other branch.
                if (mainElements.Any(mainElement => CategoryUtils.IsElementOfCategory(
                                                        mainElement, BuiltInCategory.OST_StructuralTruss)))
                    elements.RemoveAll(x => CategoryUtils.IsElementOfCategory(x, BuiltInCategory.OST_StructuralTruss));
                else
                {
                    elements.InsertRange(0, mainElements);

                    elements.RemoveAll(x =>
                        CategoryUtils.IsElementOfCategory(x, BuiltInCategory.OST_Walls) && (x as Wall)?.WallType?.Kind ==
                        WallKind.Curtain);


                    foreach (Element mainElement in mainElements)
                    {
                        // Framing is pulled in only for walls and only under the T4r
                        // configuration. Each wall is wrapped in a FramingHost so its frame
                        // elements are collected as the framing assembly would hold them.
                        if (CategoryUtils.IsElementOfCategory(mainElement, BuiltInCategory.OST_Walls) && isT4rConfiguration)
                        {
                            List<Element> frameElements = FrameAssemblyUtilities
                                .GetAllFrameElementsAsInFramingAssembly(new FramingHost(mainElement), true, true);
                            elements.AddRange(frameElements);
                        }
                    }

                    // Runs after the framing is added, so frame elements with the exclusion
                    // parameter set are dropped as well as main elements.
                    elements.RemoveAll(element => ParameterUtilsAc.GetParameterValueAsBooleanNotNullableInstanceOrType(element, GLOBAL_PARAMETERS.EXCLUDE_FROM_ASSEMBLY_IF_PARAMETER_TRUE));
                }

                elements = elements.Distinct().ToList();
            }
            catch
            {
                // ignored
            }
            return elements;
        }


        public static List<Element> GetAllElementsForAssemblyFromElements(List<Element> superComponents, bool skipParts = false,
            bool removeElementsAlreadyInAssemblie = true, bool skipWindowsDoors = true, ElementId currentAssemblieId = null)
        {
            // Collected outside the try, so a failure here reaches the caller instead of yielding
            // a partial list.
            List<Element> allLowestLevelSubcomonents =
                superComponents.GetAllLowestLevelSubcomonents();
            List<Element> allElementsForAssembly =
                new List<Element>(allLowestLevelSubcomonents);

            try
            {
                //Get Hosted elements
                foreach (Element lowestLevelSubcomonent in allLowestLevelSubcomonents)
                {
                    allElementsForAssembly.AddRange(lowestLevelSubcomonent.GetHostedElements(x => x.GetHostElement(), skipParts, skipWindowsDoors));
                }

                //Add Rebar inside Area to Assemblie
                allElementsForAssembly.GetRebarsFromPathAndArea();

                // Example: with currentAssemblieId 123, an element in assembly 123 or in no
                // assembly is kept, and one in assembly 456 is removed. With no current id, any
                // element already in some assembly is removed.
                if (removeElementsAlreadyInAssemblie)
                {
                    if (currentAssemblieId != null)
                    {
                        allElementsForAssembly.RemoveAll(x =>
                       x.AssemblyInstanceId != ElementId.InvalidElementId &&
                       x.AssemblyInstanceId != currentAssemblieId);
                    }
                    else
                    {
                        allElementsForAssembly.RemoveAll(x =>
                            (x.AssemblyInstanceId != ElementId.InvalidElementId));
                    }
                }
            }
            catch
            {
            }

            return allElementsForAssembly;
        }


        /// <summary>
        /// Returns false when the build-in-place parameter or the "Exclude from GP" parameter reads
        /// true on the instance or its type, and true otherwise.
        /// </summary>
        public static bool IsElementAllowedForGravityPointCalculation(Element element)
        {
            if (ParameterUtilsAc.GetParameterValueInstaceOrTypeBooleanNotNulable(element, GLOBAL_PARAMETERS.BUILD_IN_PLACE))
                return false;
            if (ParameterUtilsAc.GetParameterValueInstaceOrTypeBooleanNotNulable(element, "Exclude from GP"))
                return false;
            return true;
        }
    }
}
