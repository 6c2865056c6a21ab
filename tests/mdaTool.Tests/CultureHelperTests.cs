/*
 * Checks CultureHelper.Translate against the resource strings: a known key gives its text, and an
 * unknown key gives an empty string.
 */
using Xunit;

namespace mdaTool.Tests
{
    public class CultureHelperTests
    {
        [Fact]
        public void Translate_ReadsTheResourceKeyAndGivesEmptyForAnUnknownKey()
        {
            Assert.Equal("Hours", CultureHelper.Translate("Hours"));
            Assert.Equal("out of", CultureHelper.Translate("out_of"));
            Assert.Equal("", CultureHelper.Translate("No_such_key"));
        }
    }
}
