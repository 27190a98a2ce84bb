// Stand-in for the VIM library's events (Verifone.Vim.Api.Events), which cannot be had here.
namespace Verifone.Vim.Api.Events
{
    /// <summary>A terminal that asks to connect; it is used only once accepted.</summary>
    public class TerminalConnectEvent
    {
        internal bool Accepted;

        internal TerminalConnectEvent(TerminalInformation.TerminalInformation terminalInformation)
        {
            this.TerminalInformation = terminalInformation;
        }

        public TerminalInformation.TerminalInformation TerminalInformation { get; }

        public void AcceptTerminal() => this.Accepted = true;
    }
}
