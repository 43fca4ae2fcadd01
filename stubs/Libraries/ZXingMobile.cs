// Stand-in for ZXing.Net.Mobile's Android library (namespace ZXing.Mobile): the scanning options
// type, so that the namespace the app imports exists; nothing here scans.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
    }
}
