namespace TellaVio.Entities
{
    /// <summary>
    /// One pick-list entry of the custom field named by CustomFieldName.
    /// </summary>
    public class CustomFieldValue : BusEntity
    {
        public string Value { get; set; }
        public byte DisplayIndex { get; set; }
        public string CustomFieldName { get; set; }
    }
}
