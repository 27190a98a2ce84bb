// Stand-in for the host engine's EFT contract (MelveDex.Engine.Domain.EFT), which cannot be had here:
// only what the plug-in and the example host use.
using System;
using System.Threading.Tasks;
using MelveDex.Engine.Domain.ExternalAccessoryManagement;

namespace MelveDex.Engine.Domain.EFT
{
    /// <summary>What the host calls on a payment plug-in.</summary>
    public interface IDAL
    {
        void Initialize(ConnectionStatusChanged connectionStatusChanged);
        void Cleanup();
        Task<bool> Login(string softwareVersion, string softwareName, string softwareManufacturer, string ecrId, string ecrSerial);
        Task<bool> Logout(string ecrId);
        Task<TransactionResponse> Purchase(IVIMRequest request);
        Task<TransactionResponse> Refund(IVIMRequest request);
        Task<TransactionResponse> Reversal(IVIMRequest request);
        Task<TransactionResponse> GetLastTransaction(IVIMRequest request);
        Task<string> GetLastTransactionRaw(string ecrId);
        Task<string> StartAdminService(string ecrId);
        Task Abort(string ecrId);
    }

    public interface IVIMRequest
    {
        string ECRId { get; }
        /// <summary>The host's own transaction number.</summary>
        string TransactionId { get; }
        /// <summary>The service id of an earlier transaction, or empty for the last one.</summary>
        string EFTTransactionId { get; }
        decimal TotalAmount { get; }
        CurrencyCode CurrencyType { get; }
        string Password { get; }
    }

    /// <summary>The request the host hands in.</summary>
    public class VIMRequest : IVIMRequest
    {
        public string ECRId { get; set; }
        public string TransactionId { get; set; }
        public string EFTTransactionId { get; set; }
        public decimal TotalAmount { get; set; }
        public CurrencyCode CurrencyType { get; set; }
        public string Password { get; set; }
    }

    public class TransactionResponse
    {
        public ResultCode ResultCode { get; set; }
        public string EftMessage { get; set; }

        public override string ToString() => this.ResultCode + ": " + this.EftMessage;
    }

    public enum ResultCode
    {
        SUCCESS,
        FALIURE
    }

    public enum CurrencyCode
    {
        USDollar,
        Euro,
        BritishPound,
        IcelandKrona,
        DanishKrone,
        SwedishKrona,
        NorwayKrone,
        HongKongDollar,
        SwissFranc
    }

    public class EFTException : Exception
    {
        public enum EFTErrorCode
        {
            Error
        }

        public EFTException(EFTErrorCode errorCode, string message) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public EFTErrorCode ErrorCode { get; }
    }
}
