/*
 * Builds Android view intents that send purchase, refund, void and last-result requests to a
 * payment app under the "pax" URI scheme, and turns the intent that comes back into a
 * TransactionResponse. Each request method checks its input and gets a query-string builder from
 * GetBaseBuilder or GetServiceBuilder. It then wraps the built URI in an intent that starts as a
 * new, cleared task. On return, ProcessQuery reads the result URI's query string. GetJson loads a
 * JSON file named in an extra, but only when the status is not cancelled, declined or pending, and
 * QueryAndJsonToResponse merges the two, with CreateReceipt splitting the receipt text into styled
 * lines. Failures are logged: an EngineException passes through unchanged, and other exceptions
 * are wrapped in EFTException.
 */
using System;
using System.Text;
using Android.Content;
using Android.OS;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.PAX.Droid.JsonObjects;
using Newtonsoft.Json;
using Uri = Android.Net.Uri;

namespace MelveDex.Plugin.SytaRen.PAX.Droid
{
    /// <summary>
    /// Holds no fields, so each method works only from its arguments and one instance can serve any
    /// number of requests.
    /// </summary>
    public class EFT : IEFT, IPIS
    {
        public EFT()
        {
        }
        /// <summary>
        /// Returns an Android Intent typed as object. Validation runs before any builder work, so a
        /// null AmountBreakdown or an empty transaction id, application name or schema throws
        /// before a URI is made. The refund and void methods follow the same steps and differ only
        /// in paymentType and log text.
        /// </summary>
        public object GetPurchaseInitiationService(PurchaseRequest request, string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetPurchaseIntent()");
                PluginLogger.Log(LoggingLevel.Info, "Request: " + request.ToString());
                ValidateData(request, applicationName, schema);

                Uri.Builder baseBuilder = GetBaseBuilder(request.AmountBreakdown, request.TransactionId, applicationName, schema);

                baseBuilder.Scheme("pax")
                           .Authority("payment")
                           .AppendQueryParameter("paymentType", TransactionTypeToString(TransactionType.Purchase));

                // ActionView with the pax URI leaves Android to pick the app that handles that
                // scheme; no component is named.
                Intent intent = new Intent(Intent.ActionView, baseBuilder.Build());

                // NewTask allows a start from a non-activity context. ClearTask, which only works
                // together with NewTask, removes any activity already in the target task before
                // the payment screen opens.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

                return intent;
            }
            catch (EngineException e)
            {
                // Reached for an EngineException, which is rethrown unchanged so its own error
                // code reaches the caller.
                PluginLogger.Log(LoggingLevel.Error, "Failed to create purchase intent" + e.Message);
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as a null request failing on ToString, becomes an
                // Unknown EFTException with the original as its inner exception.
                PluginLogger.Log(LoggingLevel.Error, "Failed to create purchase intent" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Failed to create purchase intent", e);
            }
        }

