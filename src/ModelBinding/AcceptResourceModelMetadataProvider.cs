/*
 * Makes every action parameter of type AcceptResource bind from the cms-accept-resource header
 * through AcceptResourceModelBinder. The parameter is marked as not required, so a missing header
 * reaches the binder, which then supplies the default.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

internal sealed class AcceptResourceModelMetadataProvider : IBindingMetadataProvider
{
    public void CreateBindingMetadata(BindingMetadataProviderContext context)
    {
        // Only parameter metadata is changed; properties of this type keep the default binding.
        if (context.Key.MetadataKind == ModelMetadataKind.Parameter)
            if (context.Key.ModelType == typeof(AcceptResource))
            {
                context.BindingMetadata.BinderType = typeof(AcceptResourceModelBinder);
                context.BindingMetadata.BindingSource = BindingSource.Header;
                context.BindingMetadata.BinderModelName = ServiceInfo.AcceptResourceHeader;
                context.BindingMetadata.IsBindingRequired = false;
            }
    }
}
