// Stand-in for the VIM library's shared types (Verifone.Vim.Api.Common), which cannot be had here.
namespace Verifone.Vim.Api.Common
{
    public enum EcrCapabilitiesType
    {
        DuplicateReceipt,
        SignatureVerification,
        PurchaseCashback,
        PurchaseEmi,
        VersionInfo,
        Ql,
        Inquiry,
        Administration
    }

    public enum LanguageType
    {
        ENGLISH
    }

    public enum CurrencyType
    {
        USD,
        EUR,
        GBP,
        ISK,
        DKK,
        SEK,
        NOK,
        HKD
    }

    public enum TransactionStatusType
    {
        TRANSACTION_OUTCOME
    }

    public enum ServiceIdentificationType
    {
        LAST_SERVICE
    }

    public enum FailureErrorType
    {
        INVALID_PARAMETER,
        NOT_LOGGED_IN,
        NOT_FOUND,
        REFUSED,
        ABORTED
    }

    public enum TerminalGlobalStatusType
    {
        OK
    }

    public enum TimeoutReason
    {
        NO_RESPONSE
    }

    /// <summary>The ECR's own id of a transaction, which the terminal reports back.</summary>
    public class TransactionId
    {
        private readonly string value;

        private TransactionId(string value)
        {
            this.value = value;
        }

        public static TransactionId CreateNext(string ecrTransactionNumber) => new TransactionId(ecrTransactionNumber);

        public override string ToString() => this.value;
    }
}
