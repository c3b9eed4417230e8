/*
 * Takes packagings on a fresh Api through create, a filtered page, update, an update of a missing
 * id and a bulk delete.
 */
using System.Threading.Tasks;
using Xunit;

namespace StockApis.Tests;

public class ProductPackagingTests
{
    [Fact]
    public async Task Packagings_are_created_filtered_updated_and_deleted()
    {
        using var api = new Api();
        var box = await api.Call("POST", "/v1/product-packaging", new { Name = "Box", ObjectId = "P1", Quantity = 12, Barcode = "111" });
        var pallet = await api.Call("POST", "/v1/product-packaging", new { Name = "Pallet", ObjectId = "P2", Quantity = 100 });
        var id = box.GetProperty("id").GetString();

        // The queryString filter is JSON, and only the box has ObjectId P1, so the page holds one
        // record.
        var page = await api.Call("GET", "/v1/product-packaging?queryString=" + Api.Query(new { ObjectId = "P1" }));
        Assert.Equal(1, page.GetProperty("totalRecords").GetInt32());
        Assert.Equal(id, page.GetProperty("content")[0].GetProperty("id").GetString());

        await api.Call("PUT", $"/v1/product-packaging/{id}", new { Name = "Big box", ObjectId = "P1", Quantity = 24 });
        Assert.Equal(24, (await api.Call("GET", $"/v1/product-packaging/{id}")).GetProperty("quantity").GetDecimal());
        // An unknown id gives a 400 answer whose message is the error code.
        Assert.Equal("ProductPackagingNotFound", (await api.Call("PUT", $"/v1/product-packaging/{System.Guid.NewGuid()}", new { Name = "X" }, 400)).GetString());

        // This delete/many takes a bare array of ids and returns one entry per deleted packaging,
        // two here.
        var deleted = await api.Call("POST", "/v1/product-packaging/delete/many", new[] { id, pallet.GetProperty("id").GetString() });
        Assert.Equal(2, deleted.GetArrayLength());
        Assert.Equal(0, (await api.Call("GET", "/v1/product-packaging")).GetProperty("totalRecords").GetInt32());
    }
}
