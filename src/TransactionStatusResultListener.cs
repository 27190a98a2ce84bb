/*
 * Waits for the outcome of a transaction-status query and keeps it as a TransactionResponse. The
 * caller hands in a SemaphoreSlim, makes the query and waits. One outcome callback writes the
 * response and releases the semaphore, and the caller then reads GetTransactionResult. Text is
 * built by TransactionResultListener.ToResponse, so a queried transaction reads the same as when
 * it ran.
 */
using MelveDex.Engine.Domain.EFT;
using MelveDex.Engine.Domain.Services;
using System.Threading;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common;

namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    /// <summary>
    /// Keeps the referenced transaction's outcome in the form TransactionResultListener gives it and
    /// releases the semaphore once for each outcome.
    /// </summary>
    class TransactionStatusResultListener : ITransactionStatusResultListener
    {
        private SemaphoreSlim signal;
        /// <summary>
        /// Only the response text is kept, not the service id or the raw TransactionResult.
        /// </summary>
        private TransactionResponse response;

        public void SetSemaphoreSlim(SemaphoreSlim signal)
        {
            this.signal = signal;
        }

        /// <summary>
        /// Despite the name, this gives the TransactionResponse, not a TransactionResult.
        /// </summary>
        public TransactionResponse GetTransactionResult()
        {
            return this.response;
        }

        public void OnSuccess(TransactionResult result)
        {
            Logger.Log(LoggingLevel.Information, "TransactionStatusResultListener.OnSuccess");
            this.response = TransactionResultListener.ToResponse(result);
            // Release comes after the write, so the woken caller sees this response.
            this.signal.Release();
        }

        public void OnFailure(TransactionFailureResult result)
        {
            Logger.Log(LoggingLevel.Information, "TransactionStatusResultListener.OnFailure");
            this.response = TransactionResultListener.ToResponse(result);
            this.signal.Release();
        }

        public void OnTimeout(TimeoutReason reason)
        {
            Logger.Log(LoggingLevel.Information, "TransactionStatusResultListener.OnTimeout");
            this.response = TransactionResultListener.ToResponse(reason);
            this.signal.Release();
        }
    }
}
