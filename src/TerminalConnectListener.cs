/*
 * Logs the details of each terminal that connects and then accepts it, with no condition checked
 * before AcceptTerminal.
 */
using MelveDex.Engine.Domain.Services;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Listeners;

namespace MelveDex.Engine.Plugin.Verifone.Nordic
{
    class TerminalConnectListener : ITerminalConnectListener
    {
        public void OnTerminalConnect(TerminalConnectEvent connectEvent)
        {
            Logger.Log(LoggingLevel.Information, "TerminalConnectListener.OnTerminalConnect");

            global::Verifone.Vim.Api.TerminalInformation.TerminalInformation info = connectEvent.TerminalInformation;

            // The information is joined by string concatenation, so its ToString decides what is
            // logged.
            Logger.Log(LoggingLevel.Normal, "Event Information:" + info);

            connectEvent.AcceptTerminal();
        }
    }
}
