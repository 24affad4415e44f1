/*
 * Serves HEAD requests by running the rest of the pipeline as GET, with the response body swapped
 * for a stream that discards writes, so headers and status are produced without a body.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

sealed class HeadMethodMiddleware
{
	readonly RequestDelegate _next;

	public HeadMethodMiddleware(RequestDelegate next)
	{
		_next = next ?? throw new ArgumentNullException(nameof(next));
	}

	public async Task Invoke(HttpContext context)
	{
		var methodSwitched = false;
		if (HttpMethods.IsHead(context.Request.Method))
		{
			// Method of HEAD works server-side in the same was a GET, the result is a header, but no response body.
			context.Request.Method = HttpMethods.Get;
			context.Response.Body = Stream.Null;
			methodSwitched = true;
		}

		await _next.Invoke(context);

		// Restores HEAD so middleware earlier in the pipeline sees the method the client sent once
		// this returns.
		if (methodSwitched)
			context.Request.Method = HttpMethods.Head;
	}
}
