/*
 * Builds and runs the web host. It registers controllers with API versioning, the SQLite-backed
 * stock context and the stock services, creates the database on startup if missing, then maps
 * controller routes and starts serving.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Logging;
using GALREVAN.SWarehouse.Business.Stock.PickingOrder;
using GALREVAN.SWarehouse.Business.Stock.ProductPackaging;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Entities;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddApiVersioning(options =>
{
    options.DefaultApiVersion = new ApiVersion(1, 0);
    // Requests without an explicit version are served as version 1.0.
    options.AssumeDefaultVersionWhenUnspecified = true;
});
// Reads the connection string named Stock. AddDbContext registers the context as scoped, so each
// request gets its own.
builder.Services.AddDbContext<StockDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Stock")));

// These three live for the whole process, so they must not depend on scoped services such as the
// context.
builder.Services.AddSingleton<IHttpRequestHelper, HttpRequestHelper>();
builder.Services.AddSingleton<ILoggingService, LoggingService>();
builder.Services.AddSingleton<ISequenceService, SequenceService>();
builder.Services.AddScoped<IProductPackagingService, ProductPackagingService>();
builder.Services.AddScoped<IStockPickingService, StockPickingService>();
builder.Services.AddScoped<IPickingOrderService, PickingOrderService>();
builder.Services.AddScoped<IStockMoveService, StockMoveService>();
builder.Services.AddScoped<IStockInventoryServiceV2, StockInventoryServiceV2>();
builder.Services.AddScoped<IStockQuantService, StockQuantService>();
// The concrete type is registered once so that both interfaces below resolve to the same instance
// within a scope.
builder.Services.AddScoped<StockMoveLineService>();
builder.Services.AddScoped<IStockMoveLineService>(services => services.GetRequiredService<StockMoveLineService>());
builder.Services.AddScoped<IStockMoveLineRepository>(services => services.GetRequiredService<StockMoveLineService>());
builder.Services.AddScoped<IStockOnHandService, StockOnHandService>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema only when the database does not exist. It does not change an
    // existing schema to match later model changes.
    scope.ServiceProvider.GetRequiredService<StockDbContext>().Database.EnsureCreated();
}

app.MapControllers();
// Blocks until the host shuts down.
app.Run();
