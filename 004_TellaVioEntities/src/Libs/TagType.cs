/*
 * String constants labelling how an item is tagged, kept as ready-to-show text.
 */
namespace TellaVio.Entities.Libs
{
    public class TagType
    {
        public const string NOTTAGGED = "Not Tagged";
        public const string TAGGED = "Tagged";
        public const string GPSTAG = "GPS Tag";
        public const string VALLEVIK = "V-Tag";
        public const string PASSIVETAG = "Passive Tag";
    }
}
