// Stand-in for the VIM library's display requests (Verifone.Vim.Api.DeviceRequests.Display), which cannot
// be had here.
using System.Collections.Generic;

namespace Verifone.Vim.Api.DeviceRequests.Display
{
    public enum DisplayFormatType
    {
        Text
    }

    public class DisplayText
    {
        public string PlainText { get; internal set; }
    }

    public class DisplayContent
    {
        public DisplayFormatType? Format { get; internal set; }
        public DisplayText Text { get; internal set; }
    }

    public class DisplayOutput
    {
        public DisplayContent Content { get; internal set; }

        internal static DisplayOutput Of(string text) => new DisplayOutput
        {
            Content = new DisplayContent { Format = DisplayFormatType.Text, Text = new DisplayText { PlainText = text } }
        };
    }

    public class DisplayRequestData
    {
        public List<DisplayOutput> DisplayOutput { get; internal set; }
    }
}
