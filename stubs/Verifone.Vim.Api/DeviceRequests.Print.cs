// Stand-in for the VIM library's print requests (Verifone.Vim.Api.DeviceRequests.Print), which cannot be
// had here.
namespace Verifone.Vim.Api.DeviceRequests.Print
{
    public class PrintRequestData
    {
        public string ReceiptText { get; internal set; }
    }

    /// <summary>Where the ECR would confirm a print; the simulated terminal waits for none.</summary>
    public interface IPrintReceiver
    {
    }
}
