/*
 * Checks PKCLicenseInfo's JSON form and its key formatting, starting from Valid(), a complete
 * Automation key that has a maintenance expiry but no licence expiry. ToJson writes the
 * maintenance expiry as a UTC sortable string and leaves out the licence expiration date when none
 * is set, and FromJson rebuilds an equal object. Before writing, ToJson validates the fields and
 * throws a different argument exception for each kind of missing or out-of-range field.
 */
using System;
using System.ComponentModel;
using Seagull.License;
using Xunit;

namespace Seagull.License.Tests
{
    public class PKCLicenseInfoTests
    {
        private static PKCLicenseInfo Valid()
        {
            return new PKCLicenseInfo
            {
                Pkc = "ABCD-EFGH-JKLM-NPQR",
                MaxSupportedProductVersion = 1110,
                MaxSupportedProductVersionString = "11.1",
                Edition = (int)LicenseConstants.Edition.Automation,
                EditionString = "Automation",
                MaintenanceExpirationDate = new DateTime(2027, 1, 31, 0, 0, 0, DateTimeKind.Utc),
            };
        }

        [Fact]
        public void AValidKeyRoundTripsThroughJsonWithoutItsSentinelDates()
        {
            var info = Valid();
            string json = info.ToJson();

            Assert.Contains("\"MaintenanceExpirationDate\":\"2027-01-31 00:00:00Z\"", json);
            Assert.DoesNotContain("LicenseExpirationDate", json);
            var back = PKCLicenseInfo.FromJson(json);
            Assert.Equal(info, back);
            Assert.False(back.HasLicenseExpirationDate);
            Assert.False(back.IsProvisionalLicense);
        }

        [Fact]
        public void UnknownRegionAndLanguageTextFallBack()
        {
            // The Replace calls depend on the default JSON holding Region All and Language
            // International; unknown text then gives region Unknown, while the language falls back
            // to International.
            var back = PKCLicenseInfo.FromJson(Valid().ToJson().Replace("\"Region\":\"All\"", "\"Region\":\"Mars\"")
                                                               .Replace("\"Language\":\"International\"", "\"Language\":\"Martian\""));
            Assert.Equal(LicenseConstants.LicensedRegion.Unknown, back.RegionForResale);
            Assert.Equal(LicenseConstants.LanguageTier.International, back.Language);
        }

        [Fact]
        public void IncompleteKeysAreNotWritten()
        {
            // Each case starts from a fresh Valid() and breaks one field. A null key gives
            // ArgumentNullException, a key one character short gives ArgumentException, empty
            // edition text gives ArgumentNullException, edition -1 gives
            // InvalidEnumArgumentException, and a version below MinmumSupportedVersion gives
            // ArgumentOutOfRangeException.
            var info = Valid(); info.Pkc = null;
            Assert.Throws<ArgumentNullException>(() => info.ToJson());
            info = Valid(); info.Pkc = "ABCD-EFGH-JKLM-NPQ";
            Assert.Throws<ArgumentException>(() => info.ToJson());
            info = Valid(); info.EditionString = "";
            Assert.Throws<ArgumentNullException>(() => info.ToJson());
            info = Valid(); info.Edition = -1;
            Assert.Throws<InvalidEnumArgumentException>(() => info.ToJson());
            info = Valid(); info.MaxSupportedProductVersion = PKCLicenseInfo.MinmumSupportedVersion - 1;
            Assert.Throws<ArgumentOutOfRangeException>(() => info.ToJson());
        }

        [Fact]
        public void OnlyABareSixteenCharacterKeyIsMasked()
        {
            // Sixteen bare characters are grouped in fours with all but the last group masked; a
            // key that already has dashes comes back unchanged.
            Assert.Equal("****-****-****-NPQR", PKCLicenseInfo.FormatProductKeyCode("ABCDEFGHJKLMNPQR"));
            Assert.Equal("ABCD-EFGH-JKLM-NPQR", PKCLicenseInfo.FormatProductKeyCode("ABCD-EFGH-JKLM-NPQR"));
        }
    }
}
