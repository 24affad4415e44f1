using System;
using Microsoft.AspNetCore.Http;
namespace Dalnonix.Cms.Service.V1.Headers;
/// <summary>
/// Represents an <see cref="Attribute"/> that marks an action as producing a Content-Location
/// for a given status code.
/// </summary>
/// <remarks><para>Different from a <see cref="Microsoft.AspNetCore.Mvc.ProducesAttribute"/>,
/// consumers need to set a <c>StatusCode</c> for the Location endpoint.</para>
/// <para> It seems that a filter wouldn't know whether an http-status is being sent.</para>
/// </remarks>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
internal sealed class ProducesContentLocationAttribute : Attribute, Microsoft.AspNetCore.Mvc.Filters.IFilterMetadata
{
    public int StatusCode { get; set; } = StatusCodes.Status200OK;
}
