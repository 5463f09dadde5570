using System.Globalization;
using System.Threading;
using VellaTra.Helpers;
using Xunit;

namespace VellaTra.Tests
{
    public class PublicHelperTests
    {
        [Fact]
        public void Decrypt_ReversesEncrypt_AndTakesTheCounterBranchWithoutTheMarker()
        {
            string encrypted = ClassicUOHelper.Encrypt("s3cret pass");
            Assert.StartsWith("1+", encrypted);
            Assert.Equal(2 + 2 * "s3cret pass".Length, encrypted.Length);
            Assert.Equal("s3cret pass", ClassicUOHelper.Decrypt(encrypted));

            // Four hex digits: the counter starts at 2, so 0x6A ^ 2 and 0x6A ^ 3.
            Assert.Equal("hi", ClassicUOHelper.Decrypt("6A6A"));
        }

        [Fact]
        public void GetSizeString_PicksTheUnit()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("500 B", FileManagementHelper.GetSizeString(500));
                Assert.Equal("1.5 KB", FileManagementHelper.GetSizeString(1536));
                Assert.Equal("1 MB", FileManagementHelper.GetSizeString(1024 * 1024));
                Assert.Equal("2.25 GB", FileManagementHelper.GetSizeString(2415919104));
                Assert.Equal("1 TB", FileManagementHelper.GetSizeString(1024L * 1024 * 1024 * 1024));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
