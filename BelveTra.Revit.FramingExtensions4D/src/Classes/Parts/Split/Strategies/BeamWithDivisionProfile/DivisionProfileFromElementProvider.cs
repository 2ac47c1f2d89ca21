/*
 * Reads an element's division-profile settings into a DivisionProfileData. The on/off switch comes
 * from the element's type, the profile id comes from a type parameter, and the across-flip comes
 * from the instance or the type. For a family instance whose profile id points into its family
 * document, the id is remapped to a matching type in the element's own document.
 */
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.BeamWithDivisionProfile
{
    public class DivisionProfileFromElementProvider : IValueProvider<Element, DivisionProfileData>
    {
        public DivisionProfileData Provide(Element element) => this.Get(element);

        private DivisionProfileData Get(Element element)
        {
            var result = new DivisionProfileData
            {
                ApplyDivisionProfile = element.GetObjectTypeAsElement().GetParameterValueAsBooleanNotNullable("Division Profile"),
                DivisionProfile = element.GetTypeParameterValueAsElementId("Division Profile Type")
            };

            result.FlipAcross = element.GetParameterValueAsBooleanNotNullableInstanceOrType("Division Profile Flip");

            // Check if it's not nested, if it is get the main document's
            // element, with the correct id.
            this.FixNestedElementDivisionProfile(result, element);

            return result;
        }

        private void FixNestedElementDivisionProfile(DivisionProfileData result, Element element)
        {
            // Skipped when no profile id was found or the element is not a family instance, so the
            // id stays as it was read.
            if (result.DivisionProfile != ElementId.InvalidElementId && element is FamilyInstance familyInstance)
            {
                if ((CollectorUtils.GetElement(familyInstance.Symbol.Family.Document, result.DivisionProfile) is NestedFamilyTypeReference nestedDivisionProfile))
                {
                    // Matches by both type name and family name among the division-category types
                    // of the element's document.
                    var found =
                        element.Document.GetElementTypesOfCategory(BuiltInCategory.OST_Divisions).
                            Cast<FamilySymbol>().
                            Where(x => x.Name == nestedDivisionProfile.TypeName && x.FamilyName == nestedDivisionProfile.FamilyName).
                            ToList();

                    var matched = found.FirstOrDefault();

                    // With several matches the first is used; with none, the id still refers to
                    // the family document.
                    if (matched != null)
                    {
                        result.DivisionProfile = matched.Id;
                    }
                }
            }
        }
    }
}
