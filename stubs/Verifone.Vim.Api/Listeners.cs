// Stand-in for the VIM library's listener interfaces (Verifone.Vim.Api.Listeners), which cannot be had here.
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Results;

namespace Verifone.Vim.Api.Listeners
{
    /// <summary>Each request ends in exactly one of these callbacks.</summary>
    public interface IResultListener<TResult, TFailureResult>
    {
        void OnSuccess(TResult result);
        void OnFailure(TFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    /// <summary>What the terminal asks of the ECR while a request runs.</summary>
    public interface IDeviceRequestListener
    {
        void OnDisplayRequest(DisplayRequestData requestData);
        void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver);
        void OnInputRequestAborted(InputRequestAbortedData requestData);
        void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver);
    }

    public interface ILoginResultListener : IResultListener<LoginResult, LoginFailureResult>
    {
    }

    public interface ILogoutResultListener : IResultListener<LogoutResult, LogoutFailureResult>
    {
    }

    public interface IAdminResultListener : IResultListener<AdminResult, AdminFailureResult>, IDeviceRequestListener
    {
    }

    public interface ITransactionResultListener : IResultListener<TransactionResult, TransactionFailureResult>, IDeviceRequestListener
    {
    }

    /// <summary>Gets the referenced transaction's outcome: its result, or its failure (an unknown one fails).</summary>
    public interface ITransactionStatusResultListener : IResultListener<TransactionResult, TransactionFailureResult>
    {
    }

    public interface ITerminalConnectListener
    {
        void OnTerminalConnect(TerminalConnectEvent connectEvent);
    }

    public interface IVimListener
    {
        void OnTerminalReady(IVimApi vimApi);
        void OnConnectionLost();
    }
}
