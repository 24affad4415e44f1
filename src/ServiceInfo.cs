/*
 * Collects the constants the service uses for URL paths, version strings and custom header names.
 */
using Dalnonix.Cms.Contracts.V1;

namespace Dalnonix.Cms.Service.V1;

internal static class ServiceInfo
{
    internal const string ApiVersion = "v1";

    public const string RootSegment = "/_cms";

    /// <summary>
    /// Resolves to "/_cms/v1".
    /// </summary>
    public const string BasePath = $"{RootSegment}/{ApiVersion}";

    internal const string ExperimentalSegment = "/experimental";

    /// <summary>
    /// Resolves to "/_cms/v1/experimental".
    /// </summary>
    public const string ExperimentalPath = $"{BasePath}{ExperimentalSegment}";

    internal const string OpenApiSegment = "docs";

    public const string TokenSegment = "/oauth/token";

    /// <summary>
    /// Resolves to "/_cms/v1/oauth/token".
    /// </summary>
    public const string TokenPath = $"{BasePath}{TokenSegment}";

    /// <summary>
    /// Reads the version of the assembly that defines IResource. If no version is available, the
    /// throw happens during type initialization, so the first use of any non-constant member of
    /// ServiceInfo fails.
    /// </summary>
    internal static readonly Version ContractVersion =
        typeof(IResource).Assembly.GetName().Version
        ?? throw new InvalidOperationException("Cannot retrieve version information.");

    public static readonly string CombinedApiVersion = $"{ApiVersion}-{ContractVersion.ToString(3)}";

    public const string ServiceVersionHeader = "cms-api-version";

    public const string IgnoreDataLossWarningsHeader = "cms-ignore-data-loss-warnings";

    public const string AcceptResourceHeader = "cms-accept-resource";

    public const string SkipValidationHeader = "cms-skip-validation";
}
