// Stand-in for the VIM library's token requests (Verifone.Vim.Api.Common.Token), which cannot be had here.
namespace Verifone.Vim.Api.Common.Token
{
    public enum TokenType
    {
        CARD_PAN
    }

    public class TokenRequest
    {
        internal TokenType TokenType;

        public class Builder
        {
            private readonly TokenRequest request = new TokenRequest();

            public Builder Type(TokenType type) { this.request.TokenType = type; return this; }

            public TokenRequest Build() => this.request;
        }
    }
}
