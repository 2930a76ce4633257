/*
 * Enumerations for print technology, media type and driver capabilities; only the driver flags are
 * marked Flags and meant to combine.
 */
using System;

namespace Seagull.Framework.Utility
{
    public enum UTPrintTechnology
    {
        Unknown = -1,
        Thermal = 0,
        Impact = 1,
        Laser = 2,
        InkJet = 3,
        DyeSublimation = 4
    }

    public enum UTMediaType
    {
        Page = 0,
        Roll = 1,
        CD = 2,
        Card = 3
    }

    [Flags()]
    public enum UTDriverFlags
    {
        OnLinePrinter = 0x0001,
        SimultaneousTemplates = 0x0002,
        NoDotGainCompensationByDefault = 0x0004
    }
}
