/*
 * Lets a separate host's logging write through the site's logger factory by forwarding every
 * logger request to it. Disposing the provider leaves the target factory untouched, so its owner
 * keeps control of it.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

/// <summary>
/// Logger provider that creates its loggers from another logger factory
/// </summary>
sealed class DelegatingLoggerProvider
	: ILoggerProvider
{
	readonly ILoggerFactory _targetFactory;

	public DelegatingLoggerProvider(ILoggerFactory targetFactory)
	{
		_targetFactory = targetFactory ?? throw new ArgumentNullException(nameof(targetFactory));
	}

	public ILogger CreateLogger(string categoryName) => _targetFactory.CreateLogger(categoryName);

	public void Dispose()
	{
		GC.SuppressFinalize(this);
	}
}
