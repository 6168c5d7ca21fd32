using System.Collections.Generic;
using System.IO;
using Com.Pax.Dal;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.SytaRen.PAX.Droid;
using Xunit;

namespace PluginTests
{
    public class BarcodeReaderTests
    {
        [Fact]
        public void PowerOnHandsEachScannedCodeToBarcodeRead()
        {
            IBarcodeReaderService reader = new BarcodeReader(new EAManagement(), new PaxDeviceStandIn(new StringReader("4006381333931\nAB-12\n")));
            List<string> codes = new List<string>();
            reader.BarcodeRead += (code, type) => codes.Add(code + "/" + type);

            reader.PowerOn();

            Assert.Equal(new[] { "4006381333931/PRODUCT_CODE128", "AB-12/PRODUCT_CODE128" }, codes);
        }

        [Fact]
        public void CodesReadWithoutSubscriberAreDropped()
        {
            IBarcodeReaderService reader = new BarcodeReader(new EAManagement(), new PaxDeviceStandIn(new StringReader("4006381333931\n")));

            // Record.Exception returns null when the call throws nothing.
            Assert.Null(Record.Exception(() => reader.PowerOn()));
        }
    }
}
