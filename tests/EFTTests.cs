using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.PAX.Droid;
using Newtonsoft.Json;
using Xunit;
using Uri = Android.Net.Uri;

namespace PluginTests
{
    /// <summary>
    /// EFT as the host uses it: requests through IPIS give intents, replies through IEFT give responses.
    /// </summary>
    public class EFTTests
    {
        private const string App = "com.example.pos";
        private const string Schema = "posapp";
        /// <summary>
        /// The payment URI expected for every request type, up to the paymentType value that each
        /// test appends. The total 12.34 appears as amount=1234, and the schema appears
        /// percent-encoded as uri=posapp%3A.
        /// </summary>
        private const string Payment = "pax://payment?callerPackage=com.example.pos&amount=1234&callerTrxId=AB12&confirmOperation=false&receiptByEcr=true&uri=posapp%3A&additionalField47data=DF81050441423132&paymentType=";
        /// <summary>
        /// The reply data URI for an approved purchase; tests that need the result file pass it
        /// alongside.
        /// </summary>
        private const string ApprovedQuery = "posapp:?callerTrxId=AB12&paymentType=PAYMENT&result=APPROVED";

        /// <summary>
        /// xUnit builds a new test class instance for each test, so these EFT instances carry no
        /// state between tests.
        /// </summary>
        private readonly IPIS pis = new EFT();
        private readonly IEFT eft = new EFT();

        private static T Request<T>() where T : BaseRequest, new()
        {
            return new T { AmountBreakdown = new AmountBreakdown { TotalAmount = 12.34m }, TransactionId = "AB12" };
        }

        /// <summary>
        /// Returns a new dictionary on each call, so a test can overwrite fields without affecting
        /// others. Its amount of 1234 is expected back as 12.34.
        /// </summary>
        private static Dictionary<string, object> ApprovedJson()
        {
            return new Dictionary<string, object>
            {
                ["amount"] = 1234, ["callerTrxId"] = "AB12", ["stan"] = "000042", ["hostTimeStamp"] = "20261213103000",
                ["maskedPan"] = "XXXXXX******1234", ["binOrAbi"] = "541333", ["cardholderName"] = "J SMITH",
                ["applicationLabel"] = "MasterCard", ["cardInputType"] = "ICC", ["result"] = "APPROVED", ["operation"] = "PAYMENT",
                ["receipt"] = "PURCHASE\nAMOUNT EUR 12.34\nMASTERCARD ******1234 CHIP\nCUSTOMER COPY"
            };
        }

        /// <summary>
        /// The terminal's reply: the data URI and, with a result, the "extendedUri" extra naming the file that holds it.
        /// </summary>
        private static Intent Reply(string data, object result = null)
        {
            Intent intent = new Intent(Intent.ActionView, Uri.Parse(data));
            if (result != null)
            {
                string file = Path.GetTempFileName();
                // A string is written as is, to supply files that are not JSON; anything else is
                // serialized as JSON.
                File.WriteAllText(file, result as string ?? JsonConvert.SerializeObject(result));
                // The temporary file's path becomes a file URI stored under the "extendedUri" key.
                intent.PutExtra("extendedUri", Uri.Parse(new System.Uri(file).AbsoluteUri));
            }
            return intent;
        }

        private static string Lines(Receipt receipt)
        {
            // Renders each line as text/size/weight joined by "|", so a whole receipt is compared
            // as one string.
            return string.Join("|", receipt.Lines.Select(l => l.Line + "/" + l.TextSize + "/" + l.TextWeight));
        }

        [Fact]
        public void PurchaseGivesPaymentIntent()
        {
            Intent intent = (Intent)pis.GetPurchaseInitiationService(Request<PurchaseRequest>(), App, Schema);

            Assert.Equal("android.intent.action.VIEW", intent.Action);
            // The intent must carry NewTask and ClearTask together.
            Assert.Equal(ActivityFlags.NewTask | ActivityFlags.ClearTask, intent.Flags);
            Assert.Equal(Payment + "PAYMENT", intent.Data.ToString());
        }

        [Fact]
        public void RefundGivesRefundIntent()
        {
            Intent intent = (Intent)pis.GetRefundInitiationService(Request<RefundRequest>(), App, Schema);

            Assert.Equal(Payment + "REFUND", intent.Data.ToString());
        }

        [Fact]
        public void VoidGivesReversalIntent()
        {
            Intent intent = (Intent)pis.GetVoidInitiationService(Request<VoidRequest>(), App, Schema);

            // A void is sent as paymentType=REVERSAL.
            Assert.Equal(Payment + "REVERSAL", intent.Data.ToString());
        }

        [Fact]
        public void LastTransactionGivesServiceIntent()
        {
            Intent intent = (Intent)pis.GetLastTransaction(App, Schema);

            // The last-transaction request uses the service host and carries no amount or
            // transaction id.
            Assert.Equal("pax://service?callerPackage=com.example.pos&uri=posapp%3A&serviceOperation=LAST_PAYMENT_RESULT", intent.Data.ToString());
        }

