/*
 * Checks that CryptographyHelper returns a password containing a space and a non-ASCII letter
 * unchanged, that the cipher text differs from it, that empty maps to empty both ways, and that
 * text which is not Base64 decrypts to empty.
 */
using BelleLia.Helper;
using Xunit;

namespace BelleLia.Tests
{
    public class CryptographyHelperTests
    {
        [Fact]
        public void StoredPasswordComesBackAndBrokenCipherGivesEmpty()
        {
            string cipher = CryptographyHelper.Encrypt("p@ss wörd");
            Assert.NotEqual("p@ss wörd", cipher);
            Assert.Equal("p@ss wörd", CryptographyHelper.Decrypt(cipher));
            Assert.Equal("", CryptographyHelper.Encrypt(""));
            Assert.Equal("", CryptographyHelper.Decrypt(""));
            Assert.Equal("", CryptographyHelper.Decrypt("not base64!"));
        }
    }
}
