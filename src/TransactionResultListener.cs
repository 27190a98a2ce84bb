/*
 * Turns the end of a terminal purchase, refund or reversal into a TransactionResponse for the
 * host, and lets a waiting caller resume. The caller hands in a SemaphoreSlim, starts the request
 * and waits on it. Exactly one of OnSuccess, OnFailure or OnTimeout then stores the outcome and
 * releases the semaphore, after which the caller reads GetResponse, GetTransactionResult and
 * ServiceId. Display and print requests are only logged. The static ToResponse overloads are
 * shared with TransactionStatusResultListener, so both give the same text for the same outcome.
 */
using MelveDex.Engine.Domain.EFT;
using MelveDex.Engine.Domain.Services;
using System.Globalization;
using System.Threading;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Print;

namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    /// <summary>
    /// Keeps the outcome of a purchase, refund or reversal, answers the terminal's password prompt
    /// with Password, and releases the semaphore once for each success, failure or timeout.
    /// </summary>
    class TransactionResultListener : ITransactionResultListener
    {
        /// <summary>
        /// Must be set through SetSemaphoreSlim before any outcome callback runs, since each of
        /// them calls Release on it.
        /// </summary>
        private SemaphoreSlim signal;
        private TransactionResult transactionResult;
        private TransactionResponse response;

        public string Password { get; set; }

        /// <summary>The service id of the last outcome, success or failure.</summary>
        public string ServiceId { get; private set; }

        public void SetSemaphoreSlim(SemaphoreSlim signal)
        {
            this.signal = signal;
        }

        /// <summary>The approved result, or null after a failure or timeout.</summary>
        public TransactionResult GetTransactionResult()
        {
            return this.transactionResult;
        }

        public TransactionResponse GetResponse()
        {
            return this.response;
        }

        public void OnSuccess(TransactionResult result)
        {
            Logger.Log(LoggingLevel.Information, "TransactionResultListener.OnSuccess");
            this.ServiceId = result.ServiceId;
            this.transactionResult = result;
            this.response = ToResponse(result);
            // Release comes after every field is written, so a caller woken by the semaphore reads
            // this outcome rather than an earlier one.
            this.signal.Release();
        }

        public void OnFailure(TransactionFailureResult result)
        {
            Logger.Log(LoggingLevel.Information, "TransactionResultListener.OnFailure");
            this.ServiceId = result.ServiceId;
            // Cleared so that GetTransactionResult gives null after a failure, even if this
            // instance kept an approval from an earlier request.
            this.transactionResult = null;
            this.response = ToResponse(result);
            this.signal.Release();
        }

        public void OnTimeout(TimeoutReason reason)
        {
            Logger.Log(LoggingLevel.Information, "TransactionResultListener.OnTimeout");
            // A timeout carries no service id, so none from an earlier outcome is kept.
            this.ServiceId = null;
            this.transactionResult = null;
            this.response = ToResponse(reason);
            this.signal.Release();
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            Logger.Log(LoggingLevel.Information, "TransactionResultListener.OnDisplayRequest");
            foreach (DisplayOutput output in requestData.DisplayOutput)
            {
                // Only text-format outputs are logged; a null or other format is skipped.
                if (output.Content.Format == DisplayFormatType.Text)
                {
                    Logger.Log(LoggingLevel.Debug, output.Content.Text.PlainText);
                }
            }
        }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            Logger.Log(LoggingLevel.Information, "TransactionResultListener.OnInputRequest");
            // Every input request is answered with Password, whatever it asks. The value is passed
            // as it stands, even when it is null.
            inputReceiver.InputText(this.Password);
        }

        public void OnInputRequestAborted(InputRequestAbortedData requestData)
        {
            Logger.Log(LoggingLevel.Information, "TransactionResultListener.OnInputRequestAborted");
        }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            Logger.Log(LoggingLevel.Information, "TransactionResultListener.OnPrintRequest");
            // Nothing is sent back through printReceiver; the receipt is only logged.
            Logger.Log(LoggingLevel.Debug, requestData.ReceiptText);
        }

        internal static TransactionResponse ToResponse(TransactionResult result)
        {
            // For example, 12.5 EUR with terminal transaction 000001, ECR transaction 7 and
            // service id ab gives "Approved 12.50 EUR, terminal transaction 000001, ECR
            // transaction 7, service id ab". A null EcrTransactionId concatenates as empty text.
            return new TransactionResponse
            {
                ResultCode = ResultCode.SUCCESS,
                EftMessage = "Approved " + result.Amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + result.Currency
                    + ", terminal transaction " + result.TerminalTransactionId
                    + ", ECR transaction " + result.EcrTransactionId
                    + ", service id " + result.ServiceId
            };
        }

        internal static TransactionResponse ToResponse(TransactionFailureResult result)
        {
            // For example, REFUSED with the reason "Wrong merchant password" gives "REFUSED: Wrong
            // merchant password".
            return new TransactionResponse { ResultCode = ResultCode.FALIURE, EftMessage = result.Error + ": " + result.AdditionalReason };
        }

        internal static TransactionResponse ToResponse(TimeoutReason reason)
        {
            // The enum name is appended, for example "Timeout: NO_RESPONSE".
            return new TransactionResponse { ResultCode = ResultCode.FALIURE, EftMessage = "Timeout: " + reason };
        }
    }
}
