/*
 * The service's contracts: a resource addressed by key whose LastModified drives ETag and
 * Last-Modified, and a resource that names where it came from.
 */
namespace Dalnonix.Cms.Contracts.V1;

public interface IResource
{
    string Key { get; set; }

    DateTimeOffset LastModified { get; }
}

public interface IOriginable
{
    string? Source { get; }
}
