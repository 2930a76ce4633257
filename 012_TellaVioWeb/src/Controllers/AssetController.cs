/*
 * Exposes HTTP endpoints under api/Asset for creating, updating and looking up assets within the
 * caller's company. Insert and Update override the base controller to remove the asset's RFID tag
 * and ValleVik ID from the cached blacklist, then refuse the write when the cached license limits
 * are exceeded, and finally delegate storage to the base class. The other endpoints pass the
 * company id, along with query or route values, to IAssetRepository for check-in, location, last
 * observed time, parent association and lookups. Lookups by name, RFID tag, ValleVik ID or GPS
 * device id throw TellaVioLicenseException when the caller has no company id.
 */
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace TellaVio.Web.Controllers
{
    [Route("api/[controller]")]
    public class AssetController : BaseController<Asset>
    {
        /// <summary>
        /// Same instance as the base controller's repository, typed to reach asset-specific
        /// operations.
        /// </summary>
        private IAssetRepository myRepo;
        private readonly IDataCache dataCache;

        public AssetController(IAssetRepository repo, IDataCache dataCache) : base(repo)
        {
            myRepo = repo;
            this.dataCache = dataCache;
        }

        public override async Task<long> Insert([FromBody] Asset t, [FromQuery] string madeBy)
        {
            var companyId = this.GetCompanyID();

            // Blank identifiers are skipped, and each non-blank one is removed from the company's
            // blacklist. companyId.Value throws InvalidOperationException when the caller has no
            // company.
            if (!string.IsNullOrWhiteSpace(t.RfidTag))
            {
                await dataCache.RemoveTagFromBlacklist(t.RfidTag, companyId.Value);
            }

            if (!string.IsNullOrWhiteSpace(t.ValleVikID))
            {
                await dataCache.RemoveTagFromBlacklist(t.ValleVikID, companyId.Value);
            }

            // The blacklist removals above run before this check, so they remain in effect even
            // when the insert is refused here.
            var limitsExceeded = await dataCache.GetLicenseLimitsExceeeded();
            if (limitsExceeded)
            {
                var msg = await dataCache.GetLicenseLimitsExceeededMessage();
                throw new TellaVioLicenseException(msg);
            }

            var result = await base.Insert(t, madeBy);

            return result;
        }

        public override async Task Update([FromBody] Asset t, [FromQuery] string madeBy)
        {
            var companyId = this.GetCompanyID();

            // t.ID.Value throws when the body carries no id. The stored copy is loaded only to
            // compare GPS device ids with the incoming asset.
            var existingAsset = await this.Get(t.ID.Value);
            // When no stored asset is found, DeviceRegistered is kept as sent in the body.
            if (existingAsset != null)
            {
                //if the valleVik device id changes, mark asset as not registered
                if (existingAsset.ValleVikGpsDeviceID != t.ValleVikGpsDeviceID)
                    t.DeviceRegistered = false;
            }

            if (!string.IsNullOrWhiteSpace(t.RfidTag))
            {
                await dataCache.RemoveTagFromBlacklist(t.RfidTag, companyId.Value);
            }

            if (!string.IsNullOrWhiteSpace(t.ValleVikID))
            {
                await dataCache.RemoveTagFromBlacklist(t.ValleVikID, companyId.Value);
            }

            var limitsExceeded = await dataCache.GetLicenseLimitsExceeeded();
            if (limitsExceeded)
            {
                // Unlike Insert, Update throws a plain Exception with a fixed text rather than a
                // TellaVioLicenseException carrying the cached message.
                throw new Exception("License limits exceeded for companies or servers");
            }
            ;

            await base.Update(t, madeBy);
        }

        [HttpPut]
        [Route("Checkin")]
        [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task UpdateCheckin([FromQuery] int assetId, [FromQuery] string checkinStatus, [FromQuery] string checkedOutTo, [FromQuery] long? locationId)
        {
            var companyId = this.GetCompanyID();

            // The repository takes locationId before checkinStatus and checkedOutTo, which differs
            // from the order of the query parameters.
            await myRepo.UpdateCheckin(companyId.Value, assetId, locationId, checkinStatus, checkedOutTo);
        }

        [HttpPut]
        [Route("Location")]
        [Authorize (Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task UpdateLocation(
            [FromQuery] long assetId,
            [FromQuery] long? locationId,
            [FromQuery] long? readerId,
            [FromQuery] bool changePrimaryLocation,
            [FromQuery] bool updateLocationHistory,
            [FromQuery] string madeBy,
            [FromQuery] bool updateLastInventoried = false
            )
        {
            // The authenticated user name takes priority, and the query's madeBy is used only when
            // GetUserName returns null.
            madeBy = this.GetUserName() ?? madeBy;
            var companyId = this.GetCompanyID();

            // The repository expects updateLastInventoried before updateLocationHistory.
            // updateLastInventoried is false when the query omits it.
            await myRepo.UpdateLocation(companyId.Value, assetId, locationId, readerId, changePrimaryLocation, updateLastInventoried, updateLocationHistory, madeBy);
        }

        [HttpPut]
        [Route("LastObservedTime")]
        [Authorize(Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task LastObservedTime([FromQuery] int assetId)
        {
            var companyId = this.GetCompanyID();

            await myRepo.UpdateLastObservedTime(companyId.Value, assetId);
        }

        [HttpGet]
        [Route("Name")]
        [Authorize(AuthenticationSchemes = "Token")]
        public async Task<Asset> GetByName([FromQuery] string name)
        {
            var companyId = this.GetCompanyID();

            // A caller without a company id cannot look up assets. The same guard and message
            // repeat in the tag and ValleVik lookups below.
            if (!companyId.HasValue)
            {
                throw new TellaVioLicenseException("Super admins can only create user or company records.");
            }

            var result = await myRepo.GetByName(companyId.Value, name);
            return result;
        }

        [HttpGet]
        [Route("Test")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<bool> TestDB()
        {
            return await myRepo.TestDB();
        }

        [HttpGet]
        [Route("RfidTag/{rfidTag}")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<Asset> GetByRfidTag(string rfidTag)
        {
            var companyId = this.GetCompanyID();

            if (!companyId.HasValue)
            {
                throw new TellaVioLicenseException("Super admins can only create user or company records.");
            }
;            var result = await myRepo.GetByRfidTag(companyId.Value, rfidTag);
            return result;
        }

        [HttpGet]
        [Route("ValleVik/{id}")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<Asset> GetByValleVikId(string id)
        {
            var companyId = this.GetCompanyID();

            if (!companyId.HasValue)
            {
                throw new TellaVioLicenseException("Super admins can only create user or company records.");
            }

            var result = await myRepo.GetByValleVikId(companyId.Value, id);
            return result;
        }

        [HttpGet]
        [Route("ValleVikGPS/{deviceId}")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<Asset> GetByValleVikGPSDeviceID(string deviceId)
        {
            var companyId = this.GetCompanyID();

            if (!companyId.HasValue)
            {
                throw new TellaVioLicenseException("Super admins can only create user or company records.");
            }

            // The nullable companyId is passed unchanged here; the guard above has already ensured
            // it has a value.
            var result = await myRepo.GetByValleVikGPSDeviceID(companyId, deviceId);
            return result;
        }

        [HttpPut]
        [Route("AssociateChild")]
        [Authorize (Policy = "Edit", AuthenticationSchemes = "Token")]
        public async Task AssociateChild([FromQuery] long assetID, [FromQuery] long parentID)
        {
            var companyId = this.GetCompanyID();



            // There is no explicit guard, so Value throws InvalidOperationException for a caller
            // without a company id.
            await myRepo.AssociateChild(companyId.Value, assetID, parentID);
        }

        [HttpGet]
        [Route("CurrentAssetNameSerial")]
        [Authorize (AuthenticationSchemes = "Token")]
        public async Task<string> GetCurrentAssetNameSerial()
        {
            var companyId = this.GetCompanyID();

            // Returns the repository's current serial string for the company, the same counter
            // that the settings controller advances.
            var result = await myRepo.GetCurrentAssetNameSerial(companyId.Value);
            return result;
        }
    }
}
