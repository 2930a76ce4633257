using System.Collections.Generic;

namespace TellaVio.Entities
{
    /// <summary>
    /// Label and display settings of one of the asset's custom fields; CustomFieldValues holds its pick list, if any.
    /// </summary>
    public class CustomField : BusEntity
    {
        public string Name { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
        public bool Display { get; set; }
        public short DisplayIndex { get; set; }
        public bool UIEditable { get; set; }
        public bool HandheldDisplay { get; set; }
        public string HandheldValue { get; set; }
        public short HandheldDisplayIndex { get; set; }
        public string DataType { get; set; }

        public List<CustomFieldValue> CustomFieldValues { get; set; } = new List<CustomFieldValue>();
    }
}
