// Stand-in for the VIM library's request parameters (Verifone.Vim.Api.Parameters), which cannot be had
// here. Each builder fills the parameters that the simulated terminal reads.
using System.Collections.Generic;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Token;

namespace Verifone.Vim.Api.Parameters
{
    public class LoginParameters
    {
        internal string SoftwareVersion, SoftwareName, SoftwareManufacturer, EcrId, EcrSerial;
        internal LanguageType EcrLanguage;
        internal readonly List<EcrCapabilitiesType> EcrCapabilities = new List<EcrCapabilitiesType>();

        public class Builder
        {
            private readonly LoginParameters parameters = new LoginParameters();

            public Builder SoftwareVersion(string value) { this.parameters.SoftwareVersion = value; return this; }

            public Builder SoftwareName(string value) { this.parameters.SoftwareName = value; return this; }

            public Builder SoftwareManufacturer(string value) { this.parameters.SoftwareManufacturer = value; return this; }

            public Builder EcrId(string value) { this.parameters.EcrId = value; return this; }

            public Builder EcrSerial(string value) { this.parameters.EcrSerial = value; return this; }

            public Builder AddEcrCapability(EcrCapabilitiesType value) { this.parameters.EcrCapabilities.Add(value); return this; }

            public Builder EcrLanguage(LanguageType value) { this.parameters.EcrLanguage = value; return this; }

            public LoginParameters Build() => this.parameters;
        }
    }

    public class LogoutParameters
    {
        internal string EcrId;

        public class Builder
        {
            private readonly LogoutParameters parameters = new LogoutParameters();

            public Builder EcrId(string value) { this.parameters.EcrId = value; return this; }

            public LogoutParameters Build() => this.parameters;
        }
    }

    internal enum TransactionType
    {
        PURCHASE,
        REFUND,
        REVERSAL
    }

    public class TransactionParameters
    {
        internal TransactionType Type;
        internal string EcrId, TerminalId, TerminalTransactionId;
        internal TransactionId EcrTransactionId;
        internal decimal Amount;
        internal CurrencyType Currency;
        internal readonly List<TokenRequest> TokenRequests = new List<TokenRequest>();

        public class Builder
        {
            private readonly TransactionParameters parameters = new TransactionParameters();

            internal Builder(TransactionType type)
            {
                this.parameters.Type = type;
            }

            public Builder EcrId(string value) { this.parameters.EcrId = value; return this; }

            public Builder EcrTransactionId(TransactionId value) { this.parameters.EcrTransactionId = value; return this; }

            public Builder Amount(decimal value) { this.parameters.Amount = value; return this; }

            public Builder Currency(CurrencyType value) { this.parameters.Currency = value; return this; }

            public Builder AddTokenRequest(TokenRequest value) { this.parameters.TokenRequests.Add(value); return this; }

            public Builder TerminalId(string value) { this.parameters.TerminalId = value; return this; }

            public Builder TerminalTransactionId(string value) { this.parameters.TerminalTransactionId = value; return this; }

            public TransactionParameters Build() => this.parameters;
        }

        public class PurchaseBuilder : Builder
        {
            public PurchaseBuilder() : base(TransactionType.PURCHASE) { }
        }

        public class RefundBuilder : Builder
        {
            public RefundBuilder() : base(TransactionType.REFUND) { }
        }

        /// <summary>Names the approved transaction to reverse by its terminal id and terminal transaction id.</summary>
        public class ReversalBuilder : Builder
        {
            public ReversalBuilder() : base(TransactionType.REVERSAL) { }
        }
    }

    public class TransactionStatusParameters
    {
        internal string EcrId, ReferenceServiceId;
        internal TransactionStatusType TransactionStatusType;

        public class Builder
        {
            private readonly TransactionStatusParameters parameters = new TransactionStatusParameters();

            public Builder EcrId(string value) { this.parameters.EcrId = value; return this; }

            public Builder TransactionStatusType(TransactionStatusType value) { this.parameters.TransactionStatusType = value; return this; }

            public Builder ReferenceServiceId(string value) { this.parameters.ReferenceServiceId = value; return this; }

            public TransactionStatusParameters Build() => this.parameters;
        }
    }

    public class AdminParameters
    {
        internal string EcrId;
        internal ServiceIdentificationType ServiceIdentification;

        public class Builder
        {
            private readonly AdminParameters parameters = new AdminParameters();

            public Builder EcrId(string value) { this.parameters.EcrId = value; return this; }

            public Builder ServiceIdentification(ServiceIdentificationType value) { this.parameters.ServiceIdentification = value; return this; }

            public AdminParameters Build() => this.parameters;
        }
    }

    public class AbortParameters
    {
        internal string EcrId;

        public class Builder
        {
            private readonly AbortParameters parameters = new AbortParameters();

            public Builder EcrId(string value) { this.parameters.EcrId = value; return this; }

            public AbortParameters Build() => this.parameters;
        }
    }
}
