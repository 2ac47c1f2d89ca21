/*
 * Checks two small helpers. The element-id converter should turn an ElementId into its integer
 * value and give -1 for anything else, including a numeric string or null. CachedProvider should
 * call the provider it wraps only once and then keep handing back that first result.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using Xunit;

namespace BelveTra.Tests.Common
{
    public class ProvidersAndConvertersTests
    {
        [Fact]
        public void ElementIdConverterGivesTheNumberAndMinusOneForOtherValues()
        {
            IValueConverter<object, object> converter = new ElementIdAsIntValueConverter();
            Assert.Equal(42, converter.Convert(new ElementId(42)));
            Assert.Equal(-1, converter.Convert("42"));
            Assert.Equal(-1, converter.Convert(null));
        }

        [Fact]
        public void CachedProviderAsksTheWrappedProviderOnce()
        {
            int calls = 0;
            // The lambda bumps the counter on every real call, so a second call would produce
            // "config2". Getting "config1" twice with calls still at 1 shows that the stored value
            // was reused.
            var cached = new CachedProvider<string>(new FuncProvider<string>(() => "config" + ++calls));
            Assert.Equal("config1", cached.Provide());
            Assert.Equal("config1", cached.Provide());
            Assert.Equal(1, calls);
        }
    }
}
