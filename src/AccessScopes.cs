/*
 * Holds the scope value that the default and admin authorization policies require in the scope
 * claim.
 */
namespace Dalnonix.Cms.Service.V1;

internal static class AccessScopes
{
    /// <summary>
    /// General access to management APIs
    /// </summary>
    public const string ApiAdmin = "api:admin";
}
