using System.Reflection;
using Ac.Mui;
using Xunit;

namespace BelveTra.Tests.SmartTags
{
    public class SmartTagsResourcesTests
    {
        [Fact]
        public void PanelTitleAndTaggingMessagesAreFoundInTheSmartTagsStrings()
        {
            // Localization reads the strings of the assembly that asks: here the smart tags' own.
            var smartTags = Assembly.Load("BelveTra.Revit.SmartTags");
            Assert.Equal("Smart Tags", Localization.GetString(smartTags, "smartTags", null, null, false, false));
            Assert.Equal("Cannot tag in 3D Views!", Localization.GetString(smartTags, "messageCannotTagIn3dViews", null, null, false, false));
        }
    }
}
