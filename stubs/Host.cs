// Stand-in for the host point-of-sale application's contract (MelveDex.Domain, MelveDex.Core).
// The program that loads this plug-in defines these types and hands some of them in; no registry
// serves them, so this file holds only the members that the plug-in and the example use.
using System;
using System.Collections.Generic;

namespace MelveDex.Domain
{
    public enum LoggingLevel
    {
        Verbose, Debug, Info, Error, DEBUG, INFO, INFORMATION, WARNING, ERROR
    }

    public interface ILogService
    {
        void Log(LoggingLevel loggingLevel, string message);
    }

    public class EngineException : Exception
    {
        public EngineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AmountBreakdown
    {
        public decimal TotalAmount { get; set; }
    }

    public class BaseRequest
    {
        public AmountBreakdown AmountBreakdown { get; set; }

        public string TransactionId { get; set; }
    }

    public class PurchaseRequest : BaseRequest
    {
    }

    public class RefundRequest : BaseRequest
    {
    }

    public class VoidRequest : BaseRequest
    {
    }

    public enum TransactionType
    {
        Unknown, Purchase, Refund, Void
    }

    public enum AuthorizationStatus
    {
        Approved, Declined, Cancelled, Pending
    }

    public enum ResultCode
    {
        SUCCESS, GENERAL_ERROR
    }

    public enum TenderType
    {
        Visa, ErMasterCard
    }

    public enum ReceiptType
    {
        CustomerCopy, MerchantCopy
    }

    public enum TextSize
    {
        Regular, Small
    }

    public enum TextWeight
    {
        Normal, Bold
    }

    public class ReceiptLine
    {
        public string Line { get; set; }

        public TextSize TextSize { get; set; }

        public TextWeight TextWeight { get; set; }
    }

    public class Receipt
    {
        public Receipt(ReceiptType type)
        {
            Type = type;
        }

        public ReceiptType Type { get; }

        public List<ReceiptLine> Lines { get; } = new List<ReceiptLine>();
    }
}

namespace MelveDex.Domain.EFT
{
    public enum EFTVerificationMethod
    {
        NotSpecified, Pin
    }

    public enum ParamName
    {
        Amount, TransactionId, CallToken, CardNumber
    }

    public class TransactionIds
    {
        public string TransactionId { get; set; }

        public string EFTTransactionId { get; set; }

        public string TransactionDateTime { get; set; }
    }

    public class CardDetails
    {
        public string CardNumber { get; set; }

        public string CardIssuer { get; set; }
    }

    public class TransactionResponse
    {
        public AmountBreakdown AmountBreakdown { get; set; }

        public TransactionType TransactionType { get; set; }

        public TransactionIds Ids { get; set; } = new TransactionIds();

        public CardDetails CardDetails { get; set; } = new CardDetails();

        public AuthorizationStatus AuthorizationStatus { get; set; }

        public ResultCode ResultCode { get; set; }

        public string EftMessage { get; set; }

        public TenderType TenderType { get; set; }

        public EFTVerificationMethod VerificationMethod { get; set; }

        public Receipt CustomerReceipt { get; set; }

        public Receipt MerchantReceipt { get; set; }
    }

    public class EFTException : EngineException
    {
        public enum EFTErrorCode
        {
            Unknown, InvalidData, FailedToProcessResult, SytaRenFailedToProcessResult
        }

        public EFTException(EFTErrorCode errorCode, string message) : this(errorCode, message, null)
        {
        }

        public EFTException(EFTErrorCode errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public EFTErrorCode ErrorCode { get; }
    }

    public class EFTArgumentException : EFTException
    {
        public EFTArgumentException(EFTErrorCode errorCode, ParamName paramName, string message) : base(errorCode, message)
        {
            ParamName = paramName;
        }

        public ParamName ParamName { get; }
    }

    /// <summary>
    /// Payment initiation: each call returns what the host starts to reach the terminal's payment
    /// app (an Android Intent).
    /// </summary>
    public interface IPIS
    {
        object GetPurchaseInitiationService(PurchaseRequest request, string applicationName, string schema);

        object GetRefundInitiationService(RefundRequest request, string applicationName, string schema);

        object GetVoidInitiationService(VoidRequest request, string applicationName, string schema);

        object GetLastTransaction(string applicationName, string schema);
    }

    /// <summary>
    /// Reads the payment app's reply (an Android Intent, with a Context to open its result file).
    /// </summary>
    public interface IEFT
    {
        TransactionResponse ProcessResponse(object intentObj, object contextObj);

        TransactionType GetTransactionType(object intentObj, object contextObj);
    }
}

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public enum BarcodeType
    {
        PRODUCT_CODE128
    }

    public enum ScanMode
    {
    }

    public delegate void BarcodeEventHandler(string code, BarcodeType type);

    public interface IBarcodeReaderService
    {
        event BarcodeEventHandler BarcodeRead;

        bool OverrideScanEvent();

        void PowerOff();

        void PowerOn();

        void SetMode(ScanMode mode);
    }

    public interface IEAManagement
    {
    }

    public class EAManagement : IEAManagement
    {
    }

    public class EAException : EngineException
    {
        public enum EAErrorCode
        {
            CHANNEL_NOT_OPENED, NETWORK_CONNECTION
        }

        public EAException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace MelveDex.Core
{
    using MelveDex.Domain;

    /// <summary>
    /// Hands each line to the log service set, and drops it while none is set.
    /// </summary>
    public class Logger
    {
        private ILogService logService;

        public void SetLogService(ILogService logService)
        {
            this.logService = logService;
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logService?.Log(loggingLevel, message);
        }
    }
}
