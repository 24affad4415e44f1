/*
 * In this flag set, All combines Data and References, and None sets neither.
 */
namespace Dalnonix.Cms.Service.V1;

[Flags]
internal enum SkipValidation
{
    None = 0,
    Data = 1,
    References = 2,
    All = Data | References
}
