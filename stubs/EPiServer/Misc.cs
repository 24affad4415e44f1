// Stands in for the CMS host's EPiServer.Cms.FeatureManagement, EPiServer.DataAccess and
// EPiServer.Validation types: only the members that src calls.
namespace EPiServer.Cms.FeatureManagement
{
    /// <summary>Stand-in for the CMS host's feature flag lookup.</summary>
    public interface IFeatureEvaluator
    {
        bool IsEnabled(string feature);
    }
}

namespace EPiServer.DataAccess
{
    /// <summary>Stand-in for the CMS host's save options.</summary>
    [Flags]
    public enum SaveAction
    {
        None = 0,
        SkipValidation = 1,
        SkipReferenceValidation = 2
    }
}

namespace EPiServer.Validation
{
    /// <summary>Stand-in for the CMS host's validation error.</summary>
    public class ValidationError
    {
        public string? PropertyName { get; set; }

        public string? ErrorMessage { get; set; }
    }
}
