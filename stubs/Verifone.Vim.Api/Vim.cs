// Stand-in for Verifone's VIM .NET library (Verifone.Vim.Api), which cannot be had here. Setting:
// VIM_TERMINAL_SERIAL, the serial number of the simulated terminal that connects during Initialise
// (unset: no terminal connects).
using System;
using System.Collections.Generic;
using Verifone.Vim.Api.Configuration;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;

namespace Verifone.Vim.Api
{
    public interface IVim
    {
        void SetTerminalConnectListener(ITerminalConnectListener listener);
        void AddVimListener(IVimListener listener);
        void Initialise();
        void UnInitialise();
    }

    /// <summary>The requests that a connected terminal takes; each answers through its listener.</summary>
    public interface IVimApi
    {
        void Login(LoginParameters parameters, ILoginResultListener listener);
        void Logout(LogoutParameters parameters, ILogoutResultListener listener);
        void StartTransaction(TransactionParameters parameters, ITransactionResultListener listener);
        void TransactionStatus(TransactionStatusParameters parameters, ITransactionStatusResultListener listener);
        void StartAdmin(AdminParameters parameters, IAdminResultListener listener);
        void Abort(AbortParameters parameters);
    }

    public static class VimFactory
    {
        public static IVim CreateVim(VimConfig config) => new Vim();
    }

    internal class Vim : IVim
    {
        private readonly List<IVimListener> vimListeners = new List<IVimListener>();
        private ITerminalConnectListener terminalConnectListener;

        public void SetTerminalConnectListener(ITerminalConnectListener listener) => this.terminalConnectListener = listener;

        public void AddVimListener(IVimListener listener) => this.vimListeners.Add(listener);

        /// <summary>The terminal named by VIM_TERMINAL_SERIAL connects; once accepted, every listener gets it.</summary>
        public void Initialise()
        {
            string serialNumber = Environment.GetEnvironmentVariable("VIM_TERMINAL_SERIAL");
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            var connectEvent = new TerminalConnectEvent(new TerminalInformation.TerminalInformation(serialNumber));
            this.terminalConnectListener.OnTerminalConnect(connectEvent);
            if (connectEvent.Accepted)
            {
                var terminal = new Terminal(serialNumber);
                this.vimListeners.ForEach(listener => listener.OnTerminalReady(terminal));
            }
        }

        public void UnInitialise() => this.vimListeners.ForEach(listener => listener.OnConnectionLost());
    }
}
