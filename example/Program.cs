// The start: a short console program that does the host point-of-sale application's part, which
// these machines lack. It creates the plug-in's classes, calls them as the host would on the
// command line's input, and prints what they return.
using System;
using System.Globalization;
using System.IO;
using Android.Content;
using Com.Pax.Dal;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.SytaRen.PAX.Droid;
using Uri = Android.Net.Uri;

namespace Example
{
    public static class Program
    {
        private const string ApplicationName = "com.example.pos";
        private const string Schema = "posapp";
        private const string Usage = "usage: purchase|refund|void AMOUNT ID | last | reply DATA-URI [RESULT-FILE] | scan";

        /// <summary>
        /// Runs one command and turns the outcome into the exit code: 0 when it worked, 1 for an
        /// EngineException or a subclass, and 2 for a usage error. Exceptions of other types are
        /// not caught here.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (EngineException e)
            {
                // EFTArgumentException is an EFTException, so its arm comes first to add the
                // parameter name; a purchase with an empty id prints "Error InvalidData
                // TransactionId: ...".
                string code = e switch
                {
                    EFTArgumentException argument => argument.ErrorCode + " " + argument.ParamName,
                    EFTException eft => eft.ErrorCode.ToString(),
                    _ => e.GetType().Name
                };
                Console.Error.WriteLine("Error " + code + ": " + e.Message + (e.InnerException != null ? " (" + e.InnerException.Message + ")" : ""));
                return 1;
            }
            catch (FormatException e)
            {
                // A FormatException comes from decimal.Parse when the amount is not a number, so
                // its message is followed by the usage line.
                Console.Error.WriteLine(e.Message + "\n" + Usage);
                return 2;
            }
        }

        private static int Run(string[] args)
        {
            // One EFT object serves both roles: it builds requests through IPIS and reads replies
            // through IEFT.
            EFT plugin = new EFT();
            IPIS pis = plugin;
            IEFT eft = plugin;
            // With no arguments the command is empty and falls to the default case.
            string command = args.Length > 0 ? args[0] : string.Empty;

            // Each case also checks the argument count, so "purchase 12.34" without an id falls to
            // the default case and returns 2, like an unknown command.
            switch (command)
            {
                case "purchase" when args.Length == 3:
                    PrintIntent(pis.GetPurchaseInitiationService(Request<PurchaseRequest>(args), ApplicationName, Schema));
                    return 0;
                case "refund" when args.Length == 3:
                    PrintIntent(pis.GetRefundInitiationService(Request<RefundRequest>(args), ApplicationName, Schema));
                    return 0;
                case "void" when args.Length == 3:
                    PrintIntent(pis.GetVoidInitiationService(Request<VoidRequest>(args), ApplicationName, Schema));
                    return 0;
                case "last" when args.Length == 1:
                    PrintIntent(pis.GetLastTransaction(ApplicationName, Schema));
                    return 0;
                case "reply" when args.Length == 2 || args.Length == 3:
                    Reply(eft, args);
                    return 0;
                case "scan" when args.Length == 1:
                    IBarcodeReaderService reader = new BarcodeReader(new EAManagement(), new PaxDeviceStandIn(Console.In));
                    reader.BarcodeRead += (code, type) => Console.WriteLine(type + ": " + code);
                    reader.PowerOn();
                    return 0;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        /// <summary>
        /// Fills every request type the same way. args[1] is the total, parsed with the invariant
        /// culture so "12.34" reads the same in every locale, and args[2] is the transaction id.
        /// </summary>
        private static T Request<T>(string[] args) where T : BaseRequest, new()
        {
            return new T
            {
                AmountBreakdown = new AmountBreakdown { TotalAmount = decimal.Parse(args[1], CultureInfo.InvariantCulture) },
                TransactionId = args[2]
            };
        }

        private static void PrintIntent(object result)
        {
            // The IPIS calls return object, and this cast throws InvalidCastException if one
            // returns something other than an Intent.
            Intent intent = (Intent)result;
            Console.WriteLine("Action: " + intent.Action);
            Console.WriteLine("Flags: " + intent.Flags);
            Console.WriteLine("Data: " + intent.Data);
        }

        /// <summary>
        /// Builds the reply that the payment app sends back, with the result file as the
        /// "extendedUri" extra, and prints what the plug-in reads from it.
        /// </summary>
        private static void Reply(IEFT eft, string[] args)
        {
            Intent reply = new Intent(Intent.ActionView, Uri.Parse(args[1]));
            if (args.Length == 3)
            {
                // The result file's path is made absolute and turned into a file URI, which the
                // Context's ContentResolver turns back into a local path to open.
                reply.PutExtra("extendedUri", Uri.Parse(new System.Uri(Path.GetFullPath(args[2])).AbsoluteUri));
            }
            Context context = new Context();

            TransactionResponse response = eft.ProcessResponse(reply, context);
            Console.WriteLine("Status: " + response.AuthorizationStatus);
            Console.WriteLine("Result code: " + response.ResultCode);
            Console.WriteLine("Type: " + response.TransactionType);
            Console.WriteLine("Amount: " + response.AmountBreakdown.TotalAmount.ToString(CultureInfo.InvariantCulture));
            Console.WriteLine("Transaction id: " + response.Ids.TransactionId);
            Console.WriteLine("EFT transaction id: " + response.Ids.EFTTransactionId);
            Console.WriteLine("Date and time: " + response.Ids.TransactionDateTime);
            Console.WriteLine("Card number: " + response.CardDetails.CardNumber);
            Console.WriteLine("Card issuer: " + response.CardDetails.CardIssuer);
            Console.WriteLine("Tender: " + response.TenderType);
            Console.WriteLine("Verification method: " + response.VerificationMethod);
            Console.WriteLine("Message: " + response.EftMessage);
            // GetTransactionType reads the same reply a second time, so its type can be compared
            // with the one ProcessResponse gave.
            Console.WriteLine("GetTransactionType: " + eft.GetTransactionType(reply, context));
            PrintReceipt("Customer receipt", response.CustomerReceipt);
            PrintReceipt("Merchant receipt", response.MerchantReceipt);
        }

        private static void PrintReceipt(string title, Receipt receipt)
        {
            // A null receipt prints the title followed by " none" and nothing else.
            Console.WriteLine(title + ":" + (receipt == null ? " none" : string.Empty));
            if (receipt == null)
            {
                return;
            }
            foreach (ReceiptLine line in receipt.Lines)
            {
                // Newlines inside a receipt line are shown as \n, so each receipt line stays on
                // one console line.
                Console.WriteLine("  " + line.TextSize + "/" + line.TextWeight + ": " + line.Line.Replace("\n", "\\n"));
            }
        }
    }
}
