/*
 * Adapts the Verifone VIM payment-terminal API to the IDAL interface. Initialize creates one VIM
 * instance with a log folder and the listener objects, and every later operation goes through the
 * VimApi exposed by the VIM listener. Each terminal request builds its parameter object, hands the
 * one shared semaphore to the matching result listener, starts the call, awaits the semaphore and
 * then reads the outcome back from that listener. Purchase and refund record the terminal's result
 * and service id in static fields, which reversal and the last-transaction queries read later.
 * Initialize must run before any other call, and Cleanup undoes it so that a later Initialize
 * starts a fresh VIM.
 */
namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    // The DAL class. It will be initialized once per ApplicationRuntime,
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using MelveDex.Engine.Domain.EFT;
    using MelveDex.Engine.Domain.ExternalAccessoryManagement;
    using MelveDex.Engine.Domain.Services;
    using global::Verifone.Vim.Api;
    using global::Verifone.Vim.Api.Common;
    using global::Verifone.Vim.Api.Common.Token;
    using global::Verifone.Vim.Api.Configuration;
    using global::Verifone.Vim.Api.Parameters;
    using global::Verifone.Vim.Api.Results;

    /// <summary>
    /// Holds one VIM reference and its listeners per object, while the two static fields are shared
    /// by every instance in the process.
    /// </summary>
    internal class DAL : IDAL
    {
        /// <summary>
        /// Set only by Initialize, and only while it is null, and set back to null by Cleanup, so a
        /// non-null value marks an initialised VIM.
        /// </summary>
        internal IVim vim;

        /// <summary>
        /// Result of the most recent purchase or refund. It is static, so it survives Cleanup and
        /// is seen by every DAL instance. Reversal takes its terminal id and terminal transaction
        /// id from here, and it stays null until the first purchase or refund reaches its result
        /// step.
        /// </summary>
        private static TransactionResult lastTransactionResult;

        /// <summary>
        /// Service id of the most recent purchase or refund. GetLastTransactionRaw always queries
        /// it, and GetLastTransaction queries it when the request carries no EFT transaction id. It
        /// is null until one has completed.
        /// </summary>
        private static string lastServiceId;

        private TerminalConnectListener terminalConnectListener;

        /// <summary>
        /// Receives the connection-status callback passed to Initialize and exposes VimApi. The
        /// guarded methods throw EAException with EADeviceUnavailable while VimApi is null.
        /// </summary>
        private VimListener vimListener;

        private LoginResultListener loginResultListener;

        private LogoutResultListener logoutResultListener;

        private TransactionResultListener transactionResultListener;

        private TransactionStatusResultListener transactionStatusResultListener;

        private AdminResultListener adminResultListener;

        /// <summary>
        /// Creates fresh listeners on every call. It builds and initialises the VIM, and registers
        /// the terminal-connect and VIM listeners with it, only when no VIM exists yet, which holds
        /// again after Cleanup.
        /// </summary>
        public void Initialize(
            ConnectionStatusChanged connectionStatusChanged)
        {
            this.terminalConnectListener = new
                TerminalConnectListener();
            this.vimListener = new
                VimListener(connectionStatusChanged);
            this.loginResultListener = new
                LoginResultListener();
            this.logoutResultListener = new
                LogoutResultListener();
            this.transactionResultListener = new
                TransactionResultListener();
            this.transactionStatusResultListener = new
                TransactionStatusResultListener();
            this.adminResultListener = new
                AdminResultListener();
            if (this.vim == null)
            {
                try
                {
                    // Get a path to local application data. Our plugin we have created a temporary
                    // directory to store the applications log that will be configurable via Vim Log Level
                    string localApplicationData = Environment.GetEnvironmentVariable("LocalAppData");
                    // If LocalAppData is unset, GetEnvironmentVariable returns null and
                    // Path.Combine throws ArgumentNullException, which leaves Initialize with no
                    // VIM created.
                    String vimLogFolder = Path.Combine(localApplicationData, "vimLog");

                    // Create the folder if not exists.
                    Directory.CreateDirectory(vimLogFolder);


                    // Logging goes to the vimLog folder at INFO level. These are the only settings
                    // given to the configuration builder.
                    this.vim = VimFactory.CreateVim(
                        new VimConfig.Builder()
                            .LogLocation(vimLogFolder)
                            .LogLevel(VimLogLevel.INFO)

                            .Build());

                    // Initialize the VIM library and register the listener's
                    // for callbacks from vim.
                    this.vim.SetTerminalConnectListener(
                        this.terminalConnectListener);
                    this.vim.AddVimListener(this.vimListener);
                    // Initialise runs after both listeners are registered, so they are attached
                    // before the library starts.
                    this.vim.Initialise();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uninitialises the VIM, then the finally block drops every listener and the VIM reference
        /// even if UnInitialise throws. Initialize must therefore run again before any other method
        /// is used. The static last-transaction fields are left as they are.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                this.vim.UnInitialise();
            }
            catch
            {
                throw;
            }
            finally
            {
                this.terminalConnectListener = null;
                this.vimListener = null;
                this.loginResultListener = null;
                this.logoutResultListener = null;
                this.transactionResultListener = null;
                this.transactionStatusResultListener = null;
                this.adminResultListener = null;
                this.vim = null;
            }
        }

        /// <summary>
        /// Sends a login carrying the POS identity and its advertised capabilities, then returns
        /// the boolean the login listener holds once the semaphore has been released.
        /// </summary>
        public async Task<bool> Login(
            string softwareVersion,
            string softwareName,
            string softwareManufacturer,
            string ecrId,
            string ecrSerial)
        {

            if (this.vimListener.VimApi == null)
            {
                throw new EAException(
                    EAException.EAErrorCode.EADeviceUnavailable,
                    "VimApi is needed to perform this action");
            }
            try
            {
                // Eight ECR capabilities are advertised, among them purchase with cashback,
                // duplicate receipt and administration. The terminal language is fixed to English.
                var parameters = new LoginParameters.Builder()
                    .SoftwareVersion(softwareVersion)
                    .SoftwareName(softwareName)
                    .SoftwareManufacturer(softwareManufacturer)
                    .EcrId(ecrId)
                    .EcrSerial(ecrSerial)
                    .AddEcrCapability(
                        EcrCapabilitiesType.DuplicateReceipt)
                    .AddEcrCapability(
                        EcrCapabilitiesType.SignatureVerification)
                    .AddEcrCapability(
                        EcrCapabilitiesType.PurchaseCashback)
                    .AddEcrCapability(
                        EcrCapabilitiesType.PurchaseEmi)
                    .AddEcrCapability(
                        EcrCapabilitiesType.VersionInfo)
                    .AddEcrCapability(
                        EcrCapabilitiesType.Ql)
                    .AddEcrCapability(
                        EcrCapabilitiesType.Inquiry)
                    .AddEcrCapability(
                        EcrCapabilitiesType.Administration)
                    .EcrLanguage(LanguageType.ENGLISH)
                    .Build();

                // The semaphore is handed to the listener before Login is called, because the wait
                // below can only complete once it is released.
                this.loginResultListener.SetSemaphoreSlim(this.signal);

                // Call the VIM API to attempt to connect to a terminal.
                this.vimListener.VimApi.Login(
                    parameters,
                    this.loginResultListener);
                // With an initial count of 0 and a maximum of 1, WaitAsync cannot finish until a
                // Release. A second Release made before a wait has consumed the first throws
                // SemaphoreFullException.
                await this.signal.WaitAsync();
                return this.loginResultListener.loginResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same request, wait and read pattern as Login, with only the ECR id as a
        /// parameter, and returns the logout listener's result.
        /// </summary>
        public async Task<bool> Logout(string ecrId)
        {
            if (this.vimListener.VimApi == null)
            {
                throw new EAException(
                    EAException.EAErrorCode.EADeviceUnavailable,
                    "VimApi is needed to perform this action");
            }
            try
            {
                LogoutParameters parameters = new LogoutParameters.Builder()
                    .EcrId(ecrId)
                    .Build();
                this.logoutResultListener.SetSemaphoreSlim(this.signal);

                // Call the VIM API to log out from the terminal.
                this.vimListener.VimApi.Logout(
                    parameters,
                    this.logoutResultListener);
                await this.signal.WaitAsync();
                return this.logoutResultListener.logoutResult;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs a card purchase and records the terminal result and service id in the static
        /// fields. It returns the listener's response, or throws EFTException with the response's
        /// EFT message when the result code is FALIURE.
        /// </summary>
        public async Task<TransactionResponse> Purchase(
            IVIMRequest request)
        {
            if (this.vimListener.VimApi == null)
            {
                throw new EAException(
                    EAException.EAErrorCode.EADeviceUnavailable,
                    "VimApi is needed to perform this action");
            }
            try
            {
                // create transaction id
                TransactionId transactionId = TransactionId.CreateNext(
                    request.TransactionId);

                // The currency is mapped while the parameters are built, so an unsupported
                // currency throws before the listener gets the semaphore or the terminal is
                // contacted. Unlike a refund, a purchase also requests a CARD_PAN token.
                TransactionParameters parameters =
                    new TransactionParameters.PurchaseBuilder()
                    .EcrId(request.ECRId)
                    .EcrTransactionId(transactionId)
                    .Amount(request.TotalAmount)
                    .Currency(this.GetCurrencyType(request.CurrencyType))
                    .AddTokenRequest(
                    new TokenRequest.Builder().
                    Type(TokenType.CARD_PAN).Build())
                    .Build();
                this.transactionResultListener.SetSemaphoreSlim(
                    this.signal);

                // set password for the transaction result listener
                this.transactionResultListener.Password = request.Password;

                // Call the VIM API to activate user interactive transaction.
                this.vimListener.VimApi.StartTransaction(
                    parameters,
                    this.transactionResultListener);
                await this.signal.WaitAsync();
                // Both static fields are set before the result code is checked, so they hold this
                // transaction's values even when the method then throws for FALIURE.
                lastServiceId = this.transactionResultListener.ServiceId;
                lastTransactionResult =
                    this.transactionResultListener
                    .GetTransactionResult();
                var content = this.transactionResultListener.GetResponse();
                if (content.ResultCode ==
                    ResultCode.FALIURE)
                {
                    throw new EFTException(
                        EFTException.EFTErrorCode.Error,
                        content.EftMessage);
                }
                return content;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Mirrors Purchase but uses the refund builder and makes no token request. It updates the
        /// same static fields before checking the result, so a later reversal targets this refund.
        /// </summary>
        public async Task<TransactionResponse> Refund(
            IVIMRequest request)
        {
            if (this.vimListener.VimApi == null)
            {
                throw new EAException(
                    EAException.EAErrorCode.EADeviceUnavailable,
                    "VimApi is needed to perform this action");
            }
            try
            {
                // create transaction id
                TransactionId transactionId = TransactionId.CreateNext(
                    request.TransactionId);

                TransactionParameters parameters =
                    new TransactionParameters.RefundBuilder()
                    .EcrId(request.ECRId)
                    .EcrTransactionId(transactionId)
                    .Amount(request.TotalAmount)
                    .Currency(
                    this.GetCurrencyType(request.CurrencyType))
                    .Build();
                this.transactionResultListener.SetSemaphoreSlim(
                    this.signal);

                // set password for the transaction result listener
                this.transactionResultListener.Password = request.Password;

                // Call the VIM API to activate user interactive transaction.
                this.vimListener.VimApi.StartTransaction(
                    parameters,
                    this.transactionResultListener);
                await this.signal.WaitAsync();
                lastServiceId = this.transactionResultListener.ServiceId;
                lastTransactionResult =
                    this.transactionResultListener.GetTransactionResult();
                var content = this.transactionResultListener.GetResponse();
                if (content.ResultCode ==
                    ResultCode.FALIURE)
                {
                    throw new EFTException(
                        EFTException.EFTErrorCode.Error,
                        content.EftMessage);
                }
                return content;
            }
            catch
            {
                throw;
            }
        }

        public async Task<TransactionResponse> Reversal(
            IVIMRequest request)
        {
            if (this.vimListener.VimApi == null)
            {
                throw new EAException(
                    EAException.EAErrorCode.EADeviceUnavailable,
                    "VimApi is needed to perform this action");
            }
            try
            {
                // Reversal targets the terminal and transaction ids of the last purchase or refund
                // run through this class, not anything in the request. It throws EFTException if
                // the last one failed or none has completed in this process. It does not update
                // lastServiceId or lastTransactionResult, so a later status query still refers to
                // the original transaction.
                if (lastTransactionResult == null)
                {
                    throw new EFTException(
                        EFTException.EFTErrorCode.Error,
                        "There is no approved transaction to reverse");
                }
                // The ECR id and amount come from the request, while the terminal id and terminal
                // transaction id come from the stored result. No currency is set on a reversal.
                TransactionParameters parameters =
                    new TransactionParameters.ReversalBuilder()
                    .EcrId(request.ECRId)
                    .TerminalId(lastTransactionResult.TerminalId)
                    .TerminalTransactionId(
                    lastTransactionResult.TerminalTransactionId)
                    .Amount(request.TotalAmount)
                    .Build();
                // As with purchase and refund, the semaphore and the request password are given to
                // the listener before the transaction starts.
                this.transactionResultListener.SetSemaphoreSlim(this.signal);
                this.transactionResultListener.Password = request.Password;

                // Call the VIM API to activate user interactive transaction.
                this.vimListener.VimApi.StartTransaction(
                    parameters,
                    this.transactionResultListener);
                await this.signal.WaitAsync();
                var content = this.transactionResultListener.GetResponse();
                if (content.ResultCode == ResultCode.FALIURE)
                {
                    throw new EFTException(
                        EFTException.EFTErrorCode.Error,
                        content.EftMessage);
                }
                return content;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Queries the outcome of a transaction by service id and returns the status listener's
        /// response. It throws EFTException when that response's result code is FALIURE.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransaction(
            IVIMRequest request)
        {
            if (this.vimListener.VimApi == null)
            {
                throw new EAException(
                    EAException.EAErrorCode.EADeviceUnavailable,
                    "VimApi is needed to perform this action");
            }
            try
            {
                // If Pos sends EFT Transaction Id then the same shd be used for this method.
                var serviceID = request.EFTTransactionId;

                // If ApplicationRUntime does not user internal EFT TransactionId then we shd use the last Service ID
                if (string.IsNullOrEmpty(serviceID))
                {
                    // Example: after a purchase whose listener reported service id S, a request
                    // with an empty EFTTransactionId queries S. If no purchase or refund has
                    // completed yet, lastServiceId is null and that null is passed on to the
                    // builder.
                    serviceID = lastServiceId;
                }

                var transactionStatusParameters = new
                    TransactionStatusParameters.Builder()
                    .EcrId(request.ECRId)
                    .TransactionStatusType(
                    TransactionStatusType.TRANSACTION_OUTCOME)
                    .ReferenceServiceId(serviceID).Build();
                this.transactionStatusResultListener.SetSemaphoreSlim(
                    this.signal);

                // Call the VIM API to request the transaction status.
                this.vimListener.VimApi.TransactionStatus(
                    transactionStatusParameters,
                    this.transactionStatusResultListener);
                await this.signal.WaitAsync();
                var content = this.transactionStatusResultListener
                    .GetTransactionResult();
                if (content.ResultCode ==
                    ResultCode.FALIURE)
                {
                    throw new EFTException(
                        EFTException.EFTErrorCode.Error,
                        content.EftMessage);
                }
                return content;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the same outcome query as GetLastTransaction but is always keyed by lastServiceId,
        /// and it returns the response's ToString text instead of the object.
        /// </summary>
        public async Task<string> GetLastTransactionRaw(string ecrId)
        {
            if (this.vimListener.VimApi == null)
            {
                throw new EAException(
                    EAException.EAErrorCode.EADeviceUnavailable,
                    "VimApi is needed to perform this action");
            }
            try
            {
                var transactionStatusParameters = new
                    TransactionStatusParameters.Builder()
                    .EcrId(ecrId)
                    .TransactionStatusType(
                    TransactionStatusType.TRANSACTION_OUTCOME)
                    .ReferenceServiceId(lastServiceId).Build();
                this.transactionStatusResultListener.SetSemaphoreSlim(
                    this.signal);

                // Call the VIM API to request the transaction status.
                this.vimListener.VimApi.TransactionStatus(
                    transactionStatusParameters,
                    this.transactionStatusResultListener);
                await this.signal.WaitAsync();
                var content = this.transactionStatusResultListener
                    .GetTransactionResult();
                if (content.ResultCode ==
                    ResultCode.FALIURE)
                {
                    throw new EFTException(
                        EFTException.EFTErrorCode.Error,
                        content.EftMessage);
                }
                return content.ToString();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Any exception raised here, including one from the API call, is logged and then rethrown
        /// as an EFTException carrying only the original message. Callers therefore see
        /// EFTException rather than the original exception type.
        /// </summary>
        public async Task<string> StartAdminService(string ecrId)
        {
            try
            {
                // The admin request names ServiceIdentificationType.LAST_SERVICE and takes no
                // service id from this class.
                var adminParameters = new
                    AdminParameters.Builder()
                    .EcrId(ecrId)
                    .ServiceIdentification(
                    ServiceIdentificationType.LAST_SERVICE)
                    .Build();
                this.adminResultListener.SetSemaphoreSlim(
                    this.signal);

                // Call the VIM API to start the admin service.
                this.vimListener.VimApi.StartAdmin(
                    adminParameters,
                    this.adminResultListener);
                await this.signal.WaitAsync();

                // The service identification text comes from the admin listener after its callback
                // has released the semaphore.
                return this.adminResultListener.lastServiceIdentification;
            }
            catch (Exception e)
            {
                Logger.Log(
                    LoggingLevel.Error,
                    e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Error, e.Message);
            }
        }

        /// <summary>
        /// Sends an abort for the given ECR id on a thread-pool task and completes when that call
        /// returns. It neither hands out nor waits on the semaphore, so it does not queue behind an
        /// operation that is awaiting it.
        /// </summary>
        public async Task Abort(string ecrId)
        {
            try
            {
                AbortParameters
                    abortParameters = new AbortParameters.Builder()
                    .EcrId(ecrId)
                    .Build();

                // Call the Vim framework to handle EFT transaction in asynchronous manner.
                await Task.Run(() =>
                {
                    vimListener.VimApi.Abort(abortParameters);
                });
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps the POS currency enum to the VIM enum for eight currencies. For example,
        /// CurrencyCode.Euro gives CurrencyType.EUR.
        /// </summary>
        private CurrencyType GetCurrencyType(
            CurrencyCode currencyCode)
        {
            switch (currencyCode)
            {
                case CurrencyCode.USDollar:
                    return CurrencyType.USD;
                case CurrencyCode.Euro:
                    return CurrencyType.EUR;
                case CurrencyCode.BritishPound:
                    return CurrencyType.GBP;
                case CurrencyCode.IcelandKrona:
                    return CurrencyType.ISK;
                case CurrencyCode.DanishKrone:
                    return CurrencyType.DKK;
                case CurrencyCode.SwedishKrona:
                    return CurrencyType.SEK;
                case CurrencyCode.NorwayKrone:
                    return CurrencyType.NOK;
                case CurrencyCode.HongKongDollar:
                    return CurrencyType.HKD;
                // Any currency not listed is refused rather than charged in another currency.
                default:
                    throw new EFTException(
                        EFTException.EFTErrorCode.Error,
                        "Currency " + currencyCode + " is not supported");
            }
        }

        /// <summary>
        /// Semaphore object to synchronize between multiple threads.
        /// </summary>
        private SemaphoreSlim signal = new SemaphoreSlim(0, 1);
    }
}
