/*
 * Source names: Default is upper case, while System and Server start with an underscore.
 */
namespace Dalnonix.Cms.Service.V1;

internal static class ResourceSources
{
    public const string Default = "DEFAULT";
    public const string System = "_system";
    public const string Server = "_server";
}
