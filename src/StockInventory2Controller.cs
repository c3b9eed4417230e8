/*
 * Serves version 2.0 stock inventory endpoints for filtered paging, lookup, create, update,
 * confirmation, and single or bulk deletion. Each action runs inside the inherited
 * ExecuteFunction, which hands it the calling user and an optional application id that falls back
 * to the user's own. Unlike the packaging endpoints, request models go to IStockInventoryServiceV2
 * unmapped, and the service also receives the user when filtering.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.StockApis.Controllers;

/// <summary>
/// Version 2.0 routes, reachable as v2.0/stock-inventories or api/v2.0/stock-inventories.
/// </summary>
[ApiVersion("2.0")]
[Route("v{api-version:apiVersion}/stock-inventories")]
[Route("api/v{api-version:apiVersion}/stock-inventories")]
[ApiController]
public class StockInventory2Controller : ApiControllerBase
{
    private readonly IStockInventoryServiceV2 _stockInventoryServiceV2;
    public StockInventory2Controller(IStockInventoryServiceV2 stockInventoryServiceV2, IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger) : base(httpRequestHelper, logger)
    {
        _stockInventoryServiceV2 = stockInventoryServiceV2;
    }

    [HttpGet]
    [ProducesResponseType(typeof(ResponsePagination<StockInventoryResponseModelV2>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetAllAsync(
        [FromQuery] int page = 1,
        [FromQuery] int size = 20,
        [FromQuery] string filter = "{ }"
    ) => await ExecuteFunction<Pagination<StockInventoryResponseModelV2>>(
        async (user, applicationId) =>
        {
            // The paging parameters here are named page and size, and they replace any paging
            // values inside the JSON filter; e.g. the default filter "{ }" with page=3 asks for
            // the third page of 20.
            var query = JsonSerializer.Deserialize<StockInventoryQueryModel>(filter);
            query.PageSize = size;
            query.CurrentPage = page;
            // The service receives the full user object, not just its id, along with the query.
            var result = await _stockInventoryServiceV2.GetFilterAsync(applicationId ?? user.ApplicationId, query, user);
            return result;
        }
    );

    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ResponseObject<StockInventoryResponseModelV2>), StatusCodes.Status200OK)]
    public async Task<IActionResult> Get(Guid id) => await ExecuteFunction<StockInventoryResponseModelV2>(
        async (user, applicationId) =>
        {
            var result = await _stockInventoryServiceV2.FindAsync(applicationId ?? user.ApplicationId, id);
            return result;
        }
    );

    [HttpPost]
    [ProducesResponseType(typeof(ResponseObject<StockInventoryResponseModelV2>), StatusCodes.Status200OK)]
    public async Task<IActionResult> Create(
        [FromBody] StockInventoryRequestModelV2 model
    ) => await ExecuteFunction<StockInventoryResponseModelV2>(
        async (user, applicationId) =>
        {
            // The request model goes to the service as it is; this controller performs no
            // AutoMapper step.
            var result = await _stockInventoryServiceV2.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);
            return result;
        }
    );

    [HttpPut("{id}")]
    [ProducesResponseType(typeof(ResponseObject<StockInventory>), StatusCodes.Status200OK)]
    public async Task<IActionResult> Update(Guid id,
        [FromBody] StockInventoryRequestModelV2 model
    ) => await ExecuteFunction<StockInventoryResponseModelV2>(
        async (user, applicationId) =>
        {
            // This lookup serves only as an existence check, so it passes includeCart: false; a
            // null result aborts with StockInventoryNotFound before any save.
            var inventory = await _stockInventoryServiceV2.FindAsync(applicationId ?? user.ApplicationId, id, includeCart: false);
            if (inventory == null)
                throw new ArgumentException("StockInventoryNotFound");

            // Setting Id on the incoming model makes the route id win over any id in the body, and
            // the service saves this same request object.
            model.Id = id;
            var result = await _stockInventoryServiceV2.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);
            return result;
        }
    );

    [HttpPost("confirm-inventory")]
    [ProducesResponseType(typeof(ResponseList<StockInventory>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ConfirmInventory(
        [FromBody] List<Guid> inventoryIds
    ) => await ExecuteFunction<IEnumerable<StockInventory>>(
        async (user, applicationId) =>
        {
            // Moves every listed inventory to StockStateEnum.CONFIRMED in one service call and
            // records the caller's user id.
            var result = await _stockInventoryServiceV2.UpdateState(applicationId ?? user.ApplicationId, inventoryIds, StockStateEnum.CONFIRMED, userId: user.UserId);
            return result;
        }
    );

    [HttpDelete("{id}")]
    [ProducesResponseType(typeof(ResponseObject<StockInventory>), StatusCodes.Status200OK)]
    public async Task<IActionResult> DeleteAsync(
        Guid id
    ) => await ExecuteFunction<StockInventory>(
        async (user, applicationId) =>
        {
            // Deletes by route id alone and returns the StockInventory the service hands back,
            // whereas Get and Update work with the V2 response model.
            var inventory = await _stockInventoryServiceV2.DeleteAsync(applicationId ?? user.ApplicationId, id);
            return inventory;
        }
    );

    [HttpPost("delete/many")]
    [ProducesResponseType(typeof(ResponseObject<List<StockInventory>>), StatusCodes.Status200OK)]
    public async Task<IActionResult> DeleteMany(
        [FromBody] DeleteStockInventoryRequestModel deleteIds
    ) => await ExecuteFunction<List<StockInventory>>(
        async (user, applicationId) =>
        {
            // Bulk delete takes a DeleteStockInventoryRequestModel body rather than a bare id
            // array, and forwards it whole to the service.
            var inventories = await _stockInventoryServiceV2.DeleteManyAsync(applicationId ?? user.ApplicationId, deleteIds);
            return inventories;
        }
    );

}
