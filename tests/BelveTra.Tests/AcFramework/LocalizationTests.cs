/*
 * Checks how Localization looks up strings. With the language set to English, a key from the Ac
 * assembly resolves to its text and an unknown key gives the supplied default. Lookups made
 * without an assembly, from this test assembly, return the key wrapped in $( ) or the given
 * default.
 */
using System.Reflection;
using Ac.Mui;
using Xunit;

namespace BelveTra.Tests.AcFramework
{
    public class LocalizationTests
    {
        private static readonly Assembly AcAssembly = typeof(Localization).Assembly;

        [Fact]
        public void KeyOfTheAssemblyIsFoundAndMissingKeyGivesItsDefault()
        {
            Localization.Language = "en";
            Assert.Equal("Canceling...", Localization.GetString(AcAssembly, "captionButtonCanceling", "x", null, false, false));
            // The third argument is the default, so an unknown key returns "fallback".
            Assert.Equal("fallback", Localization.GetString(AcAssembly, "noSuchKey", "fallback", null, false, false));
            // This test assembly has no MuiResource: keys come back marked as untranslated.
            Assert.Equal("$(captionCancel)", Localization.GetString("captionCancel"));
            Assert.Equal("default", Localization.GetString("captionCancel", "default"));
        }
    }
}
