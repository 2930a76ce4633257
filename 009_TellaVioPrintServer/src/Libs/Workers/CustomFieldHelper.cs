/*
 * Resolves generic custom field slots to display names. GetCustomFieldNameValue returns the Value
 * of the first custom field whose Name matches exactly, or the given local name when none does.
 * CustomFieldNameIsVisible is true only for a match with Display set.
 */
using TellaVio.Entities;
using System.Collections.Generic;
using System.Linq;

namespace TellaVio.PrintServer.Libs.Workers
{

    public class CustomFieldHelper
    {
        public static string GetCustomFieldNameValue(string name, string localValue, List<CustomField> customfieldnames)
        {
            var toReturn = localValue;
            var match = customfieldnames.FirstOrDefault<CustomField>(p => p.Name == name);
            if (match != null)
            {
                toReturn = match.Value;
            }
            return toReturn;
        }
        public static bool CustomFieldNameIsVisible(string name, List<CustomField> customfieldnames)
        {
            var match = customfieldnames.FirstOrDefault<CustomField>(p => p.Name == name);
            return match != null && match.Display;
        }
    }
}
