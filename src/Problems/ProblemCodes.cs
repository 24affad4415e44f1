/*
 * Holds the top-level codes of the partial ProblemCodes class, whose other parts add nested
 * groups. Each value equals its constant name, so codes read the same in responses and in code.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

internal static partial class ProblemCodes
{
    public const string NotFound = "NotFound";
    public const string InvalidModel = "InvalidModel";
    public const string UnsupportedContentType = "UnsupportedContentType";
    public const string UnsupportedMediaContent = "UnsupportedMediaContent";
    public const string RestrictedResource = "RestrictedResource";
    public const string InvalidOperation = "InvalidOperation";
    public const string OutdatedResource = "OutdatedResource";
    public const string ConflictingResource = "ConflictingResource";
    public const string DependencyConflict = "DependencyConflict";
    public const string BreakingChanges = "BreakingChanges";
    public const string ServiceCommunication = "ServiceCommunication";
    public const string InvalidHeaderValue = "InvalidHeaderValue";
}

internal static partial class ProblemCodes
{
    /// <summary>
    /// A second partial part in this same file adds the Packaging group.
    /// </summary>
    public static class Packaging
    {
        public const string UnsupportedPackageType = "UnsupportedPackageType";
    }
}
