/*
 * Carries a file path and a requested access mask, plus SDDL and allowed-mask fields that stay
 * null and zero until something assigns them.
 */
using System;

namespace Seagull.Services.SecuritySettings.Contracts
{
    [Serializable]
    public class FileSecurityQuery
    {
        public string path;
        public string sddl;
        public uint requested;
        public uint allowed;

        public FileSecurityQuery(string path_, uint requested_)
        {
            path = path_;
            requested = requested_;
        }

        public FileSecurityQuery()
        {
        }
    }
}
