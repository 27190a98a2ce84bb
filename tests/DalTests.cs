/*
 * Drives the plug-in's DAL through its IDAL interface the way the host does, one xUnit test per
 * job, against the simulated terminal that the VIM library connects during Initialize. Each test
 * gets a fresh class instance, so the constructor sets the process-wide environment variables,
 * then initializes the DAL. Dispose uninitializes it and removes the temporary folder. Most tests
 * log in first, because jobs are sent for an ECR id that Login has paired. Request numbers
 * transactions per instance, so the ids restart at 1 in every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Engine.Domain.EFT;
using MelveDex.Engine.Domain.ExternalAccessoryManagement;
using Xunit;

// The plug-in keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveDex.Engine.Plugin.Verifone.Nordic.Tests
{
    /// <summary>Each job through IDAL, as the host calls it, against the simulated terminal.</summary>
    public class DalTests : IDisposable
    {
        /// <summary>
        /// The ECR id used for Login, Logout and every request unless a test passes another.
        /// </summary>
        private const string EcrId = "ECR1";
        /// <summary>
        /// A new temporary folder per test, used as LocalAppData so the vimLog folder the DAL makes
        /// lands somewhere Dispose can delete.
        /// </summary>
        private readonly string localAppData = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Filled by the status callback given to Initialize, one entry per report, in the order
        /// the reports arrive.
        /// </summary>
        private readonly List<bool> connectionStatus = new List<bool>();
        private readonly IDAL dal = new DAL();
        private int transactionNumber;

        public DalTests()
        {
            // These must be set before Initialize: Vim.Initialise reads VIM_TERMINAL_SERIAL and
            // connects no terminal when it is null or empty.
            Environment.SetEnvironmentVariable("LocalAppData", this.localAppData);
            Environment.SetEnvironmentVariable("VIM_TERMINAL_SERIAL", "T-100");
            // The refund and reversal tests answer the password prompt with this value; a request
            // carrying "0000" is refused as a wrong merchant password.
            Environment.SetEnvironmentVariable("VIM_TERMINAL_PASSWORD", "4321");
            Environment.SetEnvironmentVariable("VIM_TERMINAL_CARD_MS", "10");
            this.dal.Initialize(this.connectionStatus.Add);
        }

        public void Dispose()
        {
            // Cleanup runs only while the DAL still holds its vim.
            if (((DAL)this.dal).vim != null)
            {
                this.dal.Cleanup();
            }
            // Deletes recursively, so the vimLog folder and anything written into it go too.
            Directory.Delete(this.localAppData, true);
        }

        private Task<bool> Login(string ecrId = EcrId) => this.dal.Login("1.0", "Tests", "MelveDex", ecrId, "ECR-SERIAL");

        /// <summary>
        /// Each call takes the next transaction number, so within one test the TransactionIds run
        /// "1", "2", "3" and so on. The password stays null unless given, as for a purchase.
        /// </summary>
        private VIMRequest Request(decimal amount, string password = null, CurrencyCode currency = CurrencyCode.Euro) => new VIMRequest
        {
            ECRId = EcrId,
            TransactionId = (++this.transactionNumber).ToString(),
            TotalAmount = amount,
            CurrencyType = currency,
            Password = password
        };

        [Fact]
        public void Initialize_reports_connected_and_makes_the_vim_log_folder()
        {
            // Initialize has reported exactly one status, true, because the constructor set a
            // serial number and the terminal connected.
            Assert.Equal(new[] { true }, this.connectionStatus);
            Assert.True(Directory.Exists(Path.Combine(this.localAppData, "vimLog")));
        }

        [Fact]
        public async Task Login_pairs_the_ecr()
        {
            Assert.True(await this.Login());
        }

        [Fact]
        public async Task Logout_unpairs_a_logged_in_ecr()
        {
            await this.Login();
            Assert.True(await this.dal.Logout(EcrId));
        }

        [Theory]
        [InlineData(CurrencyCode.USDollar, "USD")]
        [InlineData(CurrencyCode.Euro, "EUR")]
        [InlineData(CurrencyCode.BritishPound, "GBP")]
        [InlineData(CurrencyCode.IcelandKrona, "ISK")]
        [InlineData(CurrencyCode.DanishKrone, "DKK")]
        [InlineData(CurrencyCode.SwedishKrona, "SEK")]
        [InlineData(CurrencyCode.NorwayKrone, "NOK")]
        [InlineData(CurrencyCode.HongKongDollar, "HKD")]
        public async Task Purchase_charges_the_amount_in_the_mapped_currency(CurrencyCode currency, string terminalCurrency)
        {
            await this.Login();
            TransactionResponse response = await this.dal.Purchase(this.Request(12.50m, currency: currency));
            Assert.Equal(ResultCode.SUCCESS, response.ResultCode);
            // The amount 12.50m shows with two decimals next to the three-letter code that the
            // CurrencyCode maps to.
            Assert.Contains("12.50 " + terminalCurrency, response.EftMessage);
        }

        [Fact]
        public async Task Refund_answers_the_password_prompt()
        {
            await this.Login();
            TransactionResponse response = await this.dal.Refund(this.Request(5m, "4321"));
            Assert.Equal(ResultCode.SUCCESS, response.ResultCode);
            Assert.Contains("5.00 EUR", response.EftMessage);
        }

        [Fact]
        public async Task Reversal_reverses_the_last_purchase_only_once()
        {
            await this.Login();
            await this.dal.Purchase(this.Request(7m));
            Assert.Equal(ResultCode.SUCCESS, (await this.dal.Reversal(this.Request(7m, "4321"))).ResultCode);
            // The same reversal a second time finds nothing left to reverse.
            var second = await Assert.ThrowsAsync<EFTException>(() => this.dal.Reversal(this.Request(7m, "4321")));
            Assert.Contains("NOT_FOUND", second.Message);
        }

        [Fact]
        public async Task GetLastTransaction_answers_by_eft_transaction_id_and_else_the_last_one()
        {
            await this.Login();
            TransactionResponse first = await this.dal.Purchase(this.Request(5m));
            TransactionResponse last = await this.dal.Purchase(this.Request(6m));
            var byId = this.Request(0m);
            // Takes the EFT transaction id as the last space-separated word of the purchase's
            // EftMessage.
            byId.EFTTransactionId = first.EftMessage.Split(' ').Last();
            Assert.Equal(first.EftMessage, (await this.dal.GetLastTransaction(byId)).EftMessage);
            // A request without an EFTTransactionId gets the most recent transaction, here the 6m
            // purchase, not the 5m one.
            Assert.Equal(last.EftMessage, (await this.dal.GetLastTransaction(this.Request(0m))).EftMessage);
        }

        [Fact]
        public async Task GetLastTransactionRaw_renders_the_last_outcome()
        {
            await this.Login();
            TransactionResponse purchase = await this.dal.Purchase(this.Request(9m));
            Assert.Equal(purchase.ToString(), await this.dal.GetLastTransactionRaw(EcrId));
        }

        [Fact]
        public async Task StartAdminService_shows_the_last_service_again()
        {
            await this.Login();
            await this.dal.Purchase(this.Request(3m));
            Assert.Equal("LAST_SERVICE", await this.dal.StartAdminService(EcrId));
        }

        [Fact]
        public async Task Abort_ends_a_running_purchase()
        {
            // Set to 30000, against 10 in the constructor, and before Login; the purchase must
            // still be pending when Abort is called.
            Environment.SetEnvironmentVariable("VIM_TERMINAL_CARD_MS", "30000");
            await this.Login();
            // Not awaited, so Abort is sent while the purchase task is still open.
            Task<TransactionResponse> purchase = this.dal.Purchase(this.Request(4m));
            await this.dal.Abort(EcrId);
            var aborted = await Assert.ThrowsAsync<EFTException>(() => purchase);
            Assert.Contains("ABORTED", aborted.Message);
        }

        [Fact]
        public void Cleanup_reports_disconnected()
        {
            this.dal.Cleanup();
            // Cleanup appends false after the true from Initialize, as the terminal's connection
            // is lost.
            Assert.Equal(new[] { true, false }, this.connectionStatus);
        }

        [Fact]
        public async Task No_terminal_connected_makes_the_device_unavailable()
        {
            // Clearing the serial makes Vim.Initialise return before any terminal connects. The
            // DAL built by the constructor was already initialized with the serial set, so only
            // this new DAL is affected.
            Environment.SetEnvironmentVariable("VIM_TERMINAL_SERIAL", null);
            IDAL unconnected = new DAL();
            unconnected.Initialize(this.connectionStatus.Add);
            var error = await Assert.ThrowsAsync<EAException>(() => unconnected.Login("1.0", "Tests", "MelveDex", EcrId, "ECR-SERIAL"));
            Assert.Equal(EAException.EAErrorCode.EADeviceUnavailable, error.ErrorCode);
        }

        [Fact]
        public async Task Pairing_answers_false_for_an_empty_ecr_id_or_an_ecr_not_logged_in()
        {
            // An empty ECR id and a Logout for an ECR never logged in both answer false instead of
            // throwing.
            Assert.False(await this.Login(""));
            Assert.False(await this.dal.Logout(EcrId));
        }

        [Fact]
        public async Task Terminal_refusals_raise_EFTException_with_the_terminal_reason()
        {
            await this.Login();
            var zero = await Assert.ThrowsAsync<EFTException>(() => this.dal.Purchase(this.Request(0m)));
            Assert.Contains("Amount 0 is not above 0", zero.Message);
            // Fails because no purchase in this test comes before the reversal.
            await Assert.ThrowsAsync<EFTException>(() => this.dal.Reversal(this.Request(5m, "4321")));
            // Swiss francs have no mapping in the currency table, so the refusal message names the
            // enum member.
            var unlisted = await Assert.ThrowsAsync<EFTException>(() => this.dal.Purchase(this.Request(5m, currency: CurrencyCode.SwissFranc)));
            Assert.Contains("SwissFranc", unlisted.Message);
            var wrongPassword = await Assert.ThrowsAsync<EFTException>(() => this.dal.Refund(this.Request(5m, "0000")));
            Assert.Contains("Wrong merchant password", wrongPassword.Message);
            var unknown = this.Request(0m);
            // A service id the terminal never issued; the status query fails and the message
            // carries that id back.
            unknown.EFTTransactionId = "unknown-service";
            var status = await Assert.ThrowsAsync<EFTException>(() => this.dal.GetLastTransaction(unknown));
            Assert.Contains("unknown-service", status.Message);
        }
    }
}
