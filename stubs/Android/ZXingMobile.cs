// Stand-in for ZXing.Net.Mobile's scanning options: builds the real ZXing.Net MultiFormatReader.
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    /// <summary>
    /// Only TryHarder and PossibleFormats reach the reader's hints; the other options change
    /// nothing here.
    /// </summary>
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
        public bool UseNativeScanning { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int InitialDelayBeforeAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }

        public MultiFormatReader BuildMultiFormatReader()
        {
            var hints = new Dictionary<DecodeHintType, object>();
            if (TryHarder == true) hints[DecodeHintType.TRY_HARDER] = true;
            if (PossibleFormats.Count > 0) hints[DecodeHintType.POSSIBLE_FORMATS] = PossibleFormats;
            var reader = new MultiFormatReader();
            reader.Hints = hints;
            return reader;
        }
    }
}