        [Fact]
        public void ApprovedReplyGivesResponseFromResultFile()
        {
            TransactionResponse response = eft.ProcessResponse(Reply(ApprovedQuery, ApprovedJson()), new Context());

            // Traced from ApprovedJson: amount 1234 gives 12.34, stan gives the EFT transaction id
            // and hostTimeStamp the date and time. binOrAbi 541333 replaces the six leading X of
            // the masked PAN, the MasterCard label gives ErMasterCard, and cardInputType ICC gives
            // Pin.
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal("AB12", response.Ids.TransactionId);
            Assert.Equal("000042", response.Ids.EFTTransactionId);
            Assert.Equal("20261213103000", response.Ids.TransactionDateTime);
            Assert.Equal("541333******1234", response.CardDetails.CardNumber);
            Assert.Equal(TenderType.ErMasterCard, response.TenderType);
            Assert.Equal(EFTVerificationMethod.Pin, response.VerificationMethod);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.SUCCESS, response.ResultCode);
            // The customer receipt gains a blank line and a "--- CUSTOMER COPY ---" heading after
            // the amount. The merchant receipt has no heading and has its closing "CUSTOMER COPY"
            // line replaced by "MERCHANT COPY". In both, the first two lines are bold and the card
            // line is small.
            Assert.Equal("PURCHASE/Regular/Bold|AMOUNT EUR 12.34/Regular/Bold|\n/Regular/Bold|--- CUSTOMER COPY ---/Regular/Normal|"
                + "MASTERCARD ******1234 CHIP/Small/Normal|CUSTOMER COPY/Regular/Normal", Lines(response.CustomerReceipt));
            Assert.Equal("PURCHASE/Regular/Bold|AMOUNT EUR 12.34/Regular/Bold|MASTERCARD ******1234 CHIP/Small/Normal|MERCHANT COPY/Regular/Normal",
                Lines(response.MerchantReceipt));
        }

        [Fact]
        public void ApprovedReplyGivesTypeFromReceipt()
        {
            Dictionary<string, object> json = ApprovedJson();
            // REFUND comes before PURCHASE in the receipt, and Refund is expected even though the
            // query's paymentType is PAYMENT.
            json["receipt"] = "THANK YOU\nREFUND\nPURCHASE";

            Assert.Equal(TransactionType.Refund, eft.GetTransactionType(Reply(ApprovedQuery, json), new Context()));
        }

        [Theory]
        [InlineData(false, "AB12", App, Schema, ParamName.Amount)]
        [InlineData(true, "", App, Schema, ParamName.TransactionId)]
        [InlineData(true, "AB12", "", Schema, ParamName.CallToken)]
        [InlineData(true, "AB12", App, "", ParamName.CallToken)]
        public void InvalidPaymentRequestIsRefused(bool withAmount, string transactionId, string applicationName, string schema, ParamName expected)
        {
            // With withAmount true the breakdown has a zero total, which passes the amount check,
            // so each row fails only on the input it breaks.
            PurchaseRequest request = new PurchaseRequest { AmountBreakdown = withAmount ? new AmountBreakdown() : null, TransactionId = transactionId };

            // Assert.Throws checks the exact type, so these rows need EFTArgumentException itself.
            EFTArgumentException e = Assert.Throws<EFTArgumentException>(() => pis.GetPurchaseInitiationService(request, applicationName, schema));
            Assert.Equal(EFTException.EFTErrorCode.InvalidData, e.ErrorCode);
            Assert.Equal(expected, e.ParamName);
        }

        [Theory]
        [InlineData("", Schema)]
        [InlineData(App, "")]
        public void LastTransactionWithoutCallerIsRefused(string applicationName, string schema)
        {
            EFTArgumentException e = Assert.Throws<EFTArgumentException>(() => pis.GetLastTransaction(applicationName, schema));
            Assert.Equal(ParamName.CallToken, e.ParamName);
        }

        [Fact]
        public void ReplyThatIsNotAnIntentAndContextIsRefused()
        {
            Intent reply = Reply(ApprovedQuery);

            // Both calls expect exactly EFTException, not its argument subclass, when either
            // argument has the wrong type.
            Assert.Throws<EFTException>(() => eft.ProcessResponse(reply, "context"));
            Assert.Throws<EFTException>(() => eft.GetTransactionType("intent", new Context()));
        }

