/*
 * Tallies RFID reads for a scanning screen, keeping one ScannedTag per distinct tag ID with its
 * latest RSSI and its read count.
 */
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Services;
using System.Collections.ObjectModel;
using System.Linq;

namespace TellaVio.Handheld.ViewModels
{
    public class ReadTagsViewModel : ScannableViewModel
    {
        private readonly ISystemSound systemSound;

        private int totalCount;
        public ObservableCollection<ScannedTag> scannedTags = new ObservableCollection<ScannedTag>();

        public ReadTagsViewModel(ScanModesViewModel scanModesViewModel, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.systemSound = systemSound;
        }

        public int TotalCount
        {
            get { return totalCount; }
            set { SetProperty(ref totalCount, value); }
        }

        public ObservableCollection<ScannedTag> ScannedTags
        {
            get { return scannedTags; }
            set { SetProperty(ref scannedTags, value); }
        }

        /// <summary>
        /// Every read beeps. The lookup is a linear search by TagID, so a repeat read updates RSSI
        /// and ReadCount in place, and TotalCount counts distinct tags. For example, reads A, A, B
        /// give TotalCount 2 and a ReadCount of 2 for A.
        /// </summary>
        public void AddTag(string tagId, int rssi)
        {
            systemSound.SystemSound(SoundType.BARCODE_SCANNED);

            var tag = scannedTags.FirstOrDefault(p => p.TagID == tagId);

            if (tag == null)
            {
                tag = new ScannedTag()
                {
                    TagID = tagId,
                    RSSI = rssi,
                    ReadCount = 1
                };

                ScannedTags.Add(tag);
                TotalCount++;
            }
            else
            {
                tag.RSSI = rssi;
                tag.ReadCount++;
            }
        }
    }
}
