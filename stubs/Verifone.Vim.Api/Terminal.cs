// Stand-in for a Verifone payment terminal behind the VIM library, which cannot be had here: a simulated
// terminal that computes every answer from what it is sent. Settings: VIM_TERMINAL_PASSWORD, the merchant
// password asked before a refund or a reversal (unset: none is asked), and VIM_TERMINAL_CARD_MS, how long
// a transaction waits for the card (default 1000).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;

namespace Verifone.Vim.Api
{
    internal class Terminal : IVimApi, IPrintReceiver
    {
        private readonly string serialNumber;
        private readonly HashSet<string> ecrIds = new HashSet<string>();
        // Every transaction's outcome by service id: a TransactionResult or a TransactionFailureResult.
        private readonly Dictionary<string, object> outcomes = new Dictionary<string, object>();
        private readonly HashSet<string> reversedTransactionIds = new HashSet<string>();
        private int transactionCount;
        private string lastReceipt;
        private CancellationTokenSource running;

        internal Terminal(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public void Login(LoginParameters parameters, ILoginResultListener listener)
        {
            if (string.IsNullOrEmpty(parameters.EcrId))
            {
                listener.OnFailure(new LoginFailureResult { Error = FailureErrorType.INVALID_PARAMETER, AdditionalReason = "No ECR id" });
                return;
            }
            this.ecrIds.Add(parameters.EcrId);
            listener.OnSuccess(new LoginResult
            {
                TerminalSoftwareManufacturer = "stand-in",
                TerminalSoftwareName = nameof(Terminal),
                TerminalSoftwareVersion = typeof(Terminal).Assembly.GetName().Version.ToString(),
                TerminalSerialNumber = this.serialNumber,
                TerminalCapabilities = string.Join(",", parameters.EcrCapabilities),
                TerminalGlobalStatus = TerminalGlobalStatusType.OK
            });
        }

        public void Logout(LogoutParameters parameters, ILogoutResultListener listener)
        {
            if (this.ecrIds.Remove(parameters.EcrId))
            {
                listener.OnSuccess(new LogoutResult());
                return;
            }
            listener.OnFailure(new LogoutFailureResult { Error = FailureErrorType.NOT_LOGGED_IN, AdditionalReason = "ECR " + parameters.EcrId + " is not logged in" });
        }

        /// <summary>The transaction runs from this call on, in a background task, until one callback ends it.</summary>
        public void StartTransaction(TransactionParameters parameters, ITransactionResultListener listener)
        {
            string serviceId = Guid.NewGuid().ToString("N");
            var abort = new CancellationTokenSource();
            this.running = abort;
            Task.Run(async () =>
            {
                object outcome;
                try
                {
                    outcome = await this.Transact(parameters, serviceId, listener, abort.Token);
                }
                catch (OperationCanceledException)
                {
                    outcome = Failure(serviceId, FailureErrorType.ABORTED, "Aborted by the ECR");
                }
                lock (this.outcomes)
                {
                    this.outcomes[serviceId] = outcome;
                }
                if (outcome is TransactionResult result)
                {
                    listener.OnSuccess(result);
                }
                else
                {
                    listener.OnFailure((TransactionFailureResult)outcome);
                }
            });
        }

        public void Abort(AbortParameters parameters) => this.running?.Cancel();

        public void TransactionStatus(TransactionStatusParameters parameters, ITransactionStatusResultListener listener)
        {
            object outcome;
            lock (this.outcomes)
            {
                this.outcomes.TryGetValue(parameters.ReferenceServiceId ?? "", out outcome);
            }
            if (outcome is TransactionResult result)
            {
                listener.OnSuccess(result);
                return;
            }
            listener.OnFailure(outcome as TransactionFailureResult ?? Failure(parameters.ReferenceServiceId, FailureErrorType.NOT_FOUND, "No transaction has service id " + parameters.ReferenceServiceId));
        }

        /// <summary>LAST_SERVICE shows the last receipt again.</summary>
        public void StartAdmin(AdminParameters parameters, IAdminResultListener listener)
        {
            if (this.lastReceipt == null)
            {
                listener.OnFailure(new AdminFailureResult { Error = FailureErrorType.NOT_FOUND, AdditionalReason = "No last service" });
                return;
            }
            listener.OnDisplayRequest(Display(this.lastReceipt));
            listener.OnSuccess(new AdminResult { ServiceIdentification = parameters.ServiceIdentification });
        }

        private async Task<object> Transact(TransactionParameters parameters, string serviceId, ITransactionResultListener listener, CancellationToken abort)
        {
            if (!this.ecrIds.Contains(parameters.EcrId))
            {
                return Failure(serviceId, FailureErrorType.NOT_LOGGED_IN, "ECR " + parameters.EcrId + " is not logged in");
            }
            if (parameters.Amount <= 0)
            {
                return Failure(serviceId, FailureErrorType.INVALID_PARAMETER, "Amount " + parameters.Amount.ToString(CultureInfo.InvariantCulture) + " is not above 0");
            }
            TransactionResult original = null;
            if (parameters.Type == TransactionType.REVERSAL)
            {
                lock (this.outcomes)
                {
                    original = this.outcomes.Values.OfType<TransactionResult>().FirstOrDefault(result =>
                        result.TerminalId == parameters.TerminalId
                        && result.TerminalTransactionId == parameters.TerminalTransactionId
                        && !this.reversedTransactionIds.Contains(result.TerminalTransactionId));
                }
                if (original == null)
                {
                    return Failure(serviceId, FailureErrorType.NOT_FOUND, "No approved, unreversed transaction " + parameters.TerminalTransactionId + " on terminal " + parameters.TerminalId);
                }
            }
            CurrencyType currency = original?.Currency ?? parameters.Currency;
            string amount = parameters.Amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency;
            listener.OnDisplayRequest(Display(parameters.Type + " " + amount));

            string password = Environment.GetEnvironmentVariable("VIM_TERMINAL_PASSWORD");
            if (parameters.Type != TransactionType.PURCHASE && !string.IsNullOrEmpty(password))
            {
                var input = new InputReceiver();
                listener.OnInputRequest(
                    new InputRequestData
                    {
                        DisplayOutput = DisplayOutput.Of("Merchant password")
                    },
                    input);
                string text;
                try
                {
                    text = await input.Text.Task.WaitAsync(abort);
                }
                catch (OperationCanceledException)
                {
                    listener.OnInputRequestAborted(new InputRequestAbortedData());
                    throw;
                }
                if (text != password)
                {
                    return Failure(serviceId, FailureErrorType.REFUSED, "Wrong merchant password");
                }
            }

            listener.OnDisplayRequest(Display("Present card"));
            string cardMilliseconds = Environment.GetEnvironmentVariable("VIM_TERMINAL_CARD_MS");
            await Task.Delay(int.TryParse(cardMilliseconds, out int milliseconds) ? milliseconds : 1000, abort);

            var approved = new TransactionResult
            {
                ServiceId = serviceId,
                TerminalId = this.serialNumber,
                TerminalTransactionId = Interlocked.Increment(ref this.transactionCount).ToString("D6"),
                EcrTransactionId = parameters.EcrTransactionId,
                Amount = parameters.Amount,
                Currency = currency
            };
            if (original != null)
            {
                lock (this.outcomes)
                {
                    this.reversedTransactionIds.Add(original.TerminalTransactionId);
                }
            }
            this.lastReceipt = string.Join("\n", parameters.Type, amount, "Terminal " + this.serialNumber + " transaction " + approved.TerminalTransactionId, "APPROVED");
            listener.OnPrintRequest(new PrintRequestData { ReceiptText = this.lastReceipt }, this);
            return approved;
        }

        private static TransactionFailureResult Failure(string serviceId, FailureErrorType error, string reason) =>
            new TransactionFailureResult { ServiceId = serviceId, Error = error, AdditionalReason = reason };

        private static DisplayRequestData Display(string text) =>
            new DisplayRequestData { DisplayOutput = new List<DisplayOutput> { DisplayOutput.Of(text) } };

        private class InputReceiver : IInputReceiver
        {
            internal readonly TaskCompletionSource<string> Text = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

            public void InputText(string text) => this.Text.TrySetResult(text);
        }
    }
}
