// Stand-in for the VIM library's terminal description (Verifone.Vim.Api.TerminalInformation), which
// cannot be had here.
namespace Verifone.Vim.Api.TerminalInformation
{
    public class TerminalInformation
    {
        internal readonly string SerialNumber;

        internal TerminalInformation(string serialNumber)
        {
            this.SerialNumber = serialNumber;
        }

        public override string ToString() => "terminal serial number " + this.SerialNumber;
    }
}
