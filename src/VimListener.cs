using MelveDex.Engine.Domain.ExternalAccessoryManagement;
using MelveDex.Engine.Domain.Services;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Listeners;

namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    /// <summary>
    /// Holds the connected terminal's VimApi while the terminal is ready and reports each change of
    /// the connection to the host.
    /// </summary>
    class VimListener : IVimListener
    {
        private ConnectionStatusChanged connectionStatusChanged;

        public VimListener(ConnectionStatusChanged connectionStatusChanged)
        {
            this.connectionStatusChanged = connectionStatusChanged;
        }

        public IVimApi VimApi { get; private set; }

        public void OnTerminalReady(IVimApi vimApi)
        {
            Logger.Log(LoggingLevel.Information, "VimListener.OnTerminalReady");
            this.VimApi = vimApi;
            this.connectionStatusChanged(true);
        }

        public void OnConnectionLost()
        {
            Logger.Log(LoggingLevel.Information, "VimListener.OnConnectionLost");
            this.VimApi = null;
            this.connectionStatusChanged(false);
        }
    }
}
