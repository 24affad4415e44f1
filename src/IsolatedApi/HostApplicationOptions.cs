/*
 * Hands out the value of the IOptions<TOptions> resolved from its own container; AddIsolatedApi
 * registers it as an open generic singleton in the site's services.
 */
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

sealed class HostApplicationOptions<TOptions>
	where TOptions : class
{
	readonly IOptions<TOptions> _options;

	public HostApplicationOptions(IOptions<TOptions> options)
	{
		_options = options;
	}

	public TOptions Value => _options.Value;
}
