/*
 * Keeps feature-switch names in one place so that callers share exact strings. Several values
 * differ from their constant names, such as ExtensibilityEnabled holding
 * "ui_extensibility_enabled".
 */
namespace EPiServer.Cms.FeatureManagement;

// ReSharper disable once InconsistentNaming
internal static class Features
{
    public const string OpeEnabled = "ope_enabled";
    public const string ContentBindingsEnabled = "content_bindings_enabled";
    public const string CmpTurnstileTrackingEnabled = "cmp_turnstile_tracking_enabled";
    public const string ContentManagerLiteEnabled = "contentmanager_lite_enabled";
    public const string CredentialsEnabled = "credentials_enabled";
    /// <summary>
    /// ChangesetsEnabled, ContentEnabled and PackagesEnabled all carry a preview3_ prefix that
    /// their constant names omit.
    /// </summary>
    public const string ChangesetsEnabled = "preview3_changesets_enabled";
    public const string ContentEnabled = "preview3_content_enabled";
    public const string PackagesEnabled = "preview3_packages_enabled";
    public const string WebhooksEnabled = "webhooks_enabled";
    public const string ApiAccessRightsEnabled = "api_v1_access_rights_enabled";
    public const string ApiApprovalDefinitionsEnabled = "api_v1_approval_definitions_enabled";
    public const string ApiInternalChangesetPublishEnabled = "api_v1_internal_changeset_publish_enabled";
    public const string ApiV1Enabled = "api_v1_enabled";
    public const string ExtensibilityEnabled = "ui_extensibility_enabled";
    public const string SmoothRebuildEnabled = "smooth_rebuild_enabled";
    public const string GlobalFallbackLanguagesEnabled = "global_fallback_languages_enabled";
    public const string CmpIntegrationEnabled = "cmp_integration_enabled";
}
