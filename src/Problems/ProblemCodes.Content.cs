/*
 * Adds the nested Content group to the partial ProblemCodes class. Its one value equals
 * ContentTypes.InvalidContentType.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

internal static partial class ProblemCodes
{
    public static class Content
    {
        /// <summary>
        /// Returned when the content type base is not supported to be referenced in a property
        /// </summary>
        public const string InvalidContentType = "InvalidContentType";
    }
}
