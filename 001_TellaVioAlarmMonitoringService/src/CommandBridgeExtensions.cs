/*
 * Pulls one field out of a delimited string for any command bridge: colon for command text, space
 * for responses, vertical bar for bar responses. All three share one splitter, which returns the
 * field at a zero-based index, or an empty string when the index is past the last field.
 */
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;
using System;

namespace TellaVio.AlarmMonitoringService
{
    public static class CommandBridgeExtensions
    {
        public static string GetCommandTextValue(this ICommandBridge bridge, string commandText, int index)
        {
            return GetValueFromString(commandText, ':', index);
        }

        public static string GetResponseValue(this ICommandBridge bridge, string commandText, int index)
        {
            return GetValueFromString(commandText, ' ', index);
        }

        public static string GetBarResponseValue(this ICommandBridge bridge, string commandText, int index)
        {
            return GetValueFromString(commandText, '|', index);
        }

        private static string GetValueFromString(string fromString, char split, int index)
        {
            string[] chunks = fromString.Split(split);
            // For example, "T1:ACC" at index 1 gives "ACC" and at index 3 gives an empty string; a
            // negative index throws IndexOutOfRangeException.
            if (chunks.Length > index && chunks[index] != null)
            {
                return chunks[index];
            }

            return string.Empty;
        }
    }
}