        /// <summary>
        /// Same flow as the purchase method, with paymentType REFUND. The request's amount and
        /// transaction id go in the same parameters.
        /// </summary>
        public object GetRefundInitiationService(RefundRequest request, string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetRefundIntent()");
                PluginLogger.Log(LoggingLevel.Info, "Request: " + request.ToString());
                ValidateData(request, applicationName, schema);

                Uri.Builder baseBuilder = GetBaseBuilder(request.AmountBreakdown, request.TransactionId, applicationName, schema);

                baseBuilder.Scheme("pax")
                           .Authority("payment")
                           .AppendQueryParameter("paymentType", TransactionTypeToString(TransactionType.Refund));

                Intent intent = new Intent(Intent.ActionView, baseBuilder.Build());

                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

                return intent;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create refund intent" + e.Message);
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create refund intent" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Failed to create refund intent", e);
            }
        }

        /// <summary>
        /// Same flow, with paymentType REVERSAL, which is the string TransactionTypeToString gives
        /// for Void.
        /// </summary>
        public object GetVoidInitiationService(VoidRequest request, string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetVoidIntent()");
                PluginLogger.Log(LoggingLevel.Info, "Request: " + request.ToString());
                ValidateData(request, applicationName, schema);

                Uri.Builder baseBuilder = GetBaseBuilder(request.AmountBreakdown, request.TransactionId, applicationName, schema);

                baseBuilder.Scheme("pax")
                           .Authority("payment")
                           .AppendQueryParameter("paymentType", TransactionTypeToString(TransactionType.Void));

                Intent intent = new Intent(Intent.ActionView, baseBuilder.Build());

                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

                return intent;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create void intent" + e.Message);
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create void intent" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Failed to create void intent", e);
            }
        }

        public object GetLastTransaction(string applicationName, string schema)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetLastTransaction()");

                ValidateData(applicationName, schema);

                Uri.Builder serviceBuilder = GetServiceBuilder(applicationName, schema);

                serviceBuilder.Scheme("pax")
                              .Authority("service")
                              .AppendQueryParameter("serviceOperation", "LAST_PAYMENT_RESULT");

                Intent intent = new Intent(Intent.ActionView, serviceBuilder.Build());
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

                return intent;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to get last transaction" + e.Message);
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to get last transaction" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Failed to get last transaction", e);
            }
        }


        /// <summary>
        /// The status comes from the result URI's query and is refined by the JSON file when one is
        /// read. A Pending result with no JSON is reported as Cancelled. Any other result without
        /// JSON keeps what the query gave, with no card data or receipts.
        /// </summary>
        public TransactionResponse ProcessResponse(object intentObj, object contextObj)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "ProcessIntentResponse");

                Intent intent;
                Context context;

                // The is checks fail on null as well as on the wrong type, so a null intent or
                // context stops here before any parsing.
                if (intentObj is Intent && contextObj is Context)
                {
                    context      = contextObj as Context;
                    intent       = intentObj as Intent;
                }
                else
                {
                    PluginLogger.Log(LoggingLevel.Error, "intent and context need to be of the type Intent and Context");
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "intent and context need to be of the type Intent and Context");
                }

                // The query supplies status, type, id and message even when no file exists.
                // GetJson runs ProcessQuery again on the same intent to decide whether to read the
                // file.
                TransactionResponse finalResponse = ProcessQuery(intent);
                JsonPurchaseResponse json         = GetJson(intent, context);

                // json is null when the query reported Cancelled, Declined or Pending, or when the
                // intent has no extras.
                if (json == null)
                {
                    // Example: result=NOT_DEFINED maps to Pending, GetJson then returns null, and
                    // the response leaves as Cancelled.
                    if (finalResponse.AuthorizationStatus.Equals(AuthorizationStatus.Pending))
                    {
                        finalResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                    }
                }
                else
                {
                    // JSON values replace the query's transaction id, status and message. The
                    // query's transaction type is kept unless it is Unknown.
                    QueryAndJsonToResponse(ref finalResponse, json);
                }

                PluginLogger.Log(LoggingLevel.Info, "Response: " + finalResponse.ToString());
                return finalResponse;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could not process the response: " + e.Message);
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could not process the response: " + ex.Message);
                // Wrapped as FailedToProcessResult, while the request-building methods wrap as
                // Unknown.
                throw new EFTException(EFTException.EFTErrorCode.FailedToProcessResult, "Could not process the response", ex);
            }
        }


        /// <summary>
        /// Reads the type only from receipt text, never from the query's paymentType. With no JSON
        /// (declined, cancelled, pending or no extras) it answers Purchase. Otherwise the first
        /// customer-receipt line that names a type decides, and Unknown is returned when none does.
        /// </summary>
        public TransactionType GetTransactionType(object intentObj, object contextObj)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.Debug, "GetTransactionType");
                Intent intent;
                Context context;

                if (intentObj is Intent && contextObj is Context)
                {
                    context = contextObj as Context;
                    intent = intentObj as Intent;
                }
                else
                {
                    PluginLogger.Log(LoggingLevel.Error, "intent and context need to be of the type Intent and Context");
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "intent and context need to be of the type Intent and Context");
                }

                JsonPurchaseResponse json = GetJson(intent, context);
                if (json == null)
                {
                    return TransactionType.Purchase;
                }

                // The CustomerCopy receipt adds a "--- CUSTOMER COPY ---" line after each AMOUNT
                // line. That label names no type, so it never decides the result.
                Receipt receipt = CreateReceipt(json.receipt, ReceiptType.CustomerCopy);
                TransactionType transactionType = TransactionType.Unknown;

                foreach (var line in receipt.Lines)
                {
                    transactionType = GetTransactionTypeFromLineValue(line.Line);
                    if (!transactionType.Equals(TransactionType.Unknown))
                    {
                        break;
                    }
                }

                return transactionType;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could not GetTransactionType: " + e.Message);
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could notGetTransactionType: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.FailedToProcessResult, "Could not process the response", e);
            }
        }

        /// <summary>
        /// The query after '?' is split on both '&amp;' and '=', so keys and values alternate in one
        /// array, each percent-decoded. A key matches case-insensitively and its value is the next
        /// element. A matching key in last place has no next element, and the
        /// IndexOutOfRangeException is wrapped as SytaRenFailedToProcessResult.
        /// </summary>
        private TransactionResponse ProcessQuery(Intent intent)
        {
            try
            {
                // The result URI arrives as Intent.Data. A null Data throws here and is wrapped as
                // SytaRenFailedToProcessResult.
                string data = intent.Data.ToString();
                PluginLogger.Log(LoggingLevel.Info, "Data: " + data);

                // Example: for "...?result=APPROVED&callerTrxId=A%201" the array is [result,
                // APPROVED, callerTrxId, A 1]. With no '?', IndexOf gives -1, so the whole string
                // is split.
                string[] arrResult = Array.ConvertAll(data.Substring(data.IndexOf('?') + 1).Split('&', '='), System.Uri.UnescapeDataString);

                // TransactionType starts as Unknown so QueryAndJsonToResponse can tell whether the
                // query named one.
                TransactionResponse response = new TransactionResponse()
                {
                    AmountBreakdown = new AmountBreakdown(),
                    TransactionType = TransactionType.Unknown
                };

                for (int i = 0; i < arrResult.Length; i++)
                {
                    // Keys are lower-cased, so callerTrxId, CALLERTRXID and callertrxid all match.
                    string opt = arrResult[i].ToLower();
                    if (opt.Equals("callertrxid"))
                    {
                        response.Ids.TransactionId = arrResult[i + 1];
                    }
                    else if (opt.Equals("paymenttype"))
                    {
                        // The paymentType values TransactionTypeToString sends (PAYMENT, REFUND,
                        // REVERSAL) map back here to Purchase, Refund and Void.
                        response.TransactionType = GetTransactionTypeFromLineValue(arrResult[i + 1].ToUpper());
                    }
                    else if (opt.Equals("result"))
                    {
                        // The value must match exactly: APPROVED gives Approved, but approved
                        // falls to the default and gives Pending.
                        response.AuthorizationStatus = GetAuthorizationStatus(arrResult[i + 1]);
                    }
                    else if (opt.Equals("message"))
                    {
                        // message and optmessage are appended in the order they appear, with no
                        // separator. For example, message=Ok then optmessage=Done gives OkDone.
                        response.EftMessage += arrResult[i + 1];
                    }
                    else if (opt.Equals("optmessage"))
                    {
                        response.EftMessage += arrResult[i + 1];
                    }
                }

                return response;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could not ProcessQuery: " + e.Message);
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could not ProcessQuery: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.SytaRenFailedToProcessResult, "Could not process the response from SytaRen query", e);
            }
        }

        /// <summary>
        /// Builds the parameters shared by purchase, refund and void. These are the caller package,
        /// the amount in cents, the caller transaction id, confirmOperation=false,
        /// receiptByEcr=true, a return URI and the transaction id as a hex tag. Callers add
        /// paymentType afterwards.
        /// </summary>
        private Uri.Builder GetBaseBuilder(AmountBreakdown amountBreakdown, string transactionId, string applicationName, string schema)
        {
            try
            {
                // This builder carries only the caller's scheme, and its built string is sent as
                // the uri parameter.
                Uri.Builder uriBuilder = new Uri.Builder();
                uriBuilder.Scheme(schema);
                // The amount is sent in whole cents. 12.34 becomes 1234, and the cast drops
                // anything below a cent, so 12.345 also becomes 1234.
                int amount = (int)(amountBreakdown.TotalAmount * 100);

                Uri.Builder baseBuilder = new Uri.Builder();
                // Android's AppendQueryParameter encodes each value, so a transaction id with
                // spaces or '&' stays a single parameter.
                baseBuilder.Scheme("pax")
                           .Authority("payment")
                           .AppendQueryParameter("callerPackage", applicationName)
                           .AppendQueryParameter("amount", amount.ToString())
                           .AppendQueryParameter("callerTrxId", transactionId)
                           .AppendQueryParameter("confirmOperation", "false")
                           .AppendQueryParameter("receiptByEcr", "true")
                           .AppendQueryParameter("uri", uriBuilder.Build().ToString())
                           .AppendQueryParameter("additionalField47data", ConvertStringToHexTag(transactionId));

                PluginLogger.Log(LoggingLevel.Verbose, "[Builder] " + baseBuilder.ToString());

                return baseBuilder;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create the base builder" + e.Message);
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create the base builder" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.FailedToProcessResult, "Failed to create the base builder", e);
            }
        }

        private Uri.Builder GetServiceBuilder(string applicationName, string schema)
        {
            try
            {
                Uri.Builder uriBuilder = new Uri.Builder();
                uriBuilder.Scheme(schema);

                Uri.Builder serviceBuilder = new Uri.Builder();

                serviceBuilder.Scheme("pax")
                              .Authority("service")
                              .AppendQueryParameter("callerPackage", applicationName)
                              .AppendQueryParameter("uri", uriBuilder.Build().ToString());

                return serviceBuilder;
            }
            catch (EngineException e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create the service builder" + e.Message);
                throw;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Failed to create the service builder" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.FailedToProcessResult, "Failed to create the base builder", e);
            }
        }

        /// <summary>
        /// Checks run in this order: amount breakdown, transaction id, application name, schema.
        /// The first failure throws an EFTArgumentException with InvalidData. Only a null
        /// AmountBreakdown is rejected, so a zero total passes and is sent as amount 0.
        /// </summary>
        private void ValidateData(BaseRequest request, string applicationId, string schema)
        {
            if (request.AmountBreakdown == null)
            {
                PluginLogger.Log(LoggingLevel.Error, "Invalid data:AmountBreakdown can't be null");
                throw new EFTArgumentException(EFTException.EFTErrorCode.InvalidData, ParamName.Amount, "AmountBreakdown can't be null");
            }
            if (string.IsNullOrEmpty(request.TransactionId))
            {
                PluginLogger.Log(LoggingLevel.Error, "Invalid data: TransactionId can't be null or empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.InvalidData, ParamName.TransactionId, "TransactionId can't be null or empty");
            }
            ValidateData(applicationId, schema);

        }

        /// <summary>
        /// Both checks report ParamName.CallToken, so only the message text tells an empty
        /// application name from an empty schema.
        /// </summary>
        private void ValidateData(string applicationId, string schema)
        {
            if (string.IsNullOrEmpty(applicationId))
            {
                PluginLogger.Log(LoggingLevel.Error, "Invalid data: ApplicationId can't be null or empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.InvalidData, ParamName.CallToken, "ApplicationId can't be null or empty");
            }
            if (string.IsNullOrEmpty(schema))
            {
                PluginLogger.Log(LoggingLevel.Error, "Invalid data: Schema can't be null or empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.InvalidData, ParamName.CallToken, "Schema can't be null or empty");
            }
        }

        /// <summary>
        /// Overlays the card data, ids, receipts, status and result code from the PAX JSON onto
        /// what ProcessQuery set. A null json leaves the response untouched.
        /// </summary>
        private void QueryAndJsonToResponse(ref TransactionResponse finalResponse, JsonPurchaseResponse json)
        {
            if (json == null)
            {
                return;
            }
            
            // json.amount is in cents, matching what GetBaseBuilder sends, and is divided by 100
            // to give the total.
            finalResponse.AmountBreakdown.TotalAmount = json.amount / 100;
            // callerTrxId from the JSON replaces the query's value, and stan is stored as the EFT
            // transaction id.
            finalResponse.Ids.TransactionId = json.callerTrxId;
            finalResponse.Ids.EFTTransactionId = json.stan;

            // When binOrAbi is present it replaces the first six characters of the masked PAN. For
            // example, 123456 with 999999******1234 gives 123456******1234.
            if (!string.IsNullOrEmpty(json.binOrAbi))
            {
                finalResponse.CardDetails.CardNumber = json.binOrAbi + json.maskedPan.Substring(6);
            } else
            {
                finalResponse.CardDetails.CardNumber = json.maskedPan;
            }
            
            finalResponse.Ids.TransactionDateTime = json.hostTimeStamp;
            finalResponse.CardDetails.CardIssuer = json.cardholderName;
            finalResponse.EftMessage = json.operation;
            finalResponse.TenderType = GetTenderType(json.applicationLabel);
            finalResponse.AuthorizationStatus = GetAuthorizationStatus(json.result);

            // ResultCode depends on authorizationCode only while the status is Pending: HOSTOK
            // gives SUCCESS and anything else gives GENERAL_ERROR. Approved, Declined and
            // Cancelled all get SUCCESS.
            if (finalResponse.AuthorizationStatus.Equals(AuthorizationStatus.Pending))
            {
                finalResponse.ResultCode = GetResultCode(json.authorizationCode);
            }
            else
            {
                finalResponse.ResultCode = ResultCode.SUCCESS;
            }

            finalResponse.VerificationMethod = GetVerificationMethod(json.cardInputType);
            // Both receipts are built from the same text. They differ only in the copy label and
            // in the extra lines the customer copy adds after AMOUNT.
            finalResponse.CustomerReceipt = CreateReceipt(json.receipt, ReceiptType.CustomerCopy);
            finalResponse.MerchantReceipt = CreateReceipt(json.receipt, ReceiptType.MerchantCopy);

            // The type is resolved in this order: query paymentType, then json.operation, then the
            // first customer-receipt line that names a type.
            if (finalResponse.TransactionType.Equals(TransactionType.Unknown))
            {
                finalResponse.TransactionType = GetTransactionTypeFromLineValue(json.operation);
            }

            // The receipt scan runs only when neither the query nor json.operation named a type.
            if (finalResponse.TransactionType.Equals(TransactionType.Unknown) && finalResponse.CustomerReceipt != null)
            {
                foreach (var line in finalResponse.CustomerReceipt.Lines)
                {
                    TransactionType transactionType = GetTransactionTypeFromLineValue(line.Line);
                    if (!transactionType.Equals(TransactionType.Unknown))
                    {
                        finalResponse.TransactionType = transactionType;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the receipt text into one ReceiptLine per line. A null receipt gives a Receipt of
        /// the requested type with no lines.
        /// </summary>
        private Receipt CreateReceipt(string jsonReceipt, ReceiptType type)
        {
            Receipt receipt = new Receipt(type);

            if (jsonReceipt != null)
            {
                // The split is on '\n' only, so any '\r' stays at the end of the line text and
                // counts toward the 25-character limit.
                foreach (string s in jsonReceipt.Split('\n'))
                {
                    string line = s;
                    int charAmount = 25;
                    TextSize textSize = TextSize.Regular;
                    TextWeight textWeight = TextWeight.Normal;

                    // Branches are tried in order and only the first match applies. A long line
                    // containing PURCHASE stays Regular size but Bold. A CUSTOMER COPY line is
                    // relabelled only if it has none of the bold words and is at most 25
                    // characters.
                    if (s.Contains("PURCHASE") || s.Contains("VOID") || s.Contains("REFUND") || s.Contains("REVERSE"))
                    {
                        textWeight = TextWeight.Bold;
                    }
                    else if (s.Contains("AMOUNT") || s.Contains("TRANSACTION DECLINED"))
                    {
                        textWeight = TextWeight.Bold;
                    }
                    else if (s.Length > charAmount)
                    {
                        textSize = TextSize.Small;
                    }
                    else if (s.Contains("CUSTOMER COPY") && type.Equals(ReceiptType.MerchantCopy))
                    {
                        // Example: in the merchant copy, "--- CUSTOMER COPY ---" (21 characters)
                        // becomes "--- MERCHANT COPY ---".
                        line = s.Replace("CUSTOMER", "MERCHANT");
                    }

                    // In the customer copy, each line containing AMOUNT is followed by a newline
                    // line and a "--- CUSTOMER COPY ---" line, so one AMOUNT line yields three
                    // entries. The label takes the AMOUNT line's size but normal weight.
                    if (type.Equals(ReceiptType.CustomerCopy) && s.Contains("AMOUNT"))
                    {
                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = line,
                            TextSize = textSize,
                            TextWeight = textWeight
                        });

                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = "\n",
                            TextSize = textSize,
                            TextWeight = textWeight
                        });

                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = "--- CUSTOMER COPY ---",
                            TextSize = textSize,
                            TextWeight = TextWeight.Normal
                        });
                    }
                    else
                    {
                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = line,
                            TextSize = textSize,
                            TextWeight = textWeight
                        });
                    }


                }
            }

            return receipt;
        }

        private string ReceiptLineParser(string[] splitString, int lineLength, int multiply)
        {
            string returnLine = string.Empty;
            string space = string.Empty;
            int mergedStringLength = 0;

            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

            foreach (string s in splitString)
            {
                if (s.Trim().Length > 0)
                {
                    list.Add(s);
                    mergedStringLength += s.Length;
                }
            }

            int padding = lineLength - mergedStringLength;

            if (padding > 5 && splitString.Length <= 2)
            {
                multiply++;
            }

            if (list.Count == 1)
            {
                returnLine = list[0];
            }
            else if (list.Count == 2)
            {
                returnLine = list[0] + space.PadLeft(padding * multiply) + list[1];
            }
            else if (list.Count == 3)
            {
                if (padding <= 3)
                {
                    padding = 1;
                }
                else
                {
                    padding = padding - 3;
                }

                if (list[0].Contains("AMOUNT"))
                {
                    returnLine = list[0] + " " + list[1] + space.PadLeft(padding * multiply) + list[2];
                }
                else
                {
                    returnLine = list[0] + space.PadLeft(padding * multiply) + list[1] + " " + list[2];
                }   
            }
            else if (list.Count == 4)
            {
                if (padding <= 3)
                {
                    padding = 1;
                }
                else
                {
                    padding = padding - 3;
                }
                returnLine = list[0] + " " + list[1] + space.PadLeft(padding * multiply) + list[2] + " " + list[3];
            }
            else
            {
                foreach (string s in list)
                {
                    returnLine += s + " ";
                }
            }
            return returnLine;
        }

        /// <summary>
        /// Only Purchase, Refund and Void have PAX names. Any other type throws InvalidData before
        /// an intent is built.
        /// </summary>
        private string TransactionTypeToString(TransactionType type)
        {
            switch (type)
            {
                case TransactionType.Purchase:
                    return "PAYMENT";
                case TransactionType.Refund:
                    return "REFUND";
                case TransactionType.Void:
                    return "REVERSAL";
                default:
                    PluginLogger.Log(LoggingLevel.Error, "ArgumentException: TransactionType \"" + type.ToString() + "\" is not supported in SytaRen.droid");
                    throw new EFTArgumentException(EFTException.EFTErrorCode.InvalidData, ParamName.CardNumber, "TransactionType \"" + type.ToString() + "\" is not supported in SytaRen.droid");
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive label MasterCard maps to ErMasterCard. Every other label,
        /// including null, gives Visa.
        /// </summary>
        private TenderType GetTenderType(string applicationLabel)
        {
            if (applicationLabel == "MasterCard")
            {
                return TenderType.ErMasterCard;
            }
            return TenderType.Visa;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. NOT_DEFINED, null and any unlisted text all give
        /// Pending.
        /// </summary>
        private AuthorizationStatus GetAuthorizationStatus(string resultCode)
        {
            switch (resultCode)
            {
                case "DECLINED":
                    return AuthorizationStatus.Declined;
                case "APPROVED":
                    return AuthorizationStatus.Approved;
                case "CANCELLED":
                    return AuthorizationStatus.Cancelled;
                case "NOT_DEFINED":
                    return AuthorizationStatus.Pending;
                default:
                    return AuthorizationStatus.Pending;
            }
        }

        /// <summary>
        /// Called only for Pending results from QueryAndJsonToResponse. Only the exact text HOSTOK
        /// counts as success.
        /// </summary>
        private ResultCode GetResultCode(string authorizationCode)
        {
            if (authorizationCode == "HOSTOK")
            {
                return ResultCode.SUCCESS;
            }
            return ResultCode.GENERAL_ERROR;
        }

        /// <summary>
        /// Only the exact input type ICC gives Pin; every other value gives NotSpecified.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod(string inputType)
        {
            if (inputType == "ICC")
            {
                return EFTVerificationMethod.Pin;
            }
            return EFTVerificationMethod.NotSpecified;
        }

        /// <summary>
        /// Upper-cases the text, then tests substrings in a fixed order, so the earlier group wins.
        /// "PURCHASE REFUND" gives Purchase, "REVERSAL" gives Void, and text naming none gives
        /// Unknown.
        /// </summary>
        private TransactionType GetTransactionTypeFromLineValue(string lineValue)
        {
            lineValue = lineValue.ToUpper();

            if (lineValue.Contains("PAYMENT") || lineValue.Contains("PURCHASE"))
            {
                return TransactionType.Purchase;
            }
            if (lineValue.Contains("REFUND"))
            {
                return TransactionType.Refund;
            }
            if (lineValue.Contains("REVERSAL") || lineValue.Contains("VOID"))
            {
                return TransactionType.Void;
            }
            return TransactionType.Unknown;
        }

        /// <summary>
        /// Returns the parsed JSON file that the payment app names in the extendedUri extra. It
        /// returns null when the query status is Cancelled, Declined or Pending, or when the intent
        /// has no extras.
        /// </summary>
        private JsonPurchaseResponse GetJson(Intent intent, Context context)
        {
            string content = string.Empty;
            // Every failure in here, including the empty-content and parse errors thrown below, is
            // rewrapped as Unknown "Could not read file from Pax". Callers never see
            // SytaRenFailedToProcessResult from this method.
            try
            {
                TransactionResponse finalResponse = ProcessQuery(intent);
                // Statuses other than these three, such as Approved, go on to read the file.
                if (finalResponse.AuthorizationStatus == AuthorizationStatus.Cancelled || finalResponse.AuthorizationStatus == AuthorizationStatus.Declined || finalResponse.AuthorizationStatus == AuthorizationStatus.Pending)
                {
                    return null;
                }

                if (intent.Extras != null)
                {
                    // The extra is read as a parcelable, turned back into an Android Uri through
                    // its string form, and opened read-only through the ContentResolver.
                    Java.Lang.Object rawUri = intent.Extras.GetParcelable("extendedUri");
                    Uri uri = Uri.Parse(rawUri.ToString());
                    using (ParcelFileDescriptor fileDescriptor = context.ContentResolver.OpenFileDescriptor(uri, "r"))
                    {
                        Java.IO.FileInputStream input = new Java.IO.FileInputStream(fileDescriptor.FileDescriptor);
                        // The buffer is sized from Available() and filled by one Read call, and
                        // the bytes are decoded with Encoding.Default.
                        var buffer = new byte[input.Available()];
                        input.Read(buffer);
                        content = Encoding.Default.GetString(buffer);
                    }

                    if (!string.IsNullOrEmpty(content))
                    {
                        PluginLogger.Log(LoggingLevel.Info, content);
                        return ParseToJson(content);
                    }
                    else
                    {
                        PluginLogger.Log(LoggingLevel.Error, "Content from PAX is empty");
                        throw new EFTException(EFTException.EFTErrorCode.SytaRenFailedToProcessResult, "Content from PAX is empty");
                    }    
                }
                // Without extras there is no file to read, and ProcessResponse treats the null
                // like a result with no JSON.
                return null;
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could not read file from Pax");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not read file from Pax", e);
            }


        }

        /// <summary>
        /// Json.NET leaves properties missing from the file at their defaults, so a partial file
        /// still parses.
        /// </summary>
        private JsonPurchaseResponse ParseToJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<JsonPurchaseResponse>(json);
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Could not parse json from PAX");
                throw new EFTException(EFTException.EFTErrorCode.SytaRenFailedToProcessResult, "Could not parse json from PAX", e);
            }
        }

        /// <summary>
        /// Writes each character's code in upper-case hex. It then prefixes DF8105 and the length,
        /// taken as half the hex digit count and padded to two hex digits. Example: "AB" gives 41
        /// and 42, so the hex is 4142, the length is 02, and the result is DF8105024142.
        /// </summary>
        private string ConvertStringToHexTag(string textToConvert)
        {
            PluginLogger.Log(LoggingLevel.Debug, "ConvertStringToHexTag");

            StringBuilder sb = new StringBuilder();

            foreach (char c in textToConvert)
            {
                int intValue = c;
                sb.Append(intValue.ToString("X"));
            }

            var hexLength = sb.Length / 2;
            var strHexLength = hexLength.ToString("X").PadLeft(2, '0');

            StringBuilder returnSb = new StringBuilder();
            // Empty input leaves the result empty rather than producing a tag with length 00.
            if(hexLength > 0)
            {
                returnSb.Append("DF8105");
                returnSb.Append(strHexLength);
                returnSb.Append(sb);
            }

            PluginLogger.Log(LoggingLevel.Verbose, string.Format("Altered text [{0}] to [{1}]", textToConvert, returnSb.ToString()));

            return returnSb.ToString();
        } 
    }
}
