/*
 * Checks hex string conversion in Utils and the licence round trip in RWRegister. Register
 * encrypts a hardware string that AesHelper.AESDecrypt returns unchanged, and saveLicense stores
 * what getLicense reads back.
 */
using AlbeTo;
using Crypter;
using System;
using Xunit;

namespace Tests
{
    public class LicenceTests
    {
        [Fact]
        public void UtilsHexConversions()
        {
            byte[] bytes = Utils.HexStrToByte("F2 81 6D 93 0A".Replace(" ", ""));
            Assert.Equal(new byte[] { 0xF2, 0x81, 0x6D, 0x93, 0x0A }, bytes);
            // Output is lowercase with a space after every byte, including a trailing one.
            Assert.Equal("f2 81 6d 93 0a ", Utils.ByteArrayToHexString(bytes));
            Assert.Throws<ApplicationException>(() => Utils.HexStrToByte("F2ZZ"));
        }

        [Fact]
        public void RegisterVerifyAndStore()
        {
            Assert.Null(RWRegister.Register(""));
            string licence = RWRegister.Register("BFEBFBFF000906EA");
            Assert.Equal("BFEBFBFF000906EA", AesHelper.AESDecrypt(licence));
            Assert.False(RWRegister.Verify("not a licence"));
            Assert.True(RWRegister.saveLicense(licence));
            Assert.Equal(licence, RWRegister.getLicense());
        }
    }
}
