/*
 * Wraps a Neptune DAL scanner as a scan listener. Scan opens the device and registers this object
 * for callbacks. onScannerRead forwards each code through BarcodeDataReceived, and OnCancel or
 * OnFinish close the device. The class derives from Java.Lang.Object so that an instance can be
 * passed to the Java-side Start call.
 */
namespace MelveDex.Plugin.SytaRen.PAX.Droid.Neptune
{
    using Com.Pax.Dal;
    using Com.Pax.Dal.Entity;
    using MelveDex.Domain;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using System;

    public class Scanner : Java.Lang.Object, IScannerScanListener
    {
        public event BarcodeEventHandler BarcodeDataReceived;

        private IScanner scanner;

        public Scanner(IDAL dal, EScannerType scannerType, BarcodeEventHandler BarcodeRead)
        {
            this.scanner = dal.GetScanner(scannerType);
            BarcodeDataReceived += BarcodeRead;
        }

        public void Scan()
        {
            PluginLogger.Log(LoggingLevel.ERROR, "Scanner.Scan");

            // When the DAL returned no scanner, Scan returns without opening or starting anything.
            if (this.scanner != null)
            {
                this.scanner.Open();
                PluginLogger.Log(LoggingLevel.INFORMATION, "Scanner is open");
                this.scanner.Start(this);
            }
        }

        public void OnCancel()
        {
            PluginLogger.Log(LoggingLevel.ERROR, "Pax.Scanner.OnCancel");
            this.scanner.Close();
        }

        public void OnFinish()
        {
            PluginLogger.Log(LoggingLevel.ERROR, "Pax.Scanner.OnFinish");
            this.scanner.Close();
        }

        public void onScannerRead(string code)
        {
            PluginLogger.Log(LoggingLevel.ERROR, $"Pax.Scanner.OnScannerRead|code={code}");
            // Each read is reported as PRODUCT_CODE128; the type is fixed here and not taken from
            // the scan.
            this.BarcodeDataReceived?.Invoke(code, BarcodeType.PRODUCT_CODE128);
        }
    }
}
