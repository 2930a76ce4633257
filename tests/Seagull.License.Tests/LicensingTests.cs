/*
 * Checks Licensing on an installation that is not activated: the edition is unknown, every feature
 * is refused and every program is hidden, while the editions each program requires and the feature
 * map stay fixed. It also checks how CompileFeatureInfoList turns feature ids into named lists,
 * and that OemData, being invalid here, leaves the levels in the feature map unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seagull.License;
using Seagull.License.Edition;
using Xunit;

namespace Seagull.License.Tests
{
    // The licence store stand-in always reports an unactivated installation of unknown edition.
    public class LicensingTests
    {
        [Fact]
        public void EveryFeatureCheckRefusesAnUnactivatedInstallation()
        {
            // Refreshes first, so the asserts below see freshly read licence state.
            Licensing.Refresh();
            Assert.Equal(BtEditionLevel.UnknownEdition, Licensing.EditionLevel);
            Assert.All(Enum.GetValues(typeof(SecurityFeature)).Cast<SecurityFeature>(), f => Assert.False(Licensing.IsFeatureLicensed(f)));
            Assert.All(Enum.GetValues(typeof(MaestroFeature)).Cast<MaestroFeature>(), f => Assert.False(Licensing.IsFeatureLicensed(f)));
            // Includes ids missing from the feature map, which an activated edition would be granted.
            Assert.All(Enum.GetValues(typeof(FeatureId)).Cast<FeatureId>(), f => Assert.False(Licensing.IsFeatureLicensed(f)));
            Assert.False(Licensing.EditionSupportsSecurity());
        }

        /// <summary>
        /// Unknown.exe is included so that a program name with no entry is checked too.
        /// </summary>
        [Theory]
        [InlineData("BarTend.exe")]
        [InlineData("Librarian.exe")]
        [InlineData("Maestro.exe")]
        [InlineData("DataBuilder.exe")]
        [InlineData("Unknown.exe")]
        public void EveryProgramIsHiddenWithoutAnEdition(string program)
        {
            Assert.Equal(ApplicationVisiblity.Hidden, Licensing.GetApplicationVisibility(program));
        }

        [Fact]
        public void EachProgramNeedsItsEdition()
        {
            // These come from the program name alone, so the required edition is returned even
            // though no edition is licensed.
            Assert.Equal(BtEditionLevel.EnterpriseEdition, Licensing.GetApplicationLicensedEdition("Maestro.exe"));
            Assert.Equal(BtEditionLevel.AutomationEdition, Licensing.GetApplicationLicensedEdition("ReprintConsole.exe"));
            Assert.Equal(BtEditionLevel.ProfessionalEdition, Licensing.GetApplicationLicensedEdition("PrintStation.exe"));
            Assert.Equal(BtEditionLevel.FreeEdition, Licensing.GetApplicationLicensedEdition("BarTend.exe"));
        }

        [Fact]
        public void FeatureListsSplitDeduplicateAndSortTheMappedFeatures()
        {
            // Six ids, with Scripting twice. NotTrialFeature has no map entry and is dropped, and
            // the duplicates collapse, leaving four, as the count below confirms. Those four split
            // into document features, sorted by name with an empty-named entry first, and admin
            // features.
            var ids = new List<FeatureId> { FeatureId.Scripting, FeatureId.DocumentEncryption, FeatureId.Scripting,
                                            FeatureId.PrinterCodeTemplateMerge, FeatureId.NotTrialFeature, FeatureId.PrinterFailover };
            Licensing.CompileFeatureInfoList(ids, out var document, out var admin);

            Assert.Equal(new[] { "", "Scripting" }, document.Select(f => f.Name));
            Assert.Equal(new[] { "Document Encryption", "Printer Failover" }, admin.Select(f => f.Name));
            Assert.Equal(4, Licensing.CompileFeatureInfoList(ids).Count);
            Assert.False(Licensing.LookupFeature(FeatureId.NotTrialFeature, out _));
        }

        [Fact]
        public void OemDataLeavesTheFeatureMapAloneOnAnInstallationThatIsNoOemEdition()
        {
            var oem = OemData.Instance;

            // OemData is invalid here, with an unknown edition and no template entries, so
            // PrinterCodeTemplates keeps the Automation level and DataEntryForms keeps
            // Professional; levels are compared as ints.
            Assert.False(oem.IsValid);
            Assert.Equal(BtEditionLevel.UnknownEdition, oem.PCTLicensedEdition);
            Assert.Empty(oem.PCTInformationList);
            Assert.True(Licensing.LookupFeature(FeatureId.PrinterCodeTemplates, out var templates));
            Assert.Equal((int)BtEditionLevel.AutomationEdition, templates.Level);
            Assert.True(Licensing.LookupFeature(FeatureId.DataEntryForms, out var forms));
            Assert.Equal((int)BtEditionLevel.ProfessionalEdition, forms.Level);
        }
    }
}
