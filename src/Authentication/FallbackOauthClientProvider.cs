/*
 * OAuth client provider that knows no clients: each lookup logs a warning and returns null, and
 * listing returns an empty sequence.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
namespace Dalnonix.Cms.Service.V1.Authentication;
internal sealed class FallbackOauthClientProvider : IOauthClientProvider
{
    private ILogger<FallbackOauthClientProvider> _logger;
    public FallbackOauthClientProvider(ILogger<FallbackOauthClientProvider> logger) => _logger = logger;

    /// <summary>
    /// The client id and secret are ignored, and the warning is written on every call, so repeated
    /// lookups log repeatedly.
    /// </summary>
    public Task<IOauthClient?> GetAsync(string clientId, string? clientSecret, CancellationToken cancellationToken = default)
    {
        _logger.NoOauthClientProviderConfigured();
        return Task.FromResult((IOauthClient?)null);
    }

    public Task<IEnumerable<IOauthClient>> ListAsync(CancellationToken cancellationToken = default) => Task.FromResult(System.Linq.Enumerable.Empty<IOauthClient>());
}

internal static partial class FallbackOauthClientProviderLoggerExtensions
{
    /// <summary>
    /// The body of this partial method is generated from the attribute, which fixes the Warning
    /// level and the message text.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning,
        Message = "No Oauth client provider has been configured. No Oauth clients are available.")]
    public static partial void NoOauthClientProviderConfigured(this ILogger<FallbackOauthClientProvider> logger);
}
