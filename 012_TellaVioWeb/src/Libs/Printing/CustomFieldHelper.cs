/*
 * Static lookups over a custom field list matched by exact Name: one returns the field's Value in
 * place of a default label, the other reports whether the field exists with Display set.
 */
using TellaVio.Entities;
using System.Collections.Generic;
using System.Linq;

namespace TellaVio.Web.Libs.Printing
{
    public class CustomFieldHelper
    {
        public static string GetCustomFieldNameValue(string name, string localValue, List<CustomField> customfieldnames)
        {
            var customValue = localValue;

            // The first field whose Name matches wins; with no match, localValue comes back
            // unchanged.
            var customField = customfieldnames.FirstOrDefault(p => p.Name == name);
            if (customField != null)
            {
                customValue = customField.Value;
            }

            return customValue;
        }

        public static bool CustomFieldNameIsVisible(string name, List<CustomField> customfieldnames)
        {
            var customField = customfieldnames.FirstOrDefault(p => p.Name == name);

            return customField != null && customField.Display == true;

        }

    }
}
