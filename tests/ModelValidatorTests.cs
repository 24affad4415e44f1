/*
 * Covers ModelValidator and ErrorDetail. Validate throws InvalidModelException for model-level
 * failures and TryValidate returns false with the results; nested members are walked, so errors
 * carry paths such as Items[1].Title, and an optional member prefix goes in front of that path.
 * Period's own Validate reports an error that belongs to no field; Item requires a Title.
 */
using System.ComponentModel.DataAnnotations;
using Dalnonix.Cms.Service.V1;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.Tests;

public class ModelValidatorTests
{
    sealed class Period : IValidatableObject
    {
        public int Start { get; set; }
        public int End { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (End < Start)
                yield return new ValidationResult("The period ends before it starts.");
        }
    }

    sealed class Item
    {
        [Required] public string? Title { get; set; }
    }

    sealed class Page
    {
        public List<Item> Items { get; set; } = [];
        public Period? Period { get; set; }
    }

    [Fact]
    public void ModelLevelErrorIsReportedWithItsMessage()
    {
        // An error raised by IValidatableObject becomes the exception message, and its Field is
        // null because no member is named.
        var error = Assert.Throws<InvalidModelException>(() => ModelValidator.Validate(new Period { Start = 2, End = 1 }));
        Assert.Equal("The period ends before it starts.", error.Message);
        Assert.Null(Assert.Single(error.Errors).Field);

        // The same model-level error is still found when the Period is nested inside a Page.
        Assert.False(ModelValidator.TryValidate(new Page { Period = new Period { Start = 2, End = 1 } }, out var nested));
        Assert.Equal("The period ends before it starts.", Assert.Single(nested).Detail);
    }

    [Fact]
    public void MemberPrefixComesBeforeTheNestedPath()
    {
        // Only the second Item lacks a Title, so the error points at index 1.
        var page = new Page { Items = [new Item { Title = "ok" }, new Item()] };

        Assert.False(ModelValidator.TryValidate(page, out var results, new ModelValidationContext(memberPrefix: "body")));

        // The prefix comes first, then the member, the index and the property.
        Assert.Equal("body.Items[1].Title", Assert.Single(results).Field);
    }

    [Fact]
    public void PrefixedErrorKeepsItsResourceAndCode()
    {
        // WithPrefix changes only Field, turning key into body.key; Resource and Code are kept.
        var error = new ErrorDetail { Detail = "Taken.", Field = "key", Resource = "content", Code = "Conflict" }.WithPrefix("body");

        Assert.Equal(("body.key", "content", "Conflict"), (error.Field, error.Resource, error.Code));
    }
}
