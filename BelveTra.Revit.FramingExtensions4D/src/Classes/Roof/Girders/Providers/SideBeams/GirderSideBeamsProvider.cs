/*
 * Collects the two side beams for a new girder from the user. The current selection is used when
 * exactly two of its elements pass the filter; otherwise the user is prompted. Each chosen beam is
 * expanded by InlineBeamsProvider into the From and To runs. The class also builds the static
 * element filters shared with the update and inline providers. The main filter requires the tool's
 * structural material, a sloped location curve, and either a hip, valley or common rafter family
 * name prefix or a matching type "Usage" value. Null is returned when two beams are not obtained
 * or an exception occurs.
 */
using BelveTra.Geometry;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.SelectionFilters;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.RafterBeamTypes;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams
{
    public class GirderSideBeamsProvider : IProvider<GirderSideBeams>
    {
        private DocumentContainer _docH;
        private IValueProvider<Element, List<Element>> _inlineBeamsProvider;

        public GirderSideBeamsProvider(DocumentContainer docH)
        {
            _docH = docH;
            _inlineBeamsProvider = new InlineBeamsProvider(docH);
        }

        public GirderSideBeams Provide()
        {
            try
            {
                SelectionFilterWithIFilter SelectionFilter = new SelectionFilterWithIFilter(ConstructSelectionFilter(_docH));

                // The null-conditional count check below also routes a null selection result to
                // the prompt.
                List<Element> rfs = SelectionUtils.GetElementsFromSelection(_docH.UiDoc, SelectionFilter);

                if (rfs?.Count != 2)
                {
                    // The prompt reuses the same filter and asks for Hip, Valley or Common beams;
                    // its default text is the fallback when no localized string is found.
                    rfs = SelectionUtils.PromptUserToSelectInModelMultiEscape(
                          _docH.UiDoc
                        , ObjectType.Element
                        , SelectionFilter
                        , Ac.Mui.Localization.GetString("messageSelectTwoBeamsForGirder", "Select two Hip/Valley/Common beams to instert Girder.")
                        , false
                        , 2
                        , false);
                }

                // A cancelled prompt or any count other than two yields null.
                if (rfs?.Count == 2)
                {
                    // The first chosen element becomes the From side; FromToBeamCorectionProvider
                    // can later swap the pair against a plane datum.
                    List<Element> fromBeams = _inlineBeamsProvider.Provide(rfs[0]);
                    List<Element> toBeams = _inlineBeamsProvider.Provide(rfs[1]);

                    return new GirderSideBeams()
                    {
                        FromBeam = new GirderSideBeam() { Beams = fromBeams },
                        ToBeam = new GirderSideBeam() { Beams = toBeams }
                    };
                }

            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// The resulting tree is AND(material filter, sloped-ends predicate, OR(family name prefix,
        /// Usage value)). Example: a wood beam of the hip family whose ends are at equal Z fails
        /// the slope test and is rejected.
        /// </summary>
        public static IFilter<Element> ConstructSelectionFilter(DocumentContainer docH)
        {
            RafterTypesFamilyNames conf = new RafterTypesFamilyNamesProvider().Provide(docH.DisplayUnitSystem);
            ElementNameStartWithFilter efamily = new ElementNameStartWithFilter(new List<string>()
            {
                conf.FAMILY_HIP_BEAM
                ,conf.FAMILY_VALLEY_BEAM
                ,conf.FAMILY_COMMON_RAFTER
            });
            // The prefix test is applied through ElementAsFamilyProvider rather than directly to
            // the element passed in.
            efamily.ElementCaster = new ElementAsFamilyProvider();

            // The "Usage" value is read as a string from the element's type parameter and must
            // equal one of the listed values exactly.
            IFilter<Element> usageParamfilter = new ParameterMultiValueFilter()
            {
                Criteria = new List<string>()
                {
                    "Joist"
                    , "Hip Rafter"
                    , "Valley Rafter"
                    , "Stud"
                    , "Stud-Joist"
                },
                CriteriaComparer = new IsStringEqual<Element, Parameter>(),
                ValueProvider = new StringByParamValueProvider(
                new ParameterByTypeParameterNameProvider("Usage")
                )
                ,
                CriteriaValueConverterToApi = new EmptyValueConverter(),
            };

            ICompositionFilter<Element> compositeFilter = new CompositeElementOrFilter<Element>();
            compositeFilter.Filters.Add(efamily);
            compositeFilter.Filters.Add(usageParamfilter);

            ICompositionFilter<Element> compositeFilter1 = new CompositeElementAndFilter<Element>();
            compositeFilter1.Filters.Add(GetStrMaterialFilter());
            compositeFilter1.Filters.Add(new ElementPredicateFilter(CheckIfElementsEndPointsZDiffer));
            compositeFilter1.Filters.Add(compositeFilter);

            return compositeFilter1;
        }


        /// <summary>
        /// IsNonEmptyBeam is built for steel when GLOBAL_STATE reports the steel tool, and for wood
        /// otherwise.
        /// </summary>
        public static IFilter<Element> GetStrMaterialFilter()
        {
            IsNonEmptyBeam material_filter = new IsNonEmptyBeam(StructuralMaterialType.Wood);
            if (GLOBAL_STATE.IsSteelTool())
            {
                material_filter = new IsNonEmptyBeam(StructuralMaterialType.Steel);
            }

            return material_filter;
        }

        /// <summary>
        /// This is the same family-or-Usage logic narrowed to common rafters and the "Joist" usage,
        /// with no material or slope condition added.
        /// </summary>
        public static IFilter<Element> ConstructCommonRafterFilter(DocumentContainer docH)
        {
            RafterTypesFamilyNames conf = new RafterTypesFamilyNamesProvider().Provide(docH.DisplayUnitSystem);
            ElementNameStartWithFilter efamily = new ElementNameStartWithFilter(new List<string>()
            {
                conf.FAMILY_COMMON_RAFTER
            });
            efamily.ElementCaster = new ElementAsFamilyProvider();

            IFilter<Element> usageParamfilter = new ParameterMultiValueFilter()
            {
                Criteria = new List<string>()
                {
                    "Joist"
                },
                CriteriaComparer = new IsStringEqual<Element, Parameter>(),
                ValueProvider = new StringByParamValueProvider(
                new ParameterByTypeParameterNameProvider("Usage")
                )
                ,
                CriteriaValueConverterToApi = new EmptyValueConverter(),
            };

            ICompositionFilter<Element> compositeFilter = new CompositeElementOrFilter<Element>();
            compositeFilter.Filters.Add(efamily);
            compositeFilter.Filters.Add(usageParamfilter);

            return compositeFilter;
        }

        /// <summary>
        /// Returns true only when the location curve's two end Z values differ by more than
        /// IsDoublesEqual tolerates; for example, ends at Z 3.0 and 5.2 pass. Horizontal beams,
        /// elements without a location curve and any exception all give false.
        /// </summary>
        private static bool CheckIfElementsEndPointsZDiffer(Element obj)
        {
            try
            {
                Curve c = LocationUtils.GetLocationCurveCurve(obj);
                if (c != null)
                {
                    XYZ p1 = CurveUtils.GetEndPoint(c, 0);
                    XYZ p2 = CurveUtils.GetEndPoint(c, 1);
                    return !DoubleUtilities.IsDoublesEqual(p1.Z, p2.Z);
                }
            }
            catch
            {

            }
            return false;
        }
    }
}
