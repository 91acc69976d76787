// Stands in for ZXing.Net.Mobile: the headless phone's camera scanner; a scan is a dialog of kind Scan that the phone answers (`scan TEXT`).
using System.Threading.Tasks;
using Xamarin.Forms.Headless;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }
        public string CancelButtonText { get; set; } = "Cancel";

        public Task<Result> Scan() => Scan(MobileBarcodeScanningOptions.Default);

        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var d = new Dialog { Kind = DialogKind.Scan, Title = TopText, Message = BottomText, Cancel = CancelButtonText };
            var text = await Dialogs.Show(d).ConfigureAwait(false);
            return text == null || text == CancelButtonText ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    static class Namespace { } // the app imports the namespace only
}
