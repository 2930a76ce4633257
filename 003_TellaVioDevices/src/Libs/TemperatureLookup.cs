/*
 * Converts between sensor voltage and temperature by linear interpolation in a fixed table with
 * one row per whole degree. Each row holds a temperature and four millivolt values, one per gain
 * column; the public methods read only column 1 (gain 0) and column 3 (gain 2). Voltage falls as
 * temperature rises, so the voltage-to-temperature methods search for a falling voltage pair, and
 * the reverse methods search for a rising temperature pair. Inputs outside the table are clamped
 * to the end rows, and volts are scaled to millivolts before any comparison.
 */
using System;
using System.Linq;

namespace TellaVio.Devices.Libs
{
    //Very simple utility to directly convert voltage readings into temperature values
    //It uses a table indexed at -50C to 150C, inclusive of 201 readings in 1C jumps.
    //The value of the temperature sensor at the index C value (and T=0) is used as the millivolt reading
    //from the STLM20 sensor
    class TemperatureLookup
    {
        /// <summary>
        /// The table stores whole millivolts, so inputs in volts are multiplied by this and voltage
        /// results are divided by it.
        /// </summary>
        private const double MILLIVOLTS_PER_VOLT = 1000.0;
        /// <summary>
        /// Column indexes into lookup_table: column 0 is degrees Celsius, and columns 1 to 4 are
        /// millivolts for gain 0 to 3. The methods index columns 1 and 3 directly, and those match
        /// COL_GAIN_0 and COL_GAIN_2.
        /// </summary>
        private const int COL_TEMP = 0;
        private const int COL_GAIN_0 = 1;
        private const int COL_GAIN_1 = 2;
        private const int COL_GAIN_2 = 3;
        private const int COL_GAIN_3 = 4;

        /// <summary>
        /// Row 0 is -50 C and row 200 is 150 C, and the methods use these two rows directly as the
        /// clamp ends. Loops stop at TABLE_SIZE - 1 so that row i + 1 always exists.
        /// </summary>
        private const int TABLE_SIZE = 201;

