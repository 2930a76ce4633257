/*
 * Wraps one UpdateFeatureListMessageType value, set by the constructor and kept in a public,
 * writable field.
 */
namespace Seagull.License.Edition
{
    public class UpdateFeatureListMessage
    {
        public UpdateFeatureListMessageType type;

        public UpdateFeatureListMessage(UpdateFeatureListMessageType _type)
        {
            this.type = _type;
        }
    }
}
