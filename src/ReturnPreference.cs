/*
 * None comes first, so default(ReturnPreference) is None.
 */
namespace Dalnonix.Cms.Service.V1;

internal enum ReturnPreference
{
    None,
    Minimal,
    Representation
}
