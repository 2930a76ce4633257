/*
 * Display strings for where batch sync downloads happen: handheld or server.
 */
namespace TellaVio.Handheld.Libs.Constants
{
    public class BatchSyncDownload
    {
        public const string ONHANDHELD = "On Handheld";
        public const string ONSERVER = "On Server";
    }
}
