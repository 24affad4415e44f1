/*
 * Registers the API on the site's service collection and collects its setup through a builder.
 * AddApiControllers takes a controller assembly out of the site's MVC parts and queues its
 * registration for the API container. The queued service and pipeline actions are handed to
 * IsolatedApiHost when the site resolves its startup filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

static class IsolatedApiServiceCollectionExtensions
{
	public static IIsolatedApiHostBuilder AddIsolatedApi(this IServiceCollection services, string basePath)
	{
		var builder = new IsolatedApiHostBuilder(basePath, services);

		services.TryAddSingleton(typeof(HostApplicationOptions<>));

		// Build runs when the filter is resolved, so builder calls made after AddIsolatedApi still
		// count. TryAddEnumerable skips a second IsolatedApiHost registration, so only the first
		// call's base path is used.
		services.TryAddEnumerable(ServiceDescriptor.Singleton<IStartupFilter, IsolatedApiHost>(_ => builder.Build()));

		return builder;
	}

	public static IMvcBuilder AddInternalApiControllers<TControllerAssembly>(this IServiceCollection services)
	{
		var mvcBuilder = services.AddControllers()
			.ConfigureApplicationPartManager(manager =>
			{
				manager.ApplicationParts.Add(new AssemblyPart(typeof(TControllerAssembly).Assembly));
				manager.FeatureProviders.Add(new InternalApiControllerFeatureProvider<TControllerAssembly>());
			});

		return mvcBuilder;
	}

	static IServiceCollection ConfigureApplicationPartManager(this IServiceCollection services, Action<ApplicationPartManager> config)
	{
		// Only a manager registered as an instance is found, so MVC must be added before this
		// runs; otherwise it throws.
		if (services.FirstOrDefault(x => x.ServiceType == typeof(ApplicationPartManager))?.ImplementationInstance is ApplicationPartManager manager)
		{
			config(manager);
		}
		else
		{
			throw new InvalidOperationException("Unable to access the ApplicationPartManager in the service collection. Ensure that ASP.NET Core was added.");
		}

		return services;
	}

	static ApplicationPartManager RemoveApplicationPart(this ApplicationPartManager manager, Assembly assembly)
	{
		// Removes only the first AssemblyPart of that assembly and does nothing when none is
		// present.
		if (manager.ApplicationParts.OfType<AssemblyPart>().FirstOrDefault(x => x.Assembly == assembly) is { } part)
			manager.ApplicationParts.Remove(part);

		return manager;
	}

	sealed class IsolatedApiHostBuilder : IIsolatedApiHostBuilder
	{
		string _basePath;
		IServiceCollection _services;

		Action<IsolatedHostBuilderContext, IServiceCollection>? _configureServices;
		Action<IApplicationBuilder>? _configureApplication;

		public IsolatedApiHostBuilder(string basePath, IServiceCollection services)
		{
			_basePath = basePath;
			_services = services;
		}

		public IIsolatedApiHostBuilder ConfigureHostServices(Action<IServiceCollection> configureServices)
		{
			configureServices(_services);
			return this;
		}

		public IIsolatedApiHostBuilder AddApiControllers<T>()
		{
			// Runs at once on the site's collection, so the site's MVC must already be added, and
			// it keeps the site from serving these controllers itself.
			_services.ConfigureApplicationPartManager(manager => manager.RemoveApplicationPart(typeof(T).Assembly));
			_configureServices += (ctx, s) => s.AddInternalApiControllers<T>();
			return this;
		}

		public IIsolatedApiHostBuilder ConfigureApiServices(Action<IsolatedHostBuilderContext, IServiceCollection> configureServices)
		{
			// Delegates combine in order, so configuration actions run in the order they were
			// added.
			_configureServices += configureServices;
			return this;
		}

		public IIsolatedApiHostBuilder ConfigureApiApplication(Action<IApplicationBuilder> configure)
		{
			_configureApplication += configure;
			return this;
		}

		public IsolatedApiHost Build() => new IsolatedApiHost(_basePath, _configureServices, _configureApplication);
	}
}