        [Theory]
        [InlineData("DECLINED", AuthorizationStatus.Declined)]
        [InlineData("NOT_DEFINED", AuthorizationStatus.Cancelled)]
        public void ReplyWithoutApprovalReadsNoResultFile(string result, AuthorizationStatus expected)
        {
            // The result file holds text that is not JSON, which fails as Unknown when read. These
            // calls therefore pass only if no file is read when the result is not APPROVED. With
            // no paymentType, the type is Purchase.
            Intent reply = Reply("posapp:?callerTrxId=AB12&result=" + result, "not read");

            Assert.Equal(expected, eft.ProcessResponse(reply, new Context()).AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, eft.GetTransactionType(reply, new Context()));
        }

        [Theory]
        [InlineData("HOSTOK", ResultCode.SUCCESS)]
        [InlineData("A1B2C3", ResultCode.GENERAL_ERROR)]
        public void UndefinedResultFileTakesResultCodeFromAuthorizationCode(string authorizationCode, ResultCode expected)
        {
            Dictionary<string, object> json = ApprovedJson();
            // The query still says APPROVED, yet the file's NOT_DEFINED result gives Pending. The
            // result code then follows the authorization code: HOSTOK gives SUCCESS and A1B2C3
            // gives GENERAL_ERROR.
            json["result"] = "NOT_DEFINED";
            json["authorizationCode"] = authorizationCode;
            // Without binOrAbi the masked PAN stays as is. The label spelled "Mastercard" is
            // expected as Visa, and input CTLS as NotSpecified.
            json["binOrAbi"] = null;
            json["applicationLabel"] = "Mastercard";
            json["cardInputType"] = "CTLS";

            TransactionResponse response = eft.ProcessResponse(Reply(ApprovedQuery, json), new Context());

            Assert.Equal(AuthorizationStatus.Pending, response.AuthorizationStatus);
            Assert.Equal(expected, response.ResultCode);
            Assert.Equal("XXXXXX******1234", response.CardDetails.CardNumber);
            Assert.Equal(TenderType.Visa, response.TenderType);
            Assert.Equal(EFTVerificationMethod.NotSpecified, response.VerificationMethod);
        }

        [Theory]
        [InlineData("REFUND", "PURCHASE", TransactionType.Refund)]
        [InlineData("SALE", "THANK YOU\nVOID\nREFUND", TransactionType.Void)]
        public void TypeWithoutPaymentTypeComesFromOperationThenReceipt(string operation, string receipt, TransactionType expected)
        {
            // The query has no paymentType, so operation REFUND decides the type. SALE is not
            // taken, so the first receipt line naming a type, VOID, decides.
            Dictionary<string, object> json = ApprovedJson();
            json["operation"] = operation;
            json["receipt"] = receipt;

            Assert.Equal(expected, eft.ProcessResponse(Reply("posapp:?callerTrxId=AB12&result=APPROVED", json), new Context()).TransactionType);
        }

        [Fact]
        public void ReceiptStylesDeclinedAndLongLines()
        {
            Dictionary<string, object> json = ApprovedJson();
            // The declined heading is bold, and this longer copy line is kept rather than replaced
            // by MERCHANT COPY, and is set small.
            json["receipt"] = "TRANSACTION DECLINED\nTERMINAL ID 12345678 SHOP\nCUSTOMER COPY - PLEASE RETAIN";

            Assert.Equal("TRANSACTION DECLINED/Regular/Bold|TERMINAL ID 12345678 SHOP/Regular/Normal|CUSTOMER COPY - PLEASE RETAIN/Small/Normal",
                Lines(eft.ProcessResponse(Reply(ApprovedQuery, json), new Context()).MerchantReceipt));
        }

        [Fact]
        public void ReplyQueryJoinsMessagesAndRefusesKeyWithoutValue()
        {
            // Message parts from the optmessage and message keys are joined in query order. The
            // second reply has no callerTrxId and a percent-encoded space. A key without "=" makes
            // ProcessResponse throw.
            Intent reply = Reply("posapp:?callerTrxId=AB12&optmessage=First&result=DECLINED&message=Second&optmessage=Third");

            Assert.Equal("FirstSecondThird", eft.ProcessResponse(reply, new Context()).EftMessage);
            TransactionResponse resultFirst = eft.ProcessResponse(Reply("posapp:?result=DECLINED&message=Card%20refused"), new Context());
            Assert.Equal(AuthorizationStatus.Declined, resultFirst.AuthorizationStatus);
            Assert.Equal("Card refused", resultFirst.EftMessage);
            Assert.Throws<EFTException>(() => eft.ProcessResponse(Reply("posapp:?callerTrxId=AB12&message"), new Context()));
        }

        [Theory]
        [InlineData("")]
        [InlineData("<result>APPROVED</result>")]
        public void UnreadableResultFileFailsAsUnknown(string content)
        {
            // An empty file and an XML file both fail with error code Unknown.
            EFTException e = Assert.Throws<EFTException>(() => eft.ProcessResponse(Reply(ApprovedQuery, content), new Context()));
            Assert.Equal(EFTException.EFTErrorCode.Unknown, e.ErrorCode);
        }
    }
}
