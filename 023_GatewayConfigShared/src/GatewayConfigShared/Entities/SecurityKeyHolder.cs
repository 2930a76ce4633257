/*
 * Per-session state that MessageHelper fills and reads: Curve25519 keys, SharedKey, the
 * AesCtrHelper built from it, RemoteRandom and Verify bytes.
 */
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Entities
{
    public class SecurityKeyHolder
    {
        public byte[] MyCurve25519private;
        public byte[] MyCurve25519public;
        public byte[] RemoteCurve25519public;
        public byte[] SharedKey;
        public AesCtrHelper AesCtrHelper;
        public byte[] RemoteRandom;
        public byte[] Verify;
    }
}
