/*
 * Holds static lookup tables and helpers for inventory items. Two tables pair an invariant type or
 * category name with its localized resource string, and one shared linear search translates either
 * way. A group of helpers keyed by a tracking name ("Pages", "Meters", "Inches" and so on)
 * converts stored usage figures to and from display units and picks how many decimals to show.
 * GenerateUsageTrackingText combines these to build the used/maximum or percentage text for an
 * item association row. The class keeps no mutable state.
 */
using System;

using Maestro.Properties;
using Seagull.Framework.Utility;

namespace Maestro
{
    public static class InventoryUtility
    {
        /// <summary>
        /// Builds both tables once, on first use of the class. Column 0 holds the invariant name
        /// and column 1 the resource string read at that moment, so the localized column keeps
        /// whatever the resources returned then.
        /// </summary>
        static InventoryUtility()
        {
            mapType = new string[,]
            {   { "Paper", Resources._Paper },
                { "Labels", Resources._Labels },
				{ "Tags", Resources._Tags },
                { "Cards", Resources._Cards },
				{ "Ink", Resources._Ink },
				{ "Toner", Resources._Toner },
				{ "Ribbon", Resources._Ribbon },
				{ "Dye", Resources._Dye },
				{ "Print Head", Resources._PrintHead },
				{ "Cutter", Resources._Cutter },
				{ "Stacker", Resources._Stacker },
				{ "Rewinder", Resources._Rewinder },
				{ "Keyboard", Resources._Keyboard },
				{ "Memory Card", Resources._MemoryCard },
                { "Font Card", Resources._FontCard }
			};

            mapCategory = new string[,]
            {   { "Media", Resources._Media },
				{ "Pigment", Resources._Pigment },
				{ "Hardware", Resources._Hardware }
			};
        }

        public static class EstimatedMaximumDefaults
        {
            public const double Pages = 500;
            public const double Days = 324000;
            public const double Weeks = 302400;
            public const double Meters = 100000;
            public const double Centimenter = 100000;
            public const double Feet = 304800;
            public const double Inches = 254000;
        }

        #region Type Map

        private static readonly string[,] mapType;

        /// <summary>
        /// Scans column 1 (localized) case-insensitively and returns the invariant name in column 0
        /// of the first matching row. Text that matches no row comes back unchanged, so custom
        /// names pass through as they are.
        /// </summary>
        private static string GetUnlocalizedFromMap(string[,] map, string text)
        {
            for (int i = map.GetLowerBound(0); i <= map.GetUpperBound(0); i++)
            {
                if (StringUtility.EqualInvariantCultureIgnoreCase(map[i, 1], text))
                    return map[i, 0];
            }

            return text;
        }

        /// <summary>
        /// Mirror of GetUnlocalizedFromMap: matches column 0 and returns column 1. For example,
        /// "print head" yields Resources._PrintHead, while "Widget" is returned as "Widget".
        /// </summary>
        private static string GetLocalizedFromMap(string[,] map, string text)
        {
            for (int i = map.GetLowerBound(0); i <= map.GetUpperBound(0); i++)
            {
                if (StringUtility.EqualInvariantCultureIgnoreCase(map[i, 0], text))
                    return map[i, 1];
            }

            return text;
        }

        /// <summary>
        /// True when the text matches either column of any row, so both the invariant and the
        /// localized spelling count as predefined.
        /// </summary>
        private static bool IsKnownFromMap(string[,] map, string text)
        {
            for (int i = map.GetLowerBound(0); i <= map.GetUpperBound(0); i++)
            {
                if (StringUtility.EqualInvariantCultureIgnoreCase(map[i, 0], text))
                    return true;

                if (StringUtility.EqualInvariantCultureIgnoreCase(map[i, 1], text))
                    return true;
            }

            return false;
        }

        public static string GetUnlocalizedItemType(string localizedType)
        {
            return GetUnlocalizedFromMap(mapType, localizedType);
        }

        public static string GetLocalizedItemType(string unlocalizedType)
        {
            return GetLocalizedFromMap(mapType, unlocalizedType);
        }

        /// <summary>
        /// Only the type table is searched; categories have no matching check.
        /// </summary>
        public static bool IsPredefinedItemType(string type)
        {
            return IsKnownFromMap(mapType, type);
        }

        #endregion


        #region Category Map

        /// <summary>
        /// Built in the static constructor; the same lookup helpers serve it with its three rows.
        /// </summary>
        private static readonly string[,] mapCategory;

        public static string GetUnlocalizedItemCategory(string localizedCategory)
        {
            return GetUnlocalizedFromMap(mapCategory, localizedCategory);
        }

        public static string GetLocalizedItemCategory(string unlocalizedCategory)
        {
            return GetLocalizedFromMap(mapCategory, unlocalizedCategory);
        }

        #endregion


        #region Tracking

