/*
 * Drives v1 and v2 pickings and picking orders over HTTP on a new database per test. Completed
 * pickings are checked by the quants they leave and v2 imports by their sequence names. The
 * update, filter, not-found, lock and delete routes are each checked, and the CSV export is read
 * back.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace StockApis.Tests;

public class StockPickingTests
{
    private static readonly string L = Guid.NewGuid().ToString();

    [Fact]
    public async Task V2_pickings_are_named_in_sequence_and_move_stock_when_done()
    {
        using var api = new Api();
        var import = await api.Call("POST", "/v2/stock-picking/import?isCompleted=true&isCreateStockQuantInDestLocation=true",
            new { Origin = "PO1", LocationDestId = L, Moves = new[] { new { ObjectId = "A", Quantity = 10 }, new { ObjectId = "B", Quantity = 5 } } });
        // The first import in this Api's fresh application gets number 1 of the IMPORT sequence,
        // written with five digits.
        Assert.Equal("IMPORT/00001", import.GetProperty("name").GetString());
        Assert.Equal(new[] { 10m, 5m }, await api.Stock("A", "B"));

        var export = await api.Call("POST", "/v2/stock-picking/export", new { Origin = "SO1", LocationId = L, Moves = new[] { new { ObjectId = "A", Quantity = 3 } } });
        var exportId = export.GetProperty("id").GetString();
        var done = await api.Call("POST", "/v2/stock-picking/confirm-picking", new[] { exportId });
        Assert.Equal(2, done[0].GetProperty("state").GetInt32());
        Assert.Equal(new[] { 7m, 5m }, await api.Stock("A", "B"));

        // without the flag an existing destination quant still rises
        var second = await api.Call("POST", "/v2/stock-picking/import?isCompleted=true", new { LocationDestId = L, Moves = new[] { new { ObjectId = "A", Quantity = 1 } } });
        Assert.Equal("IMPORT/00002", second.GetProperty("name").GetString());
        Assert.Equal(new[] { 8m }, await api.Stock("A"));

        // The picking is stored with voucher type export in lower case, yet the filter for EXPORT
        // still finds it.
        await api.Call("PUT", $"/v2/stock-picking/{exportId}", new { Origin = "SO2", VoucherType = "export" });
        var exports = await api.Call("POST", "/v2/stock-picking/filter", new { VoucherType = "EXPORT" });
        Assert.Equal("SO2", exports.GetProperty("content").EnumerateArray().Single().GetProperty("origin").GetString());

        var transfer = await api.Call("POST", "/v2/stock-picking/transfer", new { Origin = "T1" });
        // JsonElement interpolates a string property as its bare value, so the id goes into the
        // URL without quotes.
        await api.Call("PUT", $"/v2/stock-picking/transfer/{transfer.GetProperty("id")}", new { Origin = "T2" });
        var transfers = await api.Call("GET", "/v2/stock-picking?filter=" + Api.Query(new { VoucherType = "transfer" }));
        Assert.Equal("T2", transfers.GetProperty("content")[0].GetProperty("origin").GetString());
        Assert.Equal("transfer", transfers.GetProperty("content")[0].GetProperty("voucherType").GetString());

        // This DELETE takes the id as a JSON string body, while delete/many below takes a bare
        // array.
        await api.Call("DELETE", "/v2/stock-picking", transfer.GetProperty("id").GetString());
        await api.Call("POST", "/v2/stock-picking/delete/many", new[] { exportId });
        // Only the two imports remain once the transfer and the export are deleted.
        Assert.Equal(2, (await api.Call("GET", "/v2/stock-picking")).GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task V1_picking_done_without_the_flag_makes_no_quant_and_a_locked_one_refuses_an_update()
    {
        using var api = new Api();
        var picking = await api.Call("POST", "/v1/stock-picking?isCompleted=true", new { Origin = "PO1", LocationDestId = L, Moves = new[] { new { ObjectId = "A", Quantity = 4 } } });
        var id = picking.GetProperty("id").GetString();
        // The picking reports state 2 with isCompleted=true, yet the stock below stays 0. Without
        // isCreateStockQuantInDestLocation, and with no quant for A yet, none is created.
        Assert.Equal(2, (await api.Call("GET", $"/v1/stock-picking/{id}")).GetProperty("state").GetInt32());
        Assert.Equal(new[] { 0m }, await api.Stock("A"));

        // Origin stays PO1, so the origin query and the lock below still find this picking.
        await api.Call("PUT", $"/v1/stock-picking/{id}", new { Origin = "PO1", Name = "Renamed" });
        var found = await api.Call("GET", "/v1/stock-picking?queryString=" + Api.Query(new { Origin = "PO1" }));
        Assert.Equal("Renamed", found.GetProperty("content")[0].GetProperty("name").GetString());
        Assert.Equal("StockPickingNotFound", (await api.Call("PUT", $"/v1/stock-picking/{Guid.NewGuid()}", new { }, 400)).GetString());

        Assert.True((await api.Call("PATCH", "/v1/stock-picking/lock-picking?origin=PO1")).GetProperty("isLocked").GetBoolean());
        Assert.Equal("StockPickingLocked", (await api.Call("PUT", $"/v1/stock-picking/{id}", new { Origin = "PO9" }, 400)).GetString());

        // Here delete/many takes an object with DeleteIds and returns the one deleted picking.
        Assert.Single((await api.Call("POST", "/v1/stock-picking/delete/many", new { DeleteIds = new[] { id } })).EnumerateArray());
        Assert.Equal(0, (await api.Call("GET", "/v1/stock-picking/filter")).GetProperty("totalRecords").GetInt32());
    }

    [Fact]
    public async Task Picking_order_is_created_found_confirmed_and_exported()
    {
        using var api = new Api();
        var order = await api.Call("POST", "/v1/picking-order", new { Name = "GD1", Origin = "SO7", LocationId = L, Moves = new[] { new { ObjectId = "A", Quantity = 2 } } });
        var id = order.GetProperty("id").GetString();
        // A lookup by origin returns a single order, not a page.
        Assert.Equal(id, (await api.Call("GET", "/v1/picking-order?origin=SO7")).GetProperty("id").GetString());
        Assert.Equal("SO7", (await api.Call("GET", $"/v1/picking-order/{id}")).GetProperty("origin").GetString());

        Assert.Equal(2, (await api.Call("PUT", $"/v1/picking-order/confirm/{id}?stateObj=Done")).GetProperty("state").GetInt32());
        // This not-found error comes back as 500 rather than 400, through the controller base's
        // general exception path, with the code as its message.
        Assert.Equal("PickingNotFound", (await api.Call("PUT", $"/v1/picking-order/confirm/{Guid.NewGuid()}?stateObj=Done", null, 500)).GetString());

        // The export file arrives as base64 text in data. Decoded as UTF-8, its first line starts
        // with the name and origin, and the next line holds the move.
        var csv = Encoding.UTF8.GetString((await api.Call("GET", $"/v1/picking-order/export-file?id={id}")).GetBytesFromBase64()).Split(Environment.NewLine);
        Assert.StartsWith("GD1,SO7,", csv[0]);
        var move = csv[1].Split(',');
        // The move line reads object, quantity, location L and an empty fourth field.
        Assert.Equal(("A", 2m, L, ""), (move[0], decimal.Parse(move[1]), move[2], move[3]));

        var transfer = await api.Call("POST", "/v1/picking-order/stock-transfer", new { Origin = "T1" });
        Assert.Equal("transfer", (await api.Call("GET", $"/v1/picking-order/{transfer.GetProperty("id")}")).GetProperty("voucherType").GetString());
    }
}
