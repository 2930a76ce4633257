/*
 * An empty class with only a parameterless constructor and no state.
 */
namespace TellaVio.RADS.Libs
{
    public class DataCache
    {
        public DataCache()
        {
        }
    }
}