        /// <summary>
        /// Rows rise by one degree each. Within every gain column the millivolt value falls as the
        /// row index rises, which the searches rely on to find a bracketing pair.
        /// </summary>
        private static int[,] lookup_table = new int[,] {
            {-50,   1299,   1955,   2616,   3277},
            {-49,   1294,   1949,   2607,   3266},
            {-48,   1289,   1942,   2598,   3254},
            {-47,   1284,   1935,   2589,   3243},
            {-46,   1278,   1928,   2580,   3232},
            {-45,   1273,   1921,   2571,   3221},
            {-44,   1268,   1915,   2562,   3210},
            {-43,   1263,   1908,   2553,   3199},
            {-42,   1257,   1900,   2543,   3186},
            {-41,   1252,   1892,   2533,   3173},
            {-40,   1247,   1885,   2522,   3160},
            {-39,   1242,   1877,   2512,   3147},
            {-38,   1236,   1869,   2501,   3134},
            {-37,   1231,   1861,   2491,   3121},
            {-36,   1226,   1853,   2481,   3108},
            {-35,   1221,   1845,   2470,   3095},
            {-34,   1215,   1838,   2460,   3082},
            {-33,   1210,   1830,   2449,   3069},
            {-32,   1205,   1822,   2439,   3056},
            {-31,   1200,   1814,   2429,   3043},
            {-30,   1194,   1806,   2418,   3030},
            {-29,   1189,   1798,   2408,   3017},
            {-28,   1184,   1790,   2397,   3004},
            {-27,   1178,   1783,   2387,   2991},
            {-26,   1173,   1775,   2376,   2978},
            {-25,   1168,   1767,   2366,   2965},
            {-24,   1162,   1759,   2355,   2952},
            {-23,   1157,   1751,   2345,   2938},
            {-22,   1152,   1743,   2334,   2925},
            {-21,   1146,   1735,   2324,   2912},
            {-20,   1141,   1727,   2313,   2899},
            {-19,   1136,   1719,   2302,   2886},
            {-18,   1130,   1711,   2292,   2873},
            {-17,   1125,   1703,   2281,   2859},
            {-16,   1120,   1695,   2271,   2846},
            {-15,   1114,   1687,   2260,   2833},
            {-14,   1109,   1679,   2250,   2820},
            {-13,   1104,   1671,   2239,   2807},
            {-12,   1098,   1663,   2228,   2793},
            {-11,   1093,   1656,   2218,   2780},
            {-10,   1088,   1648,   2207,   2767},
            {-9,  1082,   1639,   2197,   2754},
            {-8,  1077,   1631,   2186,   2740},
            {-7,  1072,   1623,   2175,   2727},
            {-6,  1066,   1615,   2164,   2714},
            {-5,  1061,   1607,   2154,   2700},
            {-4,  1055,   1599,   2143,   2687},
            {-3,  1050,   1591,   2132,   2674},
            {-2,  1044,   1583,   2122,   2660},
            {-1,  1039,   1575,   2111,   2647},
            {0,   1034,   1567,   2100,   2633},
            {1,   1028,  1559,   2089,   2620},
            {2,   1023,  1551,   2079,   2607},
            {3,   1017,  1543,   2068,   2593},
            {4,   1012,  1535,   2057,   2580},
            {5,   1007,  1527,   2047,   2567},
            {6,   1001,  1519,   2036,   2553},
            {7,   996,    1511,   2025,   2540},
            {8,   990,    1502,   2014,   2527},
            {9,   985,   1494,   2004,   2513},
            {10,  980,   1486,   1993,   2500},
            {11,  974,   1478,   1982,   2486},
            {12,  969,   1470,   1971,   2473},
            {13,  963,   1462,   1961,   2459},
            {14,  958,   1454,   1950,   2446},
            {15,  952,   1446,   1939,   2433},
            {16,  947,   1438,   1928,   2419},
            {17,  941,   1430,   1918,   2406},
            {18,  936,   1421,   1907,   2392},
            {19,  931,   1413,   1896,   2379},
            {20,  925,   1405,   1885,   2365},
            {21,  920,   1397,   1874,   2352},
            {22,  914,   1389,   1864,   2338},
            {23,  909,   1381,   1853,   2325},
            {24,  903,   1373,   1842,   2311},
            {25,  898,   1365,   1831,   2298},
            {26,  892,   1356,   1820,   2285},
            {27,  887,   1348,   1810,   2271},
            {28,  882,   1340,   1799,   2258},
            {29,  876,   1332,   1788,   2244},
            {30,  871,   1324,   1777,   2231},
            {31,  865,   1316,   1766,   2217},
            {32,  860,   1308,   1756,   2204},
            {33,  854,   1299,   1745,   2190},
            {34,  849,   1291,   1734,   2176},
            {35,  843,   1283,   1723,   2163},
            {36,  838,   1275,   1712,   2149},
            {37,  832,   1267,   1701,   2136},
            {38,  827,   1258,   1690,   2122},
            {39,  821,   1250,   1679,   2108},
            {40,  816,   1242,   1668,   2095},
            {41,  810,   1234,   1657,   2081},
            {42,  804,   1225,   1646,   2067},
            {43,  799,   1217,   1635,   2054},
            {44,  793,   1209,   1624,   2040},
            {45,  788,   1201,   1613,   2026},
            {46,  782,   1192,   1602,   2012},
            {47,  777,   1184,   1591,   1999},
            {48,  771,   1176,   1580,   1985},
            {49,  766,   1167,   1569,   1971},
            {50,  760,   1159,   1558,   1958},
            {51,  754,   1151,   1547,   1944},
            {52,  749,   1143,   1536,   1930},
            {53,  743,   1134,   1525,   1916},
            {54,  738,   1126,   1514,   1902},
            {55,  732,   1118,   1503,   1888},
            {56,  726,   1109,   1492,   1875},
            {57,  721,   1101,   1481,   1861},
            {58,  715,   1093,   1470,   1847},
            {59,  710,   1084,   1459,   1833},
            {60,  704,   1076,   1448,   1819},
            {61,  698,   1067,   1436,   1805},
            {62,  693,   1059,   1425,   1791},
            {63,  687,   1051,   1414,   1777},
            {64,  681,   1042,   1403,   1763},
            {65,  676,   1034,   1391,   1749},
            {66,  670,   1025,   1380,   1735},
            {67,  664,   1017,   1369,   1721},
            {68,  659,   1008,   1358,   1707},
            {69,  653,   1000,   1346,   1693},
            {70,  647,    991,   1335,   1679},
            {71,  642,    983,   1324,   1665},
            {72,  636,    974,   1313,   1651},
            {73,  630,    966,   1301,   1637},
            {74,  625,    957,   1290,   1623},
            {75,  619,    949,   1279,   1609},
            {76,  613,    941,   1268,   1595},
            {77,  608,    932,   1257,   1581},
            {78,  602,    924,   1245,   1567},
            {79,  596,    915,   1234,   1553},
            {80,  591,    907,   1223,   1539},
            {81,  585,    898,   1212,   1525},
            {82,  579,    890,   1201,   1511},
            {83,  574,    881,   1189,   1497},
            {84,  568,    873,   1178,   1483},
            {85,  562,    865,   1167,   1469},
            {86,  557,    856,   1155,   1455},
            {87,  551,    848,   1144,   1441},
            {88,  545,    839,   1133,   1427},
            {89,  539,    831,   1122,   1413},
            {90,  534,    822,   1110,   1399},
            {91,  528,    814,   1099,   1385},
            {92,  522,    805,   1088,   1371},
            {93,  517,    797,   1076,   1356},
            {94,  511,    788,   1065,   1342},
            {95,  505,    779,   1054,   1328},
            {96,  499,    771,   1042,   1314},
            {97,  494,    762,   1031,   1300},
            {98,  488,    754,   1020,   1286},
            {99,  482,    745,   1008,   1272},
            {100, 476,    737,    997,   1257},
            {101, 471,    728,    986,   1243},
            {102, 465,    720,    974,   1229},
            {103, 459,    711,    963,   1215},
            {104, 453,    702,    951,   1201},
            {105, 448,    694,    940,   1186},
            {106, 442,    685,    929,   1172},
            {107, 436,    677,    917,   1158},
            {108, 430,    668,    906,   1144},
            {109, 425,    660,    895,   1130},
            {110, 419,    651,    883,   1115},
            {111, 413,    642,    872,   1101},
            {112, 407,    634,    860,   1087},
            {113, 401,    625,    849,   1073},
            {114, 396,    617,    837,   1058},
            {115, 390,    608,    826,   1044},
            {116, 384,    599,    814,   1030},
            {117, 378,    591,    803,   1015},
            {118, 372,    582,    791,   1001},
            {119, 367,    573,    780,   987},
            {120, 361,    565,    769,   973},
            {121, 355,    556,    757,   958},
            {122, 349,    547,    745,   944},
            {123, 343,    539,    734,   929},
            {124, 337,    530,    722,   915},
            {125, 332,    521,    711,   901},
            {126, 326,    513,    699,   886},
            {127, 320,    504,    688,   872},
            {128, 314,    495,    676,   858},
            {129, 308,    487,    665,   843},
            {130, 302,    478,    653,   829},
            {131, 296,    469,    642,   814},
            {132, 291,    460,    630,   800},
            {133, 285,    452,    618,   786},
            {134, 279,    443,    607,   771},
            {135, 273,    434,    595,   757},
            {136, 267,    425,    584,   742},
            {137, 261,    416,    572,   728},
            {138, 255,    408,    560,   713},
            {139, 249,    399,    549,   699},
            {140, 243,    390,    537,   684},
            {141, 237,    381,    525,   670},
            {142, 231,    372,    514,   655},
            {143, 225,    363,    502,   640},
            {144, 219,    354,    490,   626},
            {145, 213,    346,    479,   611},
            {146, 207,    337,    467,   597},
            {147, 201,    328,    455,   582},
            {148, 195,    319,    443,   568},
            {149, 189,    310,    432,   553},
            {150, 183,    301,    420,   538}};

