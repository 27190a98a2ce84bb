// Stand-in for the VIM library's input requests (Verifone.Vim.Api.DeviceRequests.Input), which cannot be
// had here.
using Verifone.Vim.Api.DeviceRequests.Display;

namespace Verifone.Vim.Api.DeviceRequests.Input
{
    public class InputRequestData
    {
        public DisplayOutput DisplayOutput { get; internal set; }
        public string DefaultInputString { get; internal set; }
    }

    public class InputRequestAbortedData
    {
    }

    /// <summary>Where the ECR answers an input request.</summary>
    public interface IInputReceiver
    {
        void InputText(string text);
    }
}
