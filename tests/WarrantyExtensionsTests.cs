/*
 * Tests the warranty reply extensions and the key provider using hand-built reply objects. They
 * check how entitlement entries become warranty details, when exclusive entitlements map or give
 * null, and which environment names yield keys. Each test builds its own input, so no state is
 * shared.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Entitlements;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Tests
{
    public class WarrantyExtensionsTests
    {
        [Fact]
        public void ToWarranty_MapsKnownTypesDropsUnknownAndDefaultsMissingDates()
        {
            var reply = new List<WarrantyDto>
            {
                new()
                {
                    entitlements = new List<Entitlement>
                    {
                        new() { type = "ProSupportPlus", startDate = "2024-01-02T00:00:00", endDate = "2027-01-02T00:00:00", displayName = "PSP", serviceLevelCode = "PSP" },
                        new() { type = "Lifetime", startDate = "2024-01-02T00:00:00", endDate = "2027-01-02T00:00:00" },
                        new() { type = "basic" }
                    }
                }
            };

            List<WarrantyDetails> warranties = reply.ToWarranty();

            // Three entries go in but two come out: Lifetime is dropped, so index 1 holds the
            // lower-case basic entry.
            Assert.Equal(2, warranties.Count);
            Assert.Equal(EWarrantyStatus.ProSupportPlus, warranties[0].Status);
            Assert.Equal(new DateTime(2027, 1, 2), warranties[0].ExpiryDate);
            Assert.Equal("PSP", warranties[0].DisplayName);
            Assert.Equal(EWarrantyStatus.BasicWarranty, warranties[1].Status);
            // The basic entry has no dates, so its expiry is expected on the day the test runs;
            // only the date part is compared.
            Assert.Equal(DateTime.Today, warranties[1].ExpiryDate.Date);
            Assert.Equal("UnknownWarranty", warranties[1].DisplayName);
            // An empty reply yields an empty list, not null.
            Assert.Empty(new List<WarrantyDto>().ToWarranty());
        }

        [Fact]
        public void ToExclusiveEntitlementDetails_MapsTheFirstElementOrGivesNull()
        {
            var reply = new List<WarrantyDto>
            {
                new()
                {
                    exclusiveEntitlements = new List<ExclusiveEntitlement>
                    {
                        new() { startDate = "2025-03-10T00:00:00", endDate = "2028-03-10T00:00:00", displayName = "Software Support", serviceLevelCode = "Dss", status = "Active", serviceDescription = "DSS" }
                    }
                }
            };

            // The method can return null (see the last assertion), hence the null-forgiving
            // operator.
            var details = Assert.Single(reply.ToExclusiveEntitlementDetails()!);

            Assert.Equal(new DateTime(2028, 3, 10), details.EndDate);
            Assert.Equal("Dss", details.ServiceLevelCode);
            Assert.Equal("DSS", details.serviceDescription);
            // A DTO whose exclusiveEntitlements was never set gives null, not an empty list.
            Assert.Null(new List<WarrantyDto> { new() }.ToExclusiveEntitlementDetails());
        }

        [Fact]
        public void WarrantyKeyProvider_GivesTheEnvironmentsKeysOrEmpty()
        {
            var provider = new WarrantyKeyProvider();

            // Lower-case prod is expected to match the production key.
            Assert.Equal(TorritixServerAccessProvider.Instance.PRODWarrantyEApiKey, provider.GetEapiKey("prod"));
            Assert.Equal(TorritixServerAccessProvider.Instance.UATWarrantyAccessCard, provider.GetServerKey("UAT"));
            // Environments without keys give an empty string rather than null.
            Assert.Equal(string.Empty, provider.GetEapiKey("DEV"));
            Assert.Equal(string.Empty, provider.GetServerKey("QA"));
        }
    }
}