        /// <summary>
        /// Every member is static, so the empty constructor has nothing to set up.
        /// </summary>
        public TemperatureLookup()
        {
        
        }

        /// <summary>
        /// Maps a voltage in volts to degrees Celsius using the gain-0 column. Example: 0.9 V
        /// becomes 900 mV, which lies between 903 mV at 24 C and 898 mV at 25 C. The ratio is (900
        /// - 903) / (898 - 903) = 0.6, so the result is 24.6 C.
        /// </summary>
        public static double lookupGainZeroTemperature(double v_measured)
        {
            //Convert volts to millivolts
            v_measured *= MILLIVOLTS_PER_VOLT;


            // An exact zero reading returns 0 C before the clamps run, instead of the 150 C that
            // any other value below the table's range would give.
            if (v_measured == 0) { return 0; }

            // At or above 1299 mV, the -50 C value, the reading is colder than the table covers
            // and -50 is returned.
            if (v_measured >= lookup_table[0, 1])
            {
                return lookup_table[0, 0];
            }

            // At or below the 150 C value of 183 mV, 150 is returned.
            if (v_measured <= lookup_table[200, 1])
            {
                return lookup_table[200, 0];
            }

            int i = 0;
            // The scan starts at the cold end. After both clamps the value lies strictly between
            // row 0 and row 200, so some adjacent pair brackets any ordinary number; a NaN input
            // fails every comparison and falls through to the exception.
            for (; i < TABLE_SIZE - 1; i++)
            {
                //the lookup is reversed since we are looking for
                //the temp which requires largest row index to be index 0
                if (v_measured <= lookup_table[i, 1] &&
                    v_measured >= lookup_table[i + 1, 1])
                {

                    double t_low = lookup_table[i, 0];
                    double t_high = lookup_table[i + 1, 0];
                    double v_low = lookup_table[i, 1];
                    double v_high = lookup_table[i + 1, 1];

                    // The names follow temperature, so v_low is the colder row and the higher
                    // voltage. Numerator and denominator are both zero or negative, giving a ratio
                    // from 0 at row i to 1 at row i + 1. Because adjacent rows differ by exactly
                    // one degree, the ratio is also the fractional part added to t_low.
                    double ratio = (v_measured - v_low) / (v_high - v_low);
                    double temperature = t_low + ratio * (t_high - t_low);

                    return temperature;
                }
            }

            // Reached only when no pair brackets the input, for example NaN.
            throw new Exception("Failure in table lookup for sensor temperature");
        }

