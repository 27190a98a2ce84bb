// Stand-in for the VIM library's configuration (Verifone.Vim.Api.Configuration), which cannot be had here.
namespace Verifone.Vim.Api.Configuration
{
    public enum VimLogLevel
    {
        INFO
    }

    public class VimConfig
    {
        internal string LogLocation;
        internal VimLogLevel LogLevel;

        public class Builder
        {
            private readonly VimConfig config = new VimConfig();

            public Builder LogLocation(string folder) { this.config.LogLocation = folder; return this; }

            public Builder LogLevel(VimLogLevel level) { this.config.LogLevel = level; return this; }

            public VimConfig Build() => this.config;
        }
    }
}
