/*
 * Adds the nested ContentTypes group of codes to the partial ProblemCodes class. Each value equals
 * its constant name.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

internal static partial class ProblemCodes
{
    public static class ContentTypes
    {
        public const string InvalidBaseType = "InvalidBaseType";
        public const string InvalidPropertyFormat = "InvalidPropertyFormat";
        public const string InvalidPropertyReference = "InvalidPropertyReference";
        public const string InvalidPropertyGroup = "InvalidPropertyGroup";
        public const string InvalidPropertyIndexingType = "InvalidPropertyIndexingType";
        /// <summary>
        /// This is the same string as Content.InvalidContentType, so the code string alone does not
        /// tell the two groups apart.
        /// </summary>
        public const string InvalidContentType = "InvalidContentType";
    }
}
