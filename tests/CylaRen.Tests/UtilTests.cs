/*
 * Checks Util's email and password validators against tables of cases, its NA string extensions,
 * its US Central clock, and that FileCryptor encrypts the same way each time. No app or server is
 * started.
 */
using System;
using System.Globalization;
using CylaRen.Helpers;
using Xunit;

namespace CylaRen.Tests
{
    // The rules sign-in and sign-up rest on.
    public class UtilTests
    {
        /// <summary>
        /// The cases show that a domain needs a dot, that any space fails (even a leading one), and
        /// that "NA" and the empty string fail.
        /// </summary>
        [Theory]
        [InlineData("ada@example.com", true)]
        [InlineData("ada.lovelace_1@mail.example.org", true)]
        [InlineData("ada@example", false)]
        [InlineData("ada example.com", false)]
        [InlineData(" ada@example.com", false)]
        [InlineData("NA", false)]
        [InlineData("", false)]
        public void EmailSyntax(string email, bool valid)
        {
            Assert.Equal(valid, Util.IsValidEmailAddressSyntax(email));
        }

        /// <summary>
        /// A password needs both upper and lower case letters, and six characters are too few:
        /// "Secre1" fails where "Secret12" passes.
        /// </summary>
        [Theory]
        [InlineData("Secret12", true)]
        [InlineData("secret12", false)]
        [InlineData("SECRET12", false)]
        [InlineData("Secre1", false)]
        [InlineData("NA", false)]
        public void PasswordRule(string password, bool valid)
        {
            Assert.Equal(valid, Util.IsValidPassword(password));
        }

        [Fact]
        public void NAChecksAsExtensions()
        {
            Assert.True("NA".EmptyOrNA());
            // A string of only spaces counts as empty.
            Assert.False("  ".NotEmptyNotNA());
            // "na" in lower case is turned into the empty string, the same as "NA".
            Assert.Equal("", "na".NAToEmpty());
            Assert.True("REV".IsSameStringIgnoreCase("rev"));
        }

        [Fact]
        public void TheUsCentralTimeFollowsTheZonesOwnOffset()
        {
            DateTime central = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "America/Chicago");

            // The value is a string, so it is parsed with the invariant culture; one minute of
            // tolerance allows for the clock moving between the two reads.
            DateTime read = DateTime.Parse(Util.TodayDateTimeUSCentralFromUtc, CultureInfo.InvariantCulture);
            Assert.True(Math.Abs((read - central).TotalMinutes) < 1, read + " vs " + central);
        }

        [Fact]
        public void PasswordsEncryptTheSameEachTime()
        {
            string once = FileCryptor.GetInstance.EncryptDES("Secret12");
            // The same input gives the same ciphertext, so encrypted passwords can be compared for
            // equality.
            Assert.Equal(once, FileCryptor.GetInstance.EncryptDES("Secret12"));
            Assert.NotEqual(once, FileCryptor.GetInstance.EncryptDES("Secret13"));
        }
    }
}
