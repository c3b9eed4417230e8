/*
 * Drives stock moves, inventory adjustments and stock inventories over HTTP, each test on a new
 * database, and reads the stock back with Api.Stock. Adjustments turn counted quantities into
 * moves, and a confirmed inventory sets the quants to its cart.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace StockApis.Tests;

public class StockMoveTests
{
    /// <summary>
    /// All tests of the class share one location, which is harmless because each test has its own
    /// database.
    /// </summary>
    private static readonly string L = Guid.NewGuid().ToString();

    private static object Counted(string objectId, int quantity) => new { ObjectId = objectId, Quantity = quantity };

    [Fact]
    public async Task Adjustment_moves_the_differences_in_or_out_and_none_for_zero()
    {
        using var api = new Api();
        var moves = await api.Call("POST", "/v1/stock-move/inventory-adjustment", new { LocationId = L, Items = new[] { Counted("A", 10), Counted("B", 5) } });
        // Every move of the first adjustment brings stock into L and reports state 2.
        Assert.All(moves.EnumerateArray(), x => Assert.Equal((L, 2), (x.GetProperty("locationDestId").GetString(), x.GetProperty("state").GetInt32())));
        Assert.Equal(new[] { 10m, 5m }, await api.Stock("A", "B"));

        // Counting A at 7 after 10 yields one move of 3 out of L. B, counted at 5 again, differs
        // by 0 and gets no move, which Single checks.
        var outOf = (await api.Call("POST", "/v1/stock-move/inventory-adjustment", new { LocationId = L, Items = new[] { Counted("A", 7), Counted("B", 5) } })).EnumerateArray().Single();
        Assert.Equal((3m, L), (outOf.GetProperty("quantity").GetDecimal(), outOf.GetProperty("locationId").GetString()));
        Assert.Equal(new[] { 7m, 5m }, await api.Stock("A", "B"));
    }

    [Fact]
    public async Task Moves_are_created_updated_listed_and_deleted()
    {
        using var api = new Api();
        var id = (await api.Call("POST", "/v1/stock-move", new { ObjectId = "A", Quantity = 1 })).GetProperty("id").GetString();
        await api.Call("POST", "/v1/stock-move", new { ObjectId = "B", Quantity = 1 });
        // The update sets quantity 4 and location L on A's move, which the listing and the lookup
        // below read back.
        await api.Call("PUT", $"/v1/stock-move/{id}", new { ObjectId = "A", Quantity = 4, LocationId = L });
        Assert.Equal("StockMoveNotFound", (await api.Call("PUT", $"/v1/stock-move/{Guid.NewGuid()}", new { }, 400)).GetString());

        var listed = (await api.Call("GET", "/v1/stock-move?queryString=" + Api.Query(new { ObjectId = "A" }))).GetProperty("content").EnumerateArray().Single();
        Assert.Equal((4m, 0), (listed.GetProperty("quantity").GetDecimal(), listed.GetProperty("state").GetInt32()));
        Assert.Equal(L, (await api.Call("GET", $"/v1/stock-move/{id}")).GetProperty("locationId").GetString());

        // Unlike the packaging API, this delete/many takes an object with DeleteIds, and B's move
        // is what remains.
        await api.Call("POST", "/v1/stock-move/delete/many", new { DeleteIds = new[] { id } });
        Assert.Equal(1, (await api.Call("GET", "/v1/stock-move")).GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task Confirmed_inventory_sets_the_quants_to_its_cart_once()
    {
        using var api = new Api();
        await api.Call("POST", "/v1/stock-move/inventory-adjustment", new { LocationId = L, Items = new[] { Counted("A", 10) } });
        var id = (await api.Call("POST", "/v2/stock-inventories", new { Name = "Count", LocationId = L, Cart = new[] { Counted("A", 1) } })).GetProperty("id").GetString();
        // After the update the cart has two lines, so the first cart's A 1 is not kept as a third
        // line.
        await api.Call("PUT", $"/v2/stock-inventories/{id}", new { Name = "Count", LocationId = L, Cart = new[] { Counted("A", 6), Counted("B", 2) } });
        Assert.Equal(2, (await api.Call("GET", $"/v2/stock-inventories/{id}")).GetProperty("cart").GetArrayLength());
        Assert.Equal("StockInventoryNotFound", (await api.Call("PUT", $"/v2/stock-inventories/{Guid.NewGuid()}", new { }, 400)).GetString());

        Assert.Equal(1, (await api.Call("POST", "/v2/stock-inventories/confirm-inventory", new[] { id }))[0].GetProperty("state").GetInt32());
        // The quants now equal the cart: A goes from 10 to 6 rather than having 6 added, and B
        // starts at 2.
        Assert.Equal(new[] { 6m, 2m }, await api.Stock("A", "B"));
        await api.Call("POST", "/v1/stock-move/inventory-adjustment", new { LocationId = L, Items = new[] { Counted("A", 9) } });
        // Confirming the same inventory again after A was adjusted to 9 changes nothing, which is
        // the "once" in the test name.
        await api.Call("POST", "/v2/stock-inventories/confirm-inventory", new[] { id });
        Assert.Equal(new[] { 9m, 2m }, await api.Stock("A", "B"));

        var confirmed = await api.Call("GET", "/v2/stock-inventories?filter=" + Api.Query(new { State = 1 }));
        Assert.Equal(id, confirmed.GetProperty("content").EnumerateArray().Single().GetProperty("id").GetString());
        // A second inventory is made so that both the single DELETE route and delete/many run
        // before the total drops to 0.
        var other = (await api.Call("POST", "/v2/stock-inventories", new { LocationId = L })).GetProperty("id").GetString();
        await api.Call("DELETE", $"/v2/stock-inventories/{id}");
        await api.Call("POST", "/v2/stock-inventories/delete/many", new { DeleteIds = new[] { other } });
        Assert.Equal(0, (await api.Call("GET", "/v2/stock-inventories")).GetProperty("totalRecords").GetInt32());
    }
}
