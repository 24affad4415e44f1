// Stands in for the CMS site: registers the host's services, loads the CMS service with its start
// and runs. It listens where --urls says.
using CmsSite;
using Dalnonix.Cms.DependencyInjection;
using Microsoft.AspNetCore.HttpOverrides;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddHostServices(builder.Configuration);
builder.Services.AddCmsService()
    .EnableOpenApiDocumentation()
    .AddForwardedHeaders(o => o.ForwardedHeaders = ForwardedHeaders.XForwardedProto | ForwardedHeaders.XForwardedHost);

builder.Build().Run();
