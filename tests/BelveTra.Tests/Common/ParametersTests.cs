/*
 * Checks the parameter providers, value providers and the parameter value filter against one wall
 * and its type. The constructor builds them fresh for every test, because xUnit creates a new
 * instance per test. The wall holds Mark, a shared Fire rating and Category; its type holds Type
 * Name and Width, so providers that read the type must follow TypeId. Lookups are checked by
 * identity with Assert.Same. Values are read and written through the string and double providers,
 * and filters compare a read value with a text criterion.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.DoubleComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers;
using BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using Xunit;

namespace BelveTra.Tests.Common
{
    public class ParametersTests
    {
        /// <summary>
        /// Fields are set per test instance, so a test that writes a value, such as setting Mark to
        /// W2, cannot affect other tests.
        /// </summary>
        private readonly Document _doc = new Document();
        private readonly Element _wall;
        private readonly Parameter _mark, _fire, _typeName, _width;

        public ParametersTests()
        {
            // The type is created first so that its Id can be given to the wall.
            var type = new ElementType(_doc) { Name = "W-200" };
            _typeName = type.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME, "Type Name", StorageType.String, "W-200"));
            _width = type.AddParameter(new Parameter("Width", StorageType.Double, 0.2));
            _wall = new Element(_doc) { TypeId = type.Id, Category = Category.GetCategory(_doc, BuiltInCategory.OST_Walls) };
            _mark = _wall.AddParameter(new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, "W1"));
            // Because it has a GUID, this is the parameter the shared-or-not lookup finds when
            // asked for shared ones.
            _fire = _wall.AddParameter(new Parameter("Fire rating", StorageType.String, "EI30") { GUID = Guid.NewGuid() });
            // Category is stored as an ElementId whose value is the Walls category number.
            _wall.AddParameter(new Parameter(BuiltInParameter.ELEM_CATEGORY_PARAM, "Category", StorageType.ElementId, new ElementId((int)BuiltInCategory.OST_Walls)));
        }

        [Fact]
        public void ParameterIsFoundByBuiltInAndByNameOnInstanceAndType()
        {
            Assert.Same(_mark, new ParameterByBuiltInProvider(BuiltInParameter.ALL_MODEL_MARK).Provide(_wall));
            // The Type providers read from the element's type through TypeId, not from the
            // instance.
            Assert.Same(_typeName, new ParameterByTypeBuiltInProvider(BuiltInParameter.ALL_MODEL_TYPE_NAME).Provide(_wall));
            Assert.Same(_mark, new ParameterByParameterNameProvider("Mark").Provide(_wall));
            Assert.Same(_width, new ParameterByTypeParameterNameProvider("Width").Provide(_wall));
            // Not on the instance: the type's parameter is taken.
            Assert.Same(_width, new ParameterInstanceOrTypeByParameterNameProvider("Width").Provide(_wall));
            Assert.Same(_fire, new ParameterByParameterNameProviderAndSharedOrNot("Fire rating", true).Provide(_wall));
            // Asked for non-shared parameters, the lookup skips the shared Fire rating and gives
            // null.
            Assert.Null(new ParameterByParameterNameProviderAndSharedOrNot("Fire rating", false).Provide(_wall));
        }

        [Fact]
        public void ValueIsReadAndSetThroughItsParameter()
        {
            var markValue = new StringByParamValueProvider(new ParameterByBuiltInProvider(BuiltInParameter.ALL_MODEL_MARK));
            Assert.Equal("W1", markValue.Provide(_wall));
            // SetValue returns true and writes through to the same Parameter object held in _mark.
            Assert.True(markValue.SetValue(_wall, "W2"));
            Assert.Equal("W2", _mark.AsString());

            Assert.Equal(0.2, new DoubleByParamValueProvider(new ParameterByTypeParameterNameProvider("Width")).Provide(_wall));
        }

        [Fact]
        public void FactoryReadsTheCategoryParameterAsItsCategory()
        {
            var category = _wall.get_Parameter(BuiltInParameter.ELEM_CATEGORY_PARAM);
            // Construct picks a value provider suited to the category parameter. The lookup it
            // reads through is set on the next line, before Provide is called.
            var value = new ParameterValueProviderFactory().Construct(category);
            value.ParameterProvider = new ParameterByBuiltInProvider(BuiltInParameter.ELEM_CATEGORY_PARAM);
            // For the ElementId category parameter, the value comes back as a Category object,
            // here Walls.
            Assert.Equal("Walls", ((Category)value.Provide(_wall)).Name);
        }

        [Fact]
        public void ValueFilterComparesTheValueReadWithTheCriteria()
        {
            var byMark = new ParameterValueFilter<Element, Parameter>
            {
                Criteria = "W1",
                ValueProvider = new StringByParamValueProvider(new ParameterByBuiltInProvider(BuiltInParameter.ALL_MODEL_MARK)),
                CriteriaComparer = new IsStringEqual<Element, Parameter>(),
            };
            Assert.True(byMark.Belongs(_wall));
            // Criteria can be changed after construction, and the next Belongs call uses the new
            // text.
            byMark.Criteria = "W2";
            Assert.False(byMark.Belongs(_wall));

            // The criterion is text: the test expects "0,2" to equal the type's Width of 0.2 under
            // IsDoubleEqual.
            var byWidth = new ParameterValueFilter<Element, Parameter>
            {
                Criteria = "0,2",
                ValueProvider = new DoubleByParamValueProvider(new ParameterByTypeParameterNameProvider("Width")),
                CriteriaComparer = new IsDoubleEqual<Element, Parameter>(),
            };
            Assert.True(byWidth.Belongs(_wall));

            var withoutHeight = new ParameterValueFilter<Element, Parameter>
            {
                ValueProvider = new StringByParamValueProvider(new ParameterByParameterNameProvider("Height")),
                CriteriaComparer = new ParameterNullCriteriaComparer<Element, Parameter>(),
            };
            // The wall has no Height, so the value read is missing and
            // ParameterNullCriteriaComparer accepts it without any Criteria.
            Assert.True(withoutHeight.Belongs(_wall));
        }
    }
}