        /// <summary>
        /// Tracking names are matched by an exact, case-sensitive switch. A null or unrecognized
        /// name falls to the default branch and returns 0.
        /// </summary>
        public static double GetEstimatedMaximumDefault(string tracking)
        {
            switch (tracking)
            {
                case "Pages":
                    return EstimatedMaximumDefaults.Pages;

                case "Days":
                    return EstimatedMaximumDefaults.Days;

                case "Weeks":
                    return EstimatedMaximumDefaults.Weeks;

                case "Meters":
                    return EstimatedMaximumDefaults.Meters;

                case "Centimeters":
                    return EstimatedMaximumDefaults.Centimenter;

                case "Feet":
                    return EstimatedMaximumDefaults.Feet;

                case "Inches":
                    return EstimatedMaximumDefaults.Inches;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Lengths are stored in millimetres: 2 Feet becomes 2 × 25.4 × 12 = 609.6, and 3
        /// Centimeters becomes 30. Pages pass through unchanged. An unknown tracking name returns 0
        /// whatever the input value.
        /// </summary>
        public static double ConvertToBaseUnits(string tracking, double value)
        {
            switch (tracking)
            {
                case "Pages":
                    return value;

                case "Days":
                    return value * 3600;

                case "Weeks":
                    return value * 7 * 3600;

                case "Meters":
                    return value * 1000;

                case "Centimeters":
                    return value * 10;

                case "Feet":
                    return value * 25.4 * 12;

                case "Inches":
                    return value * 25.4;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Exact inverse of ConvertToBaseUnits for each tracking name, so a value converted one way
        /// and back is unchanged; 609.6 under "Feet" gives 2. Unknown names return 0.
        /// </summary>
        public static double ConvertToTrackingUnits(string tracking, double value)
        {
            switch (tracking)
            {
                case "Pages":
                    return value;

                case "Days":
                    return value / 3600;

                case "Weeks":
                    return value / (7 * 3600);

                case "Meters":
                    return value / 1000;

                case "Centimeters":
                    return value / 10;

                case "Feet":
                    return value / (25.4 * 12);

                case "Inches":
                    return value / 25.4;

                default:
                    return 0;
            }
        }

        public static int GetDecimalPlacesForTotal(string tracking)
        {
            return GetDecimalPlacesForLevel(tracking, null);
        }

        /// <summary>
        /// A "PercentageRemaining" display always gets one decimal, whatever the tracking.
        /// Otherwise Centimeters and Inches get 1, Meters and Feet get 2, and every other tracking,
        /// including null, gets 0.
        /// </summary>
        public static int GetDecimalPlacesForLevel(string tracking, string displayAs)
        {
            if (displayAs != null)
            {
                if (displayAs == "PercentageRemaining")
                    return 1;
            }

            switch (tracking)
            {
                case "Centimeters":
                case "Inches":
                    return 1;

                case "Meters":
                case "Feet":
                    return 2;
            }

            return 0;
        }

        /// <summary>
        /// Adds the row's optional usage adjustment to the dataset's usage total before converting.
        /// Both figures are therefore in base units, and only the sum is converted to tracking
        /// units.
        /// </summary>
        public static double GetAssociatedItemUsed(NetworkDataSet dataSet, NetworkDataSet.ItemAssociationRow associationRow)
        {
            double used = dataSet.GetAssociatedItemUsed(associationRow);

            if (associationRow.IsUsageLevelAdjustmentNull() == false)
                used += associationRow.UsageLevelAdjustment;

            return ConvertToTrackingUnits(associationRow.Tracking, used);
        }

        /// <summary>
        /// Returns an empty string unless tracking is enabled and a positive maximum is set. An
        /// unrecognized DisplayAs also leaves the text empty.
        /// </summary>
        public static string GenerateUsageTrackingText(NetworkDataSet dataSet,
            NetworkDataSet.ItemAssociationRow associationRow,
            NetworkDataSet.ItemDefinitionRow definitionRow)
        {
            string text = "";

            #region UsageLevelMaximum

            if ((associationRow.TrackingEnabled) &&
                (associationRow.IsUsageLevelMaximumNull() == false) &&
                (associationRow.UsageLevelMaximum > 0))
            {
                double maximum = ConvertToTrackingUnits(associationRow.Tracking, associationRow.UsageLevelMaximum);
                double used = GetAssociatedItemUsed(dataSet, associationRow);

                switch (definitionRow.DisplayAs)
                {
                    case "LifetimeRemaining":
                    case "LengthRemaining":
                        {
                            // Remaining is clamped at zero. With maximum 100 and used 30 the text
                            // is "70/100"; with used 120 it is "0/100".
                            double remaining = (maximum > used) ? maximum - used : 0;
                            text = String.Format("{0:N0}/{1:N0}", remaining, maximum);
                        }
                        break;

                    case "LifetimeUsed":
                    case "LengthUsed":
                        text = String.Format("{0:N0}/{1:N0}", used, maximum);
                        break;

                    case "PercentageRemaining":
                        // The maximum is known to be above zero here, so the division is safe.
                        // Used 30 of 100 gives "70%", and overuse gives "0%" rather than a
                        // negative value. N0 rounds to whole numbers in the current culture.
                        double percent = (used >= maximum) ? 0 : (maximum - used) / maximum * 100;
                        text = String.Format("{0:N0}%", percent);
                        break;
                }
            }

            #endregion

            return text;
        }

        #endregion


        #region Conversion (Time)

        /// <summary>
        /// One day is 24 × 60 × 60 = 86400 seconds, so 1.5 days returns 129600.
        /// </summary>
        public static double DaysToSeconds(double days)
        {
            return days * 24 * 60 * 60;
        }

        public static double HoursToSeconds(double hours)
        {
            return hours * 60 * 60;
        }

        public static double SecondsToDays(double seconds)
        {
            return seconds / (24 * 60 * 60);
        }

        public static double SecondsToHours(double seconds)
        {
            return seconds / (60 * 60);
        }

        #endregion
    }
}
