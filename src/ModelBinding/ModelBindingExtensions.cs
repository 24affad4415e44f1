/*
 * Turns three kinds of request headers into action parameters. For each parameter type, a metadata
 * provider sends MVC to a matching binder, and that binder reads the header straight from the
 * HttpContext. Skip-validation values are parsed and can fail binding with a model error. Response
 * preferences keep the last return preference found. Preconditions come from If-Match, or else
 * from If-Unmodified-Since. The binders run synchronously and share no state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.Net.Http.Headers;
using Dalnonix.Cms.Extensions;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

internal sealed class SkipValidationModelMetadataProvider : IBindingMetadataProvider, IMetadataDetailsProvider
{
    public void CreateBindingMetadata(BindingMetadataProviderContext context)
    {
        // Only action parameters are set up here, so a SkipValidation used as a model property
        // keeps its default metadata.
        if (context.Key.MetadataKind == ModelMetadataKind.Parameter)
        {
            if (context.Key.ModelType == typeof(SkipValidation))
            {
                context.BindingMetadata.BinderType = typeof(SkipValidationModelBinder);
                context.BindingMetadata.BindingSource = BindingSource.Header;
                context.BindingMetadata.BinderModelName = ServiceInfo.SkipValidationHeader;
                // Not required, so a request without the header still binds, and the binder then
                // supplies SkipValidation.None.
                context.BindingMetadata.IsBindingRequired = false;
            }
        }
    }
}

internal sealed class SkipValidationModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        BindModel(bindingContext);
        return Task.CompletedTask;
    }

    public void BindModel(ModelBindingContext bindingContext)
    {
        // GetCommaSeparatedValues splits every header line at commas, so "a, b" sent on one line
        // and "a" and "b" sent on two lines give the same array.
        string[] values = bindingContext.HttpContext.Request.Headers.GetCommaSeparatedValues(ServiceInfo.SkipValidationHeader);
        if (values.Length == 0)
        {
            bindingContext.Result = ModelBindingResult.Success(SkipValidation.None);
            return;
        }

        // When parsing fails, the error list from TryParse is joined into one model error keyed by
        // the parameter name, and Failed leaves the parameter unbound so ModelState is invalid.
        if (!SkipValidationExtensions.TryParse(values, out SkipValidation data, out IList<string>? error))
        {
            bindingContext.ModelState.TryAddModelError(
                bindingContext.ModelName,
                $"Invalid '{ServiceInfo.SkipValidationHeader}' header value(s): '{string.Join("', '", error)}'.");

            bindingContext.Result = ModelBindingResult.Failed();
            return;
        }

        bindingContext.Result = ModelBindingResult.Success(data);
    }
}

internal sealed class ResponsePreferencesModelMetadataProvider : IBindingMetadataProvider, IMetadataDetailsProvider
{
    internal const string PreferHeaderName = "Prefer";

    public void CreateBindingMetadata(BindingMetadataProviderContext context)
    {
        if (context.Key.MetadataKind == ModelMetadataKind.Parameter)
        {
            if (context.Key.ModelType == typeof(ResponsePreference))
            {
                context.BindingMetadata.BinderType = typeof(ResponsePreferencesModelBinder);
                context.BindingMetadata.BindingSource = BindingSource.Header;
                context.BindingMetadata.BinderModelName = PreferHeaderName;
                context.BindingMetadata.IsBindingRequired = false;
            }
        }
    }
}

internal sealed class ResponsePreferencesModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        BindModel(bindingContext);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Always succeeds, because a missing or unknown Prefer value yields a default
    /// ResponsePreference and never a model error.
    /// </summary>
    public void BindModel(ModelBindingContext bindingContext)
    {
        ResponsePreference data = GetPreferences(bindingContext.HttpContext.Request);
        bindingContext.Result = ModelBindingResult.Success(data);
    }

    private static ResponsePreference GetPreferences(HttpRequest request)
    {
        string[] values = request.Headers.GetCommaSeparatedValues(ResponsePreference.PreferHeader);
        if (values.Length == 0)
            return new();

        ReturnPreference returnPreferences = ReturnPreference.None;
        // Values are matched whole and case-insensitively, and any other preference is ignored.
        // When both return preferences appear, the later one wins: the representation value
        // followed by the minimal value gives Minimal.
        foreach (string value in values)
        {
            if (StringComparer.OrdinalIgnoreCase.Equals(value, ResponsePreference.PreferReturnRepresentation))
                returnPreferences = ReturnPreference.Representation;
            else if (StringComparer.OrdinalIgnoreCase.Equals(value, ResponsePreference.PreferReturnMinimal))
                returnPreferences = ReturnPreference.Minimal;
        }

        return new()
        {
            Return = returnPreferences
        };
    }
}

/// <summary>
/// Provides metadata-based binding configuration for the <see cref="Preconditions"/> model type. Registers the custom
/// model binder and sets the binding source to <see cref="BindingSource.Special"/> so that ASP.NET Core resolves
/// precondition data from request headers rather than from the request body or route.
/// </summary>
internal sealed class PreconditionModelMetadataProvider : IBindingMetadataProvider, IMetadataDetailsProvider
{
    /// <inheritdoc/>
    public void CreateBindingMetadata(BindingMetadataProviderContext context)
    {
        if (context.Key.MetadataKind == ModelMetadataKind.Parameter)
        {
            if (context.Key.ModelType == typeof(Preconditions))
            {
                context.BindingMetadata.BinderType = typeof(PreconditionModelBinder);
                context.BindingMetadata.BindingSource = BindingSource.Special;
                context.BindingMetadata.IsBindingRequired = false;
            }
        }
    }
}

/// <summary>
/// A model binder that extracts concurrency precondition data from the request <c>If-Match</c> and
/// <c>If-Unmodified-Since</c> headers and produces a <see cref="Preconditions"/> instance for use by endpoints that
/// declare optimistic concurrency control.
/// </summary>
internal sealed class PreconditionModelBinder : IModelBinder
{
    /// <inheritdoc/>
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        BindModel(bindingContext);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public void BindModel(ModelBindingContext bindingContext)
    {
        Preconditions data = GetPreconditions(bindingContext.HttpContext.Request);
        bindingContext.Result = ModelBindingResult.Success(data);
    }

    private static Preconditions GetPreconditions(HttpRequest request)
    {
        RequestHeaders typedHeaders = request.GetTypedHeaders();

        // If-Match: <tag1>, <tag2>, ...
        if (request.Headers.ContainsKey(HeaderNames.IfMatch))
        {
            List<DateTimeOffset> data = new(typedHeaders.IfMatch.Count);
            foreach (EntityTagHeaderValue etag in typedHeaders.IfMatch)
            {
                // A wildcard gives the same result as a request with neither header.
                if (EntityTagHeaderValue.Any.Equals(etag))
                    return new();  // If-Match: *

                // Strong tags are parsed into a DateTimeOffset. Weak tags and tags that cannot be
                // parsed still add an entry, DateTimeOffset.MaxValue, so the list keeps one entry
                // per tag sent.
                if (etag.IsWeak || !EntityTagUtility.TryParse(etag.Tag.Value, out DateTimeOffset parsed))
                    data.Add(DateTimeOffset.MaxValue);
                else
                    data.Add(parsed);
            }

            return new()
            {
                IfMatch = data
            };
        }

        // Only a header that parsed into a date is used. A malformed If-Unmodified-Since is null
        // here, so the request falls through to no preconditions.
        if (typedHeaders.IfUnmodifiedSince is DateTimeOffset unmodifiedSince)
        {
            return new()
            {
                IfUnmodifiedSince = unmodifiedSince,
            };
        }

        return new();
    }
}
