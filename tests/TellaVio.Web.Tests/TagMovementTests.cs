/*
 * Checks that tag movements added to the shared data cache are turned into location history by the
 * host's background worker once the nearest-fixed threshold is reached. The test creates a
 * location, a fixed tag and an asset, all with names made unique by the run's suffix. It then
 * lowers the threshold to 2 on the shared settings, adds two movements and polls for the history
 * row. The finally block puts the threshold back and deletes the asset.
 */
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Caching;
using Xunit;

namespace TellaVio.Web.Tests;

/// <summary>Tag movements drained by the host's TagMovementWorker.</summary>
[Collection("web")]
public class TagMovementTests
{
    private readonly WebHost host;

    public TagMovementTests(WebHost host) => this.host = host;

    [Fact]
    public async Task WithANearestFixedThresholdOfTwoTheSecondMoveToAFixedTagWritesLocationHistory()
    {
        var settings = host.Get<ConfigSettings>();
        // Saved before the try so the finally block can restore it, because every test in the
        // "web" collection shares this settings object through one host.
        var threshold = settings.TagMovementNearestFixedThreshold;
        var locationId = await host.Get<ILocationRepository>().Insert(1, new Location { Name = "tmloc" + host.Suffix }, "test");
        var fixedTag = "F" + host.Suffix;
        await host.Get<IFixedValleVikRepository>().Insert(1, new FixedValleVik { Name = fixedTag, ValleVikID = fixedTag, LocationID = locationId }, "test");
        var assets = host.Get<IAssetRepository>();
        var tag = "T" + host.Suffix;
        // The asset carries the same tag ID that the movements report, and the expected history
        // row is then looked up by this asset's ID.
        var assetId = await assets.Insert(1, new Asset { Name = "tmasset" + host.Suffix, ValleVikID = tag }, "test");
        try
        {
            settings.TagMovementNearestFixedThreshold = 2;
            var cache = host.Get<IDataCache>();
            // Two movements, equal to the threshold of 2, so the second one should write the
            // history row.
            for (int i = 0; i < 2; i++)
            {
                await cache.AddTagMovement(new TagMovement { TagID = tag, CompanyID = 1, NearestFixed = fixedTag, ValleVikType = "Asset" });
            }
            var history = host.Get<ILocationHistoryRepository>();
            // The worker drains the cache on its own schedule, so this polls every 500 ms for up
            // to 20 seconds until some row for the asset names the location.
            Assert.True(await WebHost.Eventually(async () => (await history.GetByAsset(1, assetId)).Exists(h => h.LocationID == locationId), 20));
        }
        finally
        {
            settings.TagMovementNearestFixedThreshold = threshold;
            // Only the asset is deleted; the location and fixed tag rows stay in the database.
            await assets.Delete(1, new[] { assetId }, "test");
        }
    }
}
