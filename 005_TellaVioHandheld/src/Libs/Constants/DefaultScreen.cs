/*
 * Internal display strings for the two default screen choices: Scan Room and Assets.
 */
namespace TellaVio.Handheld.Libs.Constants
{
    class DefaultScreen
    {
        public const string SCANROOMSCREEN = "Scan Room";
        public const string ASSETSSCREEN = "Assets";
    }
}
