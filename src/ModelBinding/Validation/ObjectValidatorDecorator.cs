/*
 * Wraps an existing ObjectModelValidator so that validating a model with known metadata runs only
 * when that metadata's PropertyValidationFilter allows it. All validation work is delegated to the
 * wrapped validator, and this class only decides whether to call it. Instance builds the wrapper
 * from a service provider and the validator being wrapped.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.Service.V1.ModelBinding.Validation;

internal sealed class ObjectValidatorDecorator : ObjectModelValidator
{
    private readonly ObjectModelValidator _inner;

    public ObjectValidatorDecorator(ObjectModelValidator inner, IModelMetadataProvider metadataProvider, IOptions<MvcOptions> options)
        : base(metadataProvider, options.Value.ModelValidatorProviders)
    {
        _inner = inner;
    }

    public static IObjectModelValidator Instance(IServiceProvider serviceProvider, IObjectModelValidator inner)
    {
        // The overrides call ObjectModelValidator overloads on the inner instance, so any other
        // kind of IObjectModelValidator is refused here.
        if (inner is not ObjectModelValidator objectModelValidator)
            throw new NotSupportedException("Dalnonix CMS API only supports full object model validator implementations. If overriding the IObjectModelValidator service, ensure that it inherits the abstract ObjectModelValidator class.");

        return new ObjectValidatorDecorator(
            objectModelValidator,
            serviceProvider.GetRequiredService<IModelMetadataProvider>(),
            serviceProvider.GetRequiredService<IOptions<MvcOptions>>());
    }

    public override ValidationVisitor GetValidationVisitor(ActionContext actionContext, IModelValidatorProvider validatorProvider, ValidatorCache validatorCache, IModelMetadataProvider metadataProvider, ValidationStateDictionary? validationState)
    {
        return _inner.GetValidationVisitor(actionContext, validatorProvider, validatorCache, metadataProvider, validationState);
    }

    /// <summary>
    /// Without metadata there is no filter to consult, so this overload always delegates.
    /// </summary>
    public override void Validate(ActionContext actionContext, ValidationStateDictionary? validationState, string prefix, object? model)
    {
        _inner.Validate(actionContext, validationState, prefix, model);
    }

    public override void Validate(ActionContext actionContext, ValidationStateDictionary? validationState, string prefix, object? model, ModelMetadata metadata)
    {
        if (ShouldValidate(metadata, prefix, model))
            _inner.Validate(actionContext, validationState, prefix, model, metadata);
    }

    public override void Validate(ActionContext actionContext, ValidationStateDictionary? validationState, string prefix, object? model, ModelMetadata metadata, object? container)
    {
        if (ShouldValidate(metadata, prefix, model))
            _inner.Validate(actionContext, validationState, prefix, model, metadata, container);
    }

    private static bool ShouldValidate(ModelMetadata metadata, string? prefix, object? model)
    {
        // No filter means validate. The entry carries the prefix, with null treated as empty, and
        // the parent entry passed in is a default ValidationEntry.
        return metadata.PropertyValidationFilter?.ShouldValidateEntry(new ValidationEntry(metadata, prefix ?? string.Empty, model), default) ?? true;
    }
}
