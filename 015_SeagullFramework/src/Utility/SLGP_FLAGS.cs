/*
 * Internal bit flags, one distinct bit each, combinable with bitwise OR.
 */
using System;
using System.Security.Permissions;

namespace Seagull.Framework.Utility {
    [Flags()]
    enum SLGP_FLAGS {
        SLGP_SHORTPATH = 0x0001,
        SLGP_UNCPRIORITY = 0x0002,
        SLGP_RAWPATH = 0x0004
    }
}
