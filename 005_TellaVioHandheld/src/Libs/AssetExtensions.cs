using System;
using TellaVio.Entities;

namespace TellaVio.Handheld.Libs
{
    public static class AssetExtensions
    {
        /// <summary>True when the text is blank or found (ignoring case) in the asset's name, description, tag, type or location.</summary>
        public static bool Search(this Asset asset, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return true;
            foreach (var value in new[] { asset.Name, asset.Description, asset.RfidTag, asset.AssetType, asset.LocationName })
                if (value != null && value.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            return false;
        }
    }
}
