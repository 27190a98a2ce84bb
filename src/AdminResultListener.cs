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
    /// <summary>
    /// Receives admin results from the terminal and releases the semaphore set through
    /// SetSemaphoreSlim, so a caller blocked on it can continue.
    /// </summary>
    class AdminResultListener : IAdminResultListener

    {
        private SemaphoreSlim signal;
        public String lastReciept;
        /// <summary>
        /// Must be called before any result arrives; OnSuccess and OnFailure call Release on this
        /// field without a null check.
        /// </summary>
        public void SetSemaphoreSlim(SemaphoreSlim signal)
        {
            this.signal = signal;
        }
        

        public void OnSuccess(AdminResult result)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnSuccess");

            ServiceIdentificationType identificationType = result.ServiceIdentification;
            // Holds the service identification as text, not receipt content; it is only set on
            // success and keeps its previous value after a failure.
            lastReciept = identificationType.ToString();
            signal.Release();
        }

        public void OnFailure(AdminFailureResult result)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnFailure");

            FailureErrorType error = result.Error;
            string additional_reason = result.AdditionalReason;
            // The error and reason read above are not logged or stored, so the caller only sees
            // that the wait ended, not why.
            signal.Release();
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnDisplayRequest");

            foreach (DisplayOutput output in requestData.DisplayOutput)
            {
                DisplayDeviceType displayDevice = output.DeviceType;
                DisplayContent content = output.Content;
                DisplayFormatType? format = content.Format;
                // Format is nullable; outputs with a null or non-text format are skipped without
                // logging.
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

            // Unlike OnDisplayRequest, this reads a single output and dereferences it and its
            // Content without a null check.
            DisplayOutput output = requestData.DisplayOutput;
            InputType inputType = requestData.InputType;
            DisplayDeviceType displayDevice = output.DeviceType;
            DisplayContent content = output.Content;
            DisplayFormatType? format = content.Format;
            if (format == DisplayFormatType.Text)
            {
                String receiptText = content.Text.PlainText;
                Logger.Log(LoggingLevel.Debug, "ReceiptText: " + receiptText);
            }
            DisplayDeviceType deviceType = requestData.DeviceType;
            String defaultString = requestData.DefaultInputString;
            int timoutInSeconds = requestData.TimeoutInSeconds;
            int minLength = requestData.MinLength;
            int maxLength = requestData.MaxLength;
            // Every input prompt is answered with this fixed code, whatever the input type or the
            // length limits read above.
            inputReceiver.InputText("1234");
        }

        public void OnInputRequestAborted(InputRequestAbortedData requestData)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnInputRequestAborted");
        }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnPrintRequest");
        }

        /// <summary>
        /// Timeouts do not release the semaphore here, so a caller waiting on an admin result is
        /// not woken by this callback.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            Logger.Log(LoggingLevel.Information, "AdminResultListener.OnTimeout");
        }
    }
}
