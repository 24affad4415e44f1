/*
 * Holds the CMS service settings: a nullable OpenAPI switch and two package size limits. Their
 * defaults are set in property initializers, so values that configuration does not supply keep 500
 * MB and 8 MB.
 */
namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Represents configuration options for the CMS (Content Management System) service.
/// </summary>
/// <remarks>This class provides settings to control various behaviors of the CMS service, such as enabling
/// OpenAPI documentation and enforcing request size limits. The configuration section used to bind these options is
/// identified by the constant "Dalnonix:Cms:Service". </remarks>
public class CmsServiceOptions
{
    /// <summary>
    /// Configuration key path for binding these options; colons separate nested sections in .NET
    /// configuration.
    /// </summary>
    internal const string ConfigSectionPath = "Dalnonix:Cms:Service";

    /// <summary>
    /// Computed as int constant arithmetic, 500 * 1024 * 1024 = 524,288,000, which fits in int
    /// before widening to long.
    /// </summary>
    internal const long DefaultPackageSize = 500 * 1024 * 1024; // 500 MB

    /// <summary>
    /// 8 * 1024 * 1024 = 8,388,608 bytes.
    /// </summary>
    internal const long DefaultPackageSizeProcessingThreshold = 8 * 1024 * 1024; // 8 MB

    /// <summary>
    /// Gets or sets a value indicating whether OpenAPI documentation is enabled for the CMS service API.
    /// </summary>
    /// <remarks>If not explicitly set, the <b>OpenAPI</b> documentation generation feature is disabled by default.</remarks>
    public bool? EnableOpenApiDocumentation { get; set; }

    /// <summary>
    /// Gets or sets the maximum allowed package size for service requests.
    /// </summary>
    /// <remarks>
    /// <para>If <see cref="MaxPackageSize"/> is not set or negative the <see cref="DefaultPackageSize"/> is used</para>
    /// <para>If <see cref="MaxPackageSize"/> is set to <c>0</c>, the size is unlimited.</para>
    /// <para>If <see cref="MaxPackageSize"/> is set to greater then <c>0</c>, it will be used as the maximum allowed size.</para>
    /// </remarks>
    public long? MaxPackageSize { get; set; } = DefaultPackageSize;

    /// <summary>
    /// The limit for buffered handling of package requests and responses larger then the <see cref="PackageSizeProcessingThreshold"/>.
    /// Any package exceeding this limit will be handled as a stream.
    /// Must be a postive value.
    /// Defaults to <c>8_388_608</c>, or 8 MB.
    /// </summary>
    /// <remarks>
    /// Any <c>positive</c>, <c>greater then <see cref="PackageSizeProcessingThreshold"/></c> value is accepted.
    /// Set the value equal the threshold will ensure that no buffering and no streaming is performed.
    /// </remarks>
    public long PackageSizeProcessingThreshold { get; set; } = DefaultPackageSizeProcessingThreshold;
}
