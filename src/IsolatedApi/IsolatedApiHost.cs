/*
 * Runs the API as a second generic host inside the site. As a startup filter it builds that host
 * when the site builds its pipeline, reusing the site's server and configuration and logging
 * through the site's logger factory. The API's own services and middleware pipeline are then
 * mounted under the base path, ahead of the middleware the site adds afterwards. Each request gets
 * a scope from the API container combined with the site's request services.
 */
using System;
using System.Net.Http;
using EPiServer.Extensions.Internal;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Dalnonix.Cms.Service.V1.Authentication;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

sealed class IsolatedApiHost : IStartupFilter
{
	readonly string _basePath;
	readonly Action<IsolatedHostBuilderContext, IServiceCollection>? _configureServices;
	readonly Action<IApplicationBuilder>? _configure;

	public IsolatedApiHost(string basePath, Action<IsolatedHostBuilderContext, IServiceCollection>? configureServices, Action<IApplicationBuilder>? configure)
	{
		_basePath = basePath;
		_configureServices = configureServices;
		_configure = configure;
	}

	public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
	{
		return appBuilder =>
		{
			var apiHost = new HostBuilder()
				.ConfigureWebHost(c =>
				{
					c.UseServer(appBuilder.ApplicationServices.GetRequiredService<IServer>());
					c.UseConfiguration(appBuilder.ApplicationServices.GetRequiredService<IConfiguration>());
				})
				.ConfigureLogging(builder => ConfigureLogging(builder, appBuilder.ApplicationServices))
				.ConfigureServices((c, s) => ConfigureApiServices(c, s, appBuilder.ApplicationServices))
				.Build();

			var pipeline = CreateApiPipeline(apiHost, appBuilder);

			// The branch never calls the site's next middleware, so requests under the base path
			// are answered by the API alone. Mapping before next(appBuilder) places it ahead of
			// the middleware that next adds.
			appBuilder.Map(_basePath, apiBuilder => apiBuilder.Use((HttpContext context, RequestDelegate m) => pipeline.Invoke(context)));
			next(appBuilder);
		};
	}

	static void ConfigureLogging(ILoggingBuilder builder, IServiceProvider appServices)
	{
		builder.AddProvider(new DelegatingLoggerProvider(appServices.GetRequiredService<ILoggerFactory>()));
	}

	void ConfigureApiServices(HostBuilderContext context, IServiceCollection services, IServiceProvider hostServices)
	{
		// An empty manager registered as an instance stops AddMvcCore from filling in the entry
		// assembly's parts, so the API sees only the controllers added through AddApiControllers.
		// Registering it as an instance also lets the part manager helper find and change it.
		services.TryAddSingleton(new ApplicationPartManager());

		services.AddMvcCore(o =>
		{
			// Makes validation error keys use the JSON property names instead of the C# member
			// names.
			o.ModelMetadataDetailsProviders.Add(new Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.SystemTextJsonValidationMetadataProvider());
			o.ModelMetadataDetailsProviders.Add(new ModelBinding.PreconditionModelMetadataProvider());
			o.ModelMetadataDetailsProviders.Add(new ModelBinding.ResponsePreferencesModelMetadataProvider());
			o.ModelMetadataDetailsProviders.Add(new ModelBinding.AcceptResourceModelMetadataProvider());
			o.ModelMetadataDetailsProviders.Add(new ModelBinding.SkipValidationModelMetadataProvider());
		});

		services.Intercept<Microsoft.AspNetCore.Mvc.ModelBinding.Validation.IObjectModelValidator>(ModelBinding.Validation.ObjectValidatorDecorator.Instance);

		services.ConfigureJsonOptions(context.HostingEnvironment.IsDevelopment());
		services.ConfigureRouteOptions();

		services.ConfigureAuthentication(hostServices);
		services.ConfigureAuthorization(hostServices);

		services.ConfigureOptions<ModelBinding.JsonPatchModelConfigurer>();
		services.ConfigureRequestLocalization();

		services.TryAddEnumerable(ServiceDescriptor.Transient<IApplicationModelProvider, FeatureManagement.ApiApplicationModelProvider>());

		services.AddApiProblemDetails();
		services.AddHealthChecks();
		
		// Caller registrations run last, after all defaults, and get both the API host context and
		// the site's services.
		_configureServices?.Invoke(new(context, hostServices), services);
	}

	RequestDelegate CreateApiPipeline(IHost apiHost, IApplicationBuilder hostAppBuilder)
	{
		var appBuilder = apiHost.Services.GetRequiredService<IApplicationBuilderFactory>().CreateBuilder(apiHost.Services.GetRequiredService<IServer>().Features);

		var serviceScopeFactory = apiHost.Services.GetRequiredService<IServiceScopeFactory>();
		// Added first so every later middleware resolves from the per-request API scope; the scope
		// is disposed only after the whole API pipeline has returned.
		appBuilder.Use(async(context, next) =>
		{
			using var scope = serviceScopeFactory.CreateScope();

			context.RequestServices = new IsolatedApiServiceProvider(scope.ServiceProvider, context.RequestServices);

			await next();
		});

		appBuilder.ApplicationServices = new IsolatedApiServiceProvider(apiHost.Services, hostAppBuilder.ApplicationServices);

		appBuilder.UseForwardedHeaders();
		appBuilder.UseServiceVersionHeader();

		// The exception handler wraps all middleware added after it, so errors from HEAD handling,
		// localization, caller middleware and controllers reach it.
		appBuilder.UseExceptionHandler();
		appBuilder.UseStatusCodePages();
		appBuilder.UseMiddleware<HeadMethodMiddleware>();
		appBuilder.UseRequestLocalization();

		// Caller middleware runs before routing, so it sees requests before an endpoint has been
		// chosen.
		_configure?.Invoke(appBuilder);

		appBuilder.UseRouting();

		appBuilder.UseMiddleware<FeatureManagement.ExperimentalApiMiddleware>();
		appBuilder.UseAuthentication();
		appBuilder.UseAuthorization();

		// Every controller endpoint requires an authorized user unless the action or controller
		// allows anonymous access.
		appBuilder.UseEndpoints(endpoints => endpoints.MapControllers().RequireAuthorization());

		return appBuilder.Build();
	}
}
