using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
namespace Dalnonix.Cms.Service.V1.Authentication;
/// <summary>
/// The `DefaultHandler` that allows guarantees the server wouldn't start unless there is an authn handler.
/// </summary>
/// <remarks>If the HTTP content API server were not to have the `DefaultHandler`
/// and `AutomaticAuthentication` was misconfigured, the server would fail to start.
/// Since this particular handler is connfigured such that HTTP Content API requests are always
/// fail authentication by default, it provides safety against undesirable-unauthenticated behavior.
/// </remarks>
/// <seealso href="https://github.com/dotnet/aspnetcore/commit/342751773c9939eb40ba6d26734c64b2f2af02e7"/>
internal sealed class DefaultHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public DefaultHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    { }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        return Task.FromResult(AuthenticateResult.Fail("Authentication failed."));
    }
}
