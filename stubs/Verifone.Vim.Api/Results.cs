// Stand-in for the VIM library's results (Verifone.Vim.Api.Results), which cannot be had here.
using Verifone.Vim.Api.Common;

namespace Verifone.Vim.Api.Results
{
    public class LoginResult
    {
        public string TerminalSoftwareManufacturer { get; internal set; }
        public string TerminalSoftwareName { get; internal set; }
        public string TerminalSoftwareVersion { get; internal set; }
        public string TerminalSerialNumber { get; internal set; }
        public string TerminalCapabilities { get; internal set; }
        public TerminalGlobalStatusType TerminalGlobalStatus { get; internal set; }
    }

    public class LogoutResult
    {
    }

    public class AdminResult
    {
        public ServiceIdentificationType ServiceIdentification { get; internal set; }
    }

    /// <summary>An approved transaction.</summary>
    public class TransactionResult
    {
        public string ServiceId { get; internal set; }
        public string TerminalId { get; internal set; }
        public string TerminalTransactionId { get; internal set; }
        public TransactionId EcrTransactionId { get; internal set; }
        public decimal Amount { get; internal set; }
        public CurrencyType Currency { get; internal set; }
    }

    public class FailureResult
    {
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
    }

    public class LoginFailureResult : FailureResult
    {
    }

    public class LogoutFailureResult : FailureResult
    {
    }

    public class AdminFailureResult : FailureResult
    {
    }

    public class TransactionFailureResult : FailureResult
    {
        public string ServiceId { get; internal set; }
    }
}
