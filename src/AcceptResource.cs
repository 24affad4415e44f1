/*
 * In this flag set, Any (3) equals Inherited | Deleted, and Default (0) sets neither.
 */
namespace Dalnonix.Cms.Service.V1;

[Flags]
internal enum AcceptResource
{
    Default = 0,
    Inherited = 1,
    Deleted = 2,
    Any = 3
}