        //convert an arbitrary temperature given by the caller into a W_BGCompensation
        //value
        public static double lookupGainZeroVoltage(double temperature)
        {
            // At or below -50 C the -50 C row is used, returning 1.299 V.
            if (temperature <= lookup_table[0, 0])
            {
                return lookup_table[0, 1] / MILLIVOLTS_PER_VOLT;
            }

            // At or above 150 C the 150 C row is used, returning 0.183 V.
            if (temperature >= lookup_table[200, 0])
            {
                return lookup_table[200, 1] / MILLIVOLTS_PER_VOLT;
            }

            int i = 0;
            // Temperature rises row by row, so the scan finds the first pair with t_low ≤
            // temperature ≤ t_high. A whole degree such as 25 first matches the pair 24 to 25,
            // where it is the upper end and the ratio is 1, so the exact table value still comes
            // back.
            for (; i < TABLE_SIZE - 1; i++)
            {

                if (temperature >= lookup_table[i, 0] &&
                    temperature <= lookup_table[i + 1, 0])
                {

                    double t_low = lookup_table[i, 0];
                    double t_high = lookup_table[i + 1, 0];
                    double v_low = lookup_table[i, 1];
                    double v_high = lookup_table[i + 1, 1];

                    // Example: 24.6 C lies between 24 C (903 mV) and 25 C (898 mV). A ratio of 0.6
                    // gives 903 + 0.6 × (898 - 903) = 900 mV, returned as 0.9 V, which inverts the
                    // gain-0 temperature example.
                    double ratio = (temperature - t_low) / (t_high - t_low);
                    double v_result = v_low + ratio * (v_high - v_low);

                    return v_result / MILLIVOLTS_PER_VOLT;
                }
            }

            // Reached only when no pair brackets the input, for example a NaN temperature.
            throw new Exception("Failure in table lookup for sensor voltage");
        }

