/*
 * Round-trips a string and a byte array through the password-based Crypt helper, and checks that a
 * different password does not give the plain text back.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Elvedex.Common;
using Xunit;

namespace SYRELIN.Tests.ElvedexCommon
{
    public class CryptTests
    {
        [Fact]
        public void TextAndBytesComeBackWithTheSamePassword()
        {
            var cipher = Crypt.Encrypt("Server=db;Password=секрет", "pass");
            Assert.NotEqual("Server=db;Password=секрет", cipher);
            Assert.Equal("Server=db;Password=секрет", Crypt.Decrypt(cipher, "pass"));

            // The input is longer than 16 bytes, so the round trip covers more than one short
            // block.
            var bytes = Encoding.UTF8.GetBytes("0123456789abcdef-more-than-one-block");
            Assert.Equal(bytes, Crypt.Decrypt(Crypt.Encrypt(bytes, "pass"), "pass"));
        }

        [Fact]
        public void AWrongPasswordDoesNotGiveTheTextBack()
        {
            var cipher = Crypt.Encrypt("Server=db;Password=секрет", "pass");
            string result;
            // A wrong password may either throw a CryptographicException, which is taken here as
            // null, or return other text; the test passes either way.
            try
            {
                result = Crypt.Decrypt(cipher, "other");
            }
            catch (CryptographicException)
            {
                result = null;
            }
            Assert.NotEqual("Server=db;Password=секрет", result);
        }
    }
}
