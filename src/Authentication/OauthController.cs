/*
 * Serves the token endpoint of the client-credentials exchange. Credentials arrive either in a
 * JSON body or as an Authorization header with a form-encoded grant type. Both entry points check
 * the request shape, then share TokenResponseResult. It looks up the client by id and secret, asks
 * the token provider for a token and turns failures into error objects with the error and
 * error_description fields. Only unexpected server errors are logged, through a source-generated
 * logger message.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authorization;

namespace Dalnonix.Cms.Service.V1.Authentication;

/// <summary>
/// Callers have no token yet, so the controller allows anonymous access. The same route serves two
/// actions, told apart by the Consumes content type.
/// </summary>
[ApiController]
[Route("[controller]")]
[AllowAnonymous]
internal sealed class OauthController : ControllerBase
{
    private readonly IOauthClientProvider _clientProvider;
    private readonly ITokenProvider _tokenProvider;
    private readonly ILogger<OauthController> _logger;

    public OauthController(
        IOauthClientProvider clientProvider,
        ITokenProvider tokenProvider,
        ILogger<OauthController> logger)
    {
        _clientProvider = clientProvider;
        _tokenProvider = tokenProvider;
        _logger = logger;
    }

    [HttpPost("token")]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(OauthToken), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(OauthTokenError), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> Token(
        [FromBody] OauthTokenRequest model,
        CancellationToken cancellationToken = default)
    {
#pragma warning disable CA1310 // Specify StringComparison
        // The grant type is checked first, so a request with a wrong grant and missing credentials
        // reports unsupported_grant_type. The comparison is ordinal, so "Client_Credentials" is
        // rejected.
        if (!string.Equals(model.GrantType, "client_credentials", StringComparison.Ordinal))
        {
            return BadRequest(new OauthTokenError
            {
                Error = "unsupported_grant_type",
                ErrorDescription = "The only supported grant type is client_credentials."
            });
        }
#pragma warning restore CA1310 // Specify StringComparison

        // Null and empty both count as missing. The body model leaves a field null when the JSON
        // omits it.
        if (string.IsNullOrEmpty(model.ClientId) || string.IsNullOrEmpty(model.ClientSecret))
        {
            return BadRequest(new OauthTokenError
            {
                Error = "invalid_request",
                ErrorDescription = "The parameters client_id and client_secret are required."
            });
        }

        return await TokenResponseResult(model.ClientId, model.ClientSecret, cancellationToken);
    }

    [HttpPost("token")]
    [Consumes("application/x-www-form-urlencoded")]
    [ProducesResponseType(typeof(OauthToken), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(OauthTokenError), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> Token(
        [FromHeader(Name = "Authorization")] string authorization,
        [FromForm(Name = "grant_type")] string grantType,
        CancellationToken cancellationToken = default)
    {
#pragma warning disable CA1310 // Specify StringComparison
        if (!string.Equals(grantType, "client_credentials", StringComparison.Ordinal))
        {
            return BadRequest(new OauthTokenError
            {
                Error = "unsupported_grant_type",
                ErrorDescription = "The only supported grant type is client_credentials."
            });
        }
#pragma warning restore CA1310 // Specify StringComparison

        // Only the header's parameter is used below. A header that fails to parse, or that carries
        // no parameter, is rejected as missing credentials.
        if (!AuthenticationHeaderValue.TryParse(authorization, out var basicAuth) || basicAuth.Parameter is null)
        {
            return BadRequest(new OauthTokenError
            {
                Error = "invalid_request",
                ErrorDescription = "The request is missing a basic authentication with client_id and client_secret."
            });
        }

        byte[] decodedBasicAuth;
        try
        {
            decodedBasicAuth = Convert.FromBase64String(basicAuth.Parameter);
        }
        catch (FormatException)
        {
            // Invalid base64 becomes an empty array. It decodes to an empty string and fails the
            // two-part check below, so both cases give the same error message.
            decodedBasicAuth = [];
        }

        // Splitting at the first colon only lets the secret contain colons. For example,
        // "app:pa:ss" yields id "app" and secret "pa:ss".
        var basicAuthCredentials = Encoding.UTF8.GetString(decodedBasicAuth).Split(':', 2);

        if (basicAuthCredentials.Length != 2 ||
            string.IsNullOrEmpty(basicAuthCredentials[0]) ||
            string.IsNullOrEmpty(basicAuthCredentials[1]))
        {
            return BadRequest(new OauthTokenError
            {
                Error = "invalid_request",
                ErrorDescription = "The basic authentication is not formatted correctly."
            });
        }

        return await TokenResponseResult(basicAuthCredentials[0], basicAuthCredentials[1], cancellationToken);
    }

    private async Task<IActionResult> TokenResponseResult(string clientId, string clientSecret, CancellationToken cancellationToken = default)
    {
        // The client provider checks the id and secret together. Null means the pair did not
        // match, and the response does not say which part failed.
        var client = await _clientProvider.GetAsync(clientId, clientSecret, cancellationToken);
        if (client is null)
        {
            return BadRequest(new OauthTokenError
            {
                Error = "invalid_client",
                ErrorDescription = "The client credentials are invalid."
            });
        }

        try
        {
            // An InvalidOperationException from the provider is treated as a request problem, and
            // its message goes back as the description. Any other exception becomes a generic 500,
            // with the details kept only in the log.
            var token = await _tokenProvider.GetTokenAsync(client, GetTokenOptions.Default, cancellationToken);
            return Ok(token);
        }
        catch (InvalidOperationException e)
        {
            return BadRequest(new OauthTokenError
            {
                Error = "invalid_request",
                ErrorDescription = e.Message
            });
        }
        catch (Exception exception)
        {
            var problem = new OauthTokenError
            {
                Error = "server_error",
                ErrorDescription = "An unexpected error occurred."
            };

            _logger.FailedToGetTokenForAuthenticatedCredentials(exception);
            return StatusCode(StatusCodes.Status500InternalServerError, problem);
        }
    }
}

internal static partial class OauthControllerLoggerExtensions
{
    /// <summary>
    /// SkipEnabledCheck makes the generated method log without first asking whether the Error level
    /// is enabled.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        SkipEnabledCheck = true,
        Message = "Failed to get token for authenticated credentials.")]
    public static partial void FailedToGetTokenForAuthenticatedCredentials(
        this ILogger<OauthController> logger,
        Exception exception);
}

/// <summary>
/// See specification at RFC 6749 (https://datatracker.ietf.org/doc/html/rfc6749), paragraph #5.2
/// </summary>
internal sealed class OauthTokenError
{
    [JsonPropertyName("error")]
    public required string Error { get; set; }

    [JsonPropertyName("error_description")]
    public required string ErrorDescription { get; set; }
}

/// <summary>
/// The properties are nullable, so a body with missing fields still binds and gets Token's own
/// OAuth error objects.
/// </summary>
internal sealed class OauthTokenRequest
{
    [JsonPropertyName("grant_type")]
    public string? GrantType { get; set; }

    [JsonPropertyName("client_id")]
    public string? ClientId { get; set; }

    [JsonPropertyName("client_secret")]
    public string? ClientSecret { get; set; }
}
