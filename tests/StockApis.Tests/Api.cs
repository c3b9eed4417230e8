/*
 * Starts the web program in memory on a SQLite file of its own. Each request carries a random user
 * header and, by default, a random application header, which the request helper reads as the
 * caller. Call checks the status and unwraps the response envelope, and Dispose stops the host
 * before deleting the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Xunit;

namespace StockApis.Tests;

// The started program on a SQLite file of its own, called over HTTP as one user of one application.
public sealed class Api : IDisposable
{
    /// <summary>
    /// A new Guid in the name gives each Api its own database file, so no test sees another test's
    /// rows.
    /// </summary>
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"stock-{Guid.NewGuid()}.db");
    private readonly WebApplicationFactory<Program> _factory;
    private readonly HttpClient _client;

    public Api(bool withApplicationId = true)
    {
        _factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(builder => builder.UseSetting("ConnectionStrings:Stock", $"Data Source={_database}"));
        _client = _factory.CreateClient();
        _client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
        if (withApplicationId)
            _client.DefaultRequestHeaders.Add("X-Application-Id", Guid.NewGuid().ToString());
    }

    // The data of the answer, or its message when the status is not 200.
    public async Task<JsonElement> Call(string method, string url, object body = null, int status = 200)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : JsonContent.Create(body) };
        var response = await _client.SendAsync(request);
        var answer = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(status, (int)response.StatusCode);
        return answer.GetProperty(status == 200 ? "data" : "message");
    }

    // The stock of each object, from the quants.
    public async Task<decimal[]> Stock(params string[] objectIds) =>
        (await Call("POST", "/v1/stock-quant/count-by-object-id", objectIds)).EnumerateArray().Select(x => x.GetProperty("quantity").GetDecimal()).ToArray();

    public static string Query(object filter) => Uri.EscapeDataString(JsonSerializer.Serialize(filter));

    public void Dispose()
    {
        _client.Dispose();
        _factory.Dispose();
        // Pooled SQLite connections can keep the file open, so the pools are cleared after the
        // host has stopped and before the file is deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(_database);
    }
}
