/*
 * Turns a reader's signal value for one tag into a 0–100 Strength and an Rssi text for display,
 * beeping through ISystemSound when the tag is heard.
 */
using TellaVio.Handheld.Services;
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.ViewModels
{
    public class FindViewModel : BaseViewModel
    {
        private readonly ISystemSound systemSound;

        private string rfidTag;
        private string name;
        private double strength;
        private string rssi = string.Empty;

        public FindViewModel(ISystemSound systemSound)
        {
            this.systemSound = systemSound;
        }

        public string RfidTag
        {
            get { return rfidTag; }
            set { SetProperty(ref rfidTag, value); }
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public double Strength
        {
            get { return strength; }
            set { SetProperty(ref strength, value); }
        }

        public string Rssi
        {
            get { return rssi; }
            set { SetProperty(ref rssi, value); }
        }

        public void SetStrength(int rssi, bool isStrength)
        {
            if (!isStrength)
            {
                // The raw reading is shifted by 106, clamped to -90..-30 and mapped linearly. For
                // example, raw 46 gives -60, and 100 * 30 / 60 = 50. The math is integer, so raw
                // 17 (-89) gives 1, not 1.67.
                rssi = rssi - 106;

                if (rssi < -90)
                    Strength = 0;
                else if (rssi > -30)
                    Strength = 100;
                else
                    Strength = 100 * (rssi + 90) / 60;

                Rssi = rssi.ToString();

                // There is no beep at strength 0, that is, when the shifted value is -90 or lower.
                if (Strength > 0)
                    systemSound.SystemSound(SoundType.BARCODE_SCANNED);
            }
            else
            {
                // With isStrength set, the value is already a strength and is used unchanged, and
                // the beep is unconditional.
                Strength = rssi;
                Rssi = rssi.ToString();
                systemSound.SystemSound(SoundType.BARCODE_SCANNED);
            }
        }
    }
}
