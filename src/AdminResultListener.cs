/*
 * Collects the outcome of an admin request from the Verifone VIM API and hands it to another
 * thread through a SemaphoreSlim given to it beforehand. Success, failure and timeout each write
 * lastServiceIdentification and then release the semaphore once, so a thread waiting on it can
 * read that field after waking. Display and input requests that arrive meanwhile are logged, and
 * input prompts are answered at once. Print requests and aborted inputs are only logged and do not
 * release anything.
 */
using MelveDex.Engine.Domain.Services;
using System;
using System.Threading;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Print;

namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    class AdminResultListener : IAdminResultListener

    {
        private SemaphoreSlim signal;
        /// <summary>
        /// Public so the waiting side can read it; it keeps its previous value until the next
        /// success, failure or timeout callback overwrites it.
        /// </summary>
        public String lastServiceIdentification;
        /// <summary>
        /// Must be called before any result arrives; OnSuccess, OnFailure and OnTimeout call Release
        /// on this field without a null check.
        /// </summary>
        public void SetSemaphoreSlim(SemaphoreSlim signal)
        {
            this.signal = signal;
        }
        

        public void OnSuccess(AdminResult result)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnSuccess");

            ServiceIdentificationType identificationType = result.ServiceIdentification;
            // Holds the service identification as text; a failure or timeout clears it.
            lastServiceIdentification = identificationType.ToString();
            // The field is written before Release so a thread woken by the semaphore reads this
            // result rather than an earlier one.
            signal.Release();
        }

        public void OnFailure(AdminFailureResult result)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnFailure");

            // Error and reason are only logged; to the waiting side a failure shows up just as a
            // null identification.
            FailureErrorType error = result.Error;
            string additional_reason = result.AdditionalReason;
            Logger.Log(LoggingLevel.Error, "Admin Failed Error: " + error.ToString());
            Logger.Log(LoggingLevel.Error, "Admin Failed, additionalReason: " + additional_reason);
            lastServiceIdentification = null;
            signal.Release();
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnDisplayRequest");

            // Only Text outputs are logged. A null Format compares unequal to
            // DisplayFormatType.Text, so it is skipped like any other format.
            foreach (DisplayOutput output in requestData.DisplayOutput)
            {
                DisplayContent content = output.Content;
                DisplayFormatType? format = content.Format;
                if (format == DisplayFormatType.Text)
                {
                    String receiptText = content.Text.PlainText;
                    Logger.Log(LoggingLevel.Debug, receiptText);
                }
            }
        }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnInputRequest");

            // An input request carries a single DisplayOutput, not a list, so it is checked
            // directly.
            DisplayOutput output = requestData.DisplayOutput;
            DisplayContent content = output.Content;
            DisplayFormatType? format = content.Format;
            if (format == DisplayFormatType.Text)
            {
                String receiptText = content.Text.PlainText;
                Logger.Log(LoggingLevel.Debug, "ReceiptText: " + receiptText);
            }
            String defaultString = requestData.DefaultInputString;
            // Every input prompt is answered with the terminal's own default input.
            inputReceiver.InputText(defaultString);
        }

        /// <summary>
        /// No Release here: an aborted prompt is not an outcome, so a waiting thread stays blocked
        /// until success, failure or timeout arrives.
        /// </summary>
        public void OnInputRequestAborted(InputRequestAbortedData requestData)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnInputRequestAborted");
        }

        /// <summary>
        /// printReceiver is not called and the semaphore is not released; the request is only
        /// logged.
        /// </summary>
        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnPrintRequest");
        }

        /// <summary>
        /// A timeout clears lastServiceIdentification and releases the waiting caller, as a failure
        /// does.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnTimeout");
            lastServiceIdentification = null;
            signal.Release();
        }
    }
}
