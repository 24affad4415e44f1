/*
 * An argument exception that carries a list of field-level errors and an optional invalid model;
 * the member overloads seed the list with one error naming that member.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

internal class InvalidModelException : ArgumentException
{
    public IList<ErrorDetail> Errors { get; init; } = [];

    public InvalidModelException(string message) : base(message)
    {
    }

    public InvalidModelException(
        string message,
        Exception innerException)
        : base(message, innerException)
    {
    }

    public InvalidModelException(
        string message,
        string member)
        : this(message, member, message, null)
    { }

    public InvalidModelException(
        string message,
        string member,
        Exception innerException)
        : this(message, member, message, innerException)
    { }

    /// <summary>
    /// Member and message both feed a single ErrorDetail; a null member throws
    /// ArgumentNullException before Errors is set, and the new list replaces the empty default.
    /// </summary>
    private InvalidModelException(
        string message,
        string member,
        string memberMessage,
        Exception? innerException)
        : base(message, innerException)
    {
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(memberMessage);

        Errors = [new() { Detail = memberMessage, Field = member }];
    }

    public object? Model { get; init; }
}
