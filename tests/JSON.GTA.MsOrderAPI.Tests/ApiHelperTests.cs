/*
 * Checks that ApiHelper.GetSignatur signs the path and then the key-sorted pairs run together,
 * here "pa1b2", with HMAC-SHA1 in uppercase hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using JSON.GTA.MsOrderAPI;
using Xunit;

namespace JSON.GTA.MsOrderAPI.Tests
{
    public class ApiHelperTests
    {
        [Fact]
        public void GetSignaturSignsSortedPairsAfterThePath()
        {
            var hmac = new HMACSHA1(Encoding.ASCII.GetBytes("YOUR_APP_SECRET"));
            var expected = Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes("pa1b2")));

            Assert.Equal(expected, ApiHelper.GetSignatur("b=2&a=1", "p"));
            // A pair named _aop_signature is left out of what is signed.
            Assert.Equal(expected, ApiHelper.GetSignatur("b=2&_aop_signature=X&a=1", "p"));
            Assert.Matches("^[0-9A-F]{40}$", expected);
        }
    }
}
