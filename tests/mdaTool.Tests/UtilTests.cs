/*
 * Checks pure helpers: NUL-terminated buffer conversion, salted encode and decode, and the hex and
 * port input checks.
 */
using System.Text;
using Xunit;

namespace mdaTool.Tests
{
    public class UtilTests
    {
        [Fact]
        public void Convert2ASCII_StopsAtTheFirstNul()
        {
            var buffer = new byte[256];
            Encoding.ASCII.GetBytes("*POW=ON#").CopyTo(buffer, 0);
            // The 'x' sits past the NUL at index 8, so conversion ends before it.
            buffer[20] = (byte)'x';
            Assert.Equal("*POW=ON#", RS232.Convert2ASCII(buffer));
        }

        [Fact]
        public void SaltedHash_RoundTripsOnlyWithItsSalt()
        {
            var encoded = Util.EncodeSaltedHash("pa55wörd", "salt-a");
            Assert.NotEqual("pa55wörd", encoded);
            Assert.Equal("pa55wörd", Util.DecodeSaltedHash(encoded, "salt-a"));
            // A different salt decodes to something else, and empty input maps to empty both ways.
            Assert.NotEqual("pa55wörd", Util.DecodeSaltedHash(encoded, "salt-b"));
            Assert.Equal("", Util.EncodeSaltedHash("", "salt-a"));
            Assert.Equal("", Util.DecodeSaltedHash("", "salt-a"));
        }

        [Fact]
        public void SavedFunctionInput()
        {
            Assert.True(Util.IsHexFormat("38 30 31 67 70 30 30 30 0D"));
            Assert.True(Util.IsHexFormat("3830316770"));
            // Hex pairs may be spaced or run together; a dangling single digit, non-hex letters
            // and empty input fail.
            Assert.False(Util.IsHexFormat("38 3"));
            Assert.False(Util.IsHexFormat("zz"));
            Assert.False(Util.IsHexFormat(""));
            Assert.True(Util.IsValidPort("1") && Util.IsValidPort("65535"));
            // Ports run from 1 to 65535 and must be all digits.
            Assert.False(Util.IsValidPort("0") || Util.IsValidPort("65536") || Util.IsValidPort("-1") || Util.IsValidPort("80a"));
        }
    }
}