        /// <summary>
        /// Uses the same steps as the gain-0 conversion but reads column 3, whose millivolt values
        /// are larger and fall faster per degree. Example: 2.0 V is 2000 mV, between 2004 mV at 9 C
        /// and 1993 mV at 10 C. The ratio is (2000 - 2004) / (1993 - 2004) ≈ 0.364, giving about
        /// 9.36 C.
        /// </summary>
        public static double lookupGainTwoTemperature(double v_measured)
        {
            //Convert volts to millivolts
            v_measured *= MILLIVOLTS_PER_VOLT;


            // As with gain 0, a zero reading returns 0 C ahead of the clamps.
            if (v_measured == 0) { return 0; }

            // The clamp thresholds come from column 3: 2616 mV or more gives -50 C, and 420 mV or
            // less gives 150 C.
            if (v_measured >= lookup_table[0, 3])
            {
                return lookup_table[0, 0];
            }

            if (v_measured <= lookup_table[200, 3])
            {
                return lookup_table[200, 0];
            }

            int i = 0;
            // After the clamps a bracketing pair always exists unless the input is NaN, which
            // reaches the exception below.
            for (; i < TABLE_SIZE - 1; i++)
            {
                //the lookup is reversed since we are looking for
                //the temp which requires largest row index to be index 0
                if (v_measured <= lookup_table[i, 3] &&
                    v_measured >= lookup_table[i + 1, 3])
                {

                    double t_low = lookup_table[i, 0];
                    double t_high = lookup_table[i + 1, 0];
                    double v_low = lookup_table[i, 3];
                    double v_high = lookup_table[i + 1, 3];

                    // v_low is the colder row's larger value, so the ratio again runs from 0 to 1
                    // across the pair.
                    double ratio = (v_measured - v_low) / (v_high - v_low);
                    double temperature = t_low + ratio * (t_high - t_low);

                    return temperature;
                }
            }

            throw new Exception("Failure in table lookup for sensor temperature");
        }

        //convert an arbitrary temperature given by the caller into a W_BGCompensation
        //value
        public static double lookupGainTwoVoltage(double temperature)
        {
            // The ends come from column 3, returning 2.616 V at -50 C and 0.42 V at 150 C.
            if (temperature <= lookup_table[0, 0])
            {
                return lookup_table[0, 3] / MILLIVOLTS_PER_VOLT;
            }

            if (temperature >= lookup_table[200, 0])
            {
                return lookup_table[200, 3] / MILLIVOLTS_PER_VOLT;
            }

            int i = 0;
            // Between whole degrees the voltage is linear in the fractional part. For example, 9.5
            // C gives 2004 + 0.5 × (1993 - 2004) = 1998.5 mV, returned as 1.9985 V.
            for (; i < TABLE_SIZE - 1; i++)
            {

                if (temperature >= lookup_table[i, 0] &&
                    temperature <= lookup_table[i + 1, 0])
                {

                    double t_low = lookup_table[i, 0];
                    double t_high = lookup_table[i + 1, 0];
                    double v_low = lookup_table[i, 3];
                    double v_high = lookup_table[i + 1, 3];

                    double ratio = (temperature - t_low) / (t_high - t_low);
                    double v_result = v_low + ratio * (v_high - v_low);

                    return v_result / MILLIVOLTS_PER_VOLT;
                }
            }

            // Reached only when no pair brackets the input, for example a NaN temperature.
            throw new Exception("Failure in table lookup for sensor voltage");
        }
    }
}
