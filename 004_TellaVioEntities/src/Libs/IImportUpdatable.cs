/*
 * Receives progress as an integer percent through a single callback.
 */
namespace TellaVio.Entities.Libs
{
    public interface IImportUpdatable
    {
        void UpdatePercentDone(int percent);
    }
}
