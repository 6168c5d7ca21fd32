/*
 * Adapts the PAX rear scanner to the barcode reader service. The constructor builds a Scanner
 * whose reads call OnBarcodeScanned, which raises BarcodeRead for subscribers. PowerOn starts a
 * scan session, so reads arrive only after it has been called.
 */
namespace MelveDex.Plugin.SytaRen.PAX.Droid
{
    using MelveDex.Plugin.SytaRen.PAX.Droid.Neptune;
    using Com.Pax.Dal;
    using MelveDex.Domain;
    using MelveDex.Domain.ExternalAccessoryManagement;

    public class BarcodeReader : IBarcodeReaderService
    {
        private EAManagement eaManagement;
        private Scanner scanner;

        public BarcodeReader(IEAManagement eaManagement, IDAL neptuneDal)
        {
            // The as cast leaves this field null when the object passed in is not an EAManagement.
            this.eaManagement = eaManagement as EAManagement;
            this.scanner = new Scanner(neptuneDal, Com.Pax.Dal.Entity.EScannerType.Rear, this.OnBarcodeScanned);
        }

        public event BarcodeEventHandler BarcodeRead;

        public bool OverrideScanEvent()
        {
            return true;
        }

        public void PowerOff()
        {
        }

        public void PowerOn()
        {
            this.scanner.Scan();
        }

        public void SetMode(ScanMode mode)
        {

        }

        public void OnBarcodeScanned(string code, BarcodeType type)
        {
            PluginLogger.Log(LoggingLevel.INFORMATION, "OnBarcodeScanned event fired");
            // The null-conditional invoke skips raising the event when nothing has subscribed.
            this.BarcodeRead?.Invoke(code, type);
        }
    }
}
