/*
 * Builds one fixed stock with Stocked and compares several reports against it: the quant reports
 * by object and by location, the move-line tracing reports and the move-line tree. Rows flattens
 * each row and its details into sorted strings, so answers are compared regardless of their order.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace StockApis.Tests;

// A and B counted into L1, then 4 of A moved on to L2: L1 holds A 6 and B 5, L2 holds A 4.
public class StockQuantTests
{
    /// <summary>
    /// Every test calls Stocked on a new database, so sharing these random ids across tests does no
    /// harm.
    /// </summary>
    private static readonly string A = Guid.NewGuid().ToString(), B = Guid.NewGuid().ToString();
    private static readonly string L1 = Guid.NewGuid().ToString(), L2 = Guid.NewGuid().ToString();

    private static async Task<Api> Stocked()
    {
        var api = new Api();
        await api.Call("POST", "/v1/stock-move/inventory-adjustment", new { LocationId = L1, Items = new[] { new { ObjectId = A, Quantity = 10 }, new { ObjectId = B, Quantity = 5 } } });
        // Both flags are set, so the transfer completes at once and creates the quant of A in L2,
        // which does not exist yet.
        await api.Call("POST", "/v2/stock-picking/transfer?isCompleted=true&isCreateStockQuantInDestLocation=true",
            new { LocationId = L1, LocationDestId = L2, Moves = new[] { new { ObjectId = A, Quantity = 4 } } });
        return api;
    }

    // Each row as "key=total" and each of its details as "key location:object=quantity", in ordinal order.
    private static string[] Rows(JsonElement rows, string key, string detailsKey = "details") => rows.EnumerateArray()
        .SelectMany(x => x.GetProperty(detailsKey).EnumerateArray()
            .Select(d => $"{x.GetProperty(key)} {d.GetProperty("locationId")}:{d.GetProperty("objectId")}={d.GetProperty("quantity").GetDecimal():0}")
            .Append($"{x.GetProperty(key)}={x.GetProperty("quantity").GetDecimal():0}"))
        .Order(StringComparer.Ordinal).ToArray();

    /// <summary>
    /// Expected strings are sorted with the same ordinal comparer so that they line up with the
    /// flattened answer.
    /// </summary>
    private static string[] Rows(params string[] rows) => rows.Order(StringComparer.Ordinal).ToArray();

    [Fact]
    public async Task Quants_are_counted_by_object_and_by_location()
    {
        using var api = await Stocked();
        var byObject = await api.Call("GET", $"/v1/stock-quant/by-object/{A}");
        // OrderBy on x.Item1 == L2 puts L1 first, since false sorts before true.
        Assert.Equal(new[] { (L1, 6m), (L2, 4m) }, byObject.EnumerateArray().Select(x => (x.GetProperty("locationId").GetString(), x.GetProperty("quantity").GetDecimal())).OrderBy(x => x.Item1 == L2));
        // The id query of the plain quant route returns the same JSON as by-object.
        Assert.Equal(byObject.ToString(), (await api.Call("GET", $"/v1/stock-quant?id={A}")).ToString());

        Assert.Equal(Rows($"{A}=10", $"{A} {L1}:{A}=6", $"{A} {L2}:{A}=4", $"{B}=5", $"{B} {L1}:{B}=5"),
            Rows((await api.Call("GET", "/v1/stock-quant/by-list-object")).GetProperty("content"), "objectId"));
        // Filtering by L2 drops B and A's L1 detail, so A's total falls to 4.
        Assert.Equal(Rows($"{A}=4", $"{A} {L2}:{A}=4"),
            Rows((await api.Call("POST", "/v1/stock-quant/by-list-object/filter", new { LocationIds = new[] { L2 } })).GetProperty("content"), "objectId"));
        // By location, L1 totals 6 of A plus 5 of B, which is 11, and L2 holds 4 of A.
        Assert.Equal(Rows($"{L1}=11", $"{L1} {L1}:{A}=6", $"{L1} {L1}:{B}=5", $"{L2}=4", $"{L2} {L2}:{A}=4"),
            Rows((await api.Call("POST", "/v1/stock-quant/by-list-location/filter", new { })).GetProperty("content"), "locationId"));
    }

    [Fact]
    public async Task Lines_traced_into_and_out_of_a_location_sum_to_its_quant()
    {
        using var api = await Stocked();
        // Tracing from move lines must match the quants exactly; both are compared as sorted JSON
        // text.
        Assert.Equal((await api.Call("GET", $"/v1/stock-quant/by-object/{A}")).EnumerateArray().Select(x => x.ToString()).OrderBy(x => x),
            (await api.Call("GET", $"/v1/stock-move-line/tracing-by-object/{A}")).EnumerateArray().Select(x => x.ToString()).OrderBy(x => x));
        Assert.Equal(Rows((await api.Call("GET", "/v1/stock-quant/by-list-object")).GetProperty("content"), "objectId"),
            Rows((await api.Call("GET", "/v1/stock-move-line/tracing-by-list-object")).GetProperty("content"), "objectId"));

        // without the application header, tracing falls back to the user's application
        using var own = new Api(withApplicationId: false);
        await own.Call("POST", "/v1/stock-move/inventory-adjustment", new { LocationId = L1, Items = new[] { new { ObjectId = A, Quantity = 3 } } });
        Assert.Equal(3m, (await own.Call("GET", $"/v1/stock-move-line/tracing-by-object/{A}"))[0].GetProperty("quantity").GetDecimal());
        // This Api has its own database, so only the 3 of A adjusted there are traced.
        Assert.Equal(1, (await own.Call("GET", "/v1/stock-move-line/tracing-by-list-object")).GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task Move_line_tree_lists_each_object_in_and_out_of_a_location()
    {
        using var api = await Stocked();
        var tree = await api.Call("POST", "/v1/stock-picking/list-move-line", new { LocationId = L1 });
        // The adjustment lines into L1 have no source location and print as " :", while the line
        // out prints L1 as its source. A totals 10 in minus 4 out, which is 6.
        Assert.Equal(Rows($"{A}=6", $"{A} :{A}=10", $"{A} {L1}:{A}=4", $"{B}=5", $"{B} :{B}=5"), Rows(tree, "objectId", "children"));
    }
}
