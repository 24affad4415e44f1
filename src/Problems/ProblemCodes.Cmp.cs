/*
 * Adds a nested Cmp group of problem codes to the partial ProblemCodes class. Every value is the
 * same text as its constant name, so a code read from a response maps straight back to its
 * identifier.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

internal static partial class ProblemCodes
{
    public static class Cmp
    {
        public const string ContentLocaleExists = "ContentLocaleExists";
        public const string ContentKeyConflict = "ContentKeyConflict";
        public const string BindingAmbiguous = "BindingAmbiguous";

        public const string NotApplicable = "NotApplicable";
        public const string BlueprintNotFound = "BlueprintNotFound";
        public const string BindingNotFound = "BindingNotFound";

        public const string SourceNotFound = "SourceNotFound";
        public const string InvalidSource = "InvalidSource";
        public const string SourceTypeMismatch = "SourceTypeMismatch";

        public const string ContentTypeNotAllowed = "ContentTypeNotAllowed";
        public const string InvalidProperty = "InvalidProperty";
        public const string ValidationFailed = "ValidationFailed";
    }
}
