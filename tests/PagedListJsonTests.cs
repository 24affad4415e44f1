/*
 * Checks JSON round-tripping of paged lists under the options set up by ConfigureForCoreModels,
 * including that an unknown total count is left out.
 */
using System.Text.Json;
using Dalnonix.Cms.Service.V1.Json;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.Tests;

public class PagedListJsonTests
{
    static JsonSerializerOptions CoreOptions()
    {
        var options = new JsonSerializerOptions();
        options.ConfigureForCoreModels();
        return options;
    }

    [Fact]
    public void PagedListRoundTripsAndLeavesOutUnknownTotalCount()
    {
        var options = CoreOptions();
        // Page index 1 with size 2 takes c and d; an item count of -1 marks the total as unknown.
        IPagedEnumerable<string> page = new[] { "a", "b", "c", "d", "e" }.SlicePage(pageSize: 2, pageIndex: 1, itemCount: -1);

        var json = JsonSerializer.Serialize(page, options);
        // With the total unknown, totalCount is absent from the output.
        Assert.Equal("""{"items":["c","d"],"pageIndex":1,"pageSize":2}""", json);

        var read = JsonSerializer.Deserialize<IPagedEnumerable<string>>("""{"items":["x","y"],"pageIndex":3,"pageSize":2,"totalCount":8}""", options)!;
        Assert.Equal(["x", "y"], read.Items);
        Assert.Equal((3, 2, 8), (read.PageIndex, read.PageSize, read.TotalCount));
        // Reading the output back and writing it again gives the same text.
        Assert.Equal(json, JsonSerializer.Serialize(JsonSerializer.Deserialize<IPagedEnumerable<string>>(json, options), options));
    }
}
