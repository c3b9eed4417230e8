/*
 * Exposes stock moves over HTTP: a filtered paged list, lookup by id, create, update, inventory
 * adjustment and bulk delete. Each action hands a lambda to the inherited ExecuteFunction, which
 * supplies the caller's user and an optional application id. The lambda forwards the work to the
 * injected IStockMoveService. Every service call is scoped by applicationId ?? user.ApplicationId,
 * so an explicit application id wins and the user's own application is the fallback.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.StockApis.Controllers
{
    /// <summary>
    /// Both templates bind the same actions, so with version 1.0 a request can go to
    /// /v1.0/stock-move or /api/v1.0/stock-move.
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/stock-move")]
    [Route("api/v{api-version:apiVersion}/stock-move")]
    [ApiController]
    public class StockMoveController : ApiControllerBase
    {
        private readonly IStockMoveService _stockMoveService;

        public StockMoveController(IStockMoveService stockMoveService, 
            IHttpRequestHelper httpRequestHelper,  
            ILogger<ApiControllerBase> logger) : base(httpRequestHelper, logger)
        {
            _stockMoveService = stockMoveService;
        }

        /// <summary>
        /// Get
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<StockMove>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllAsync([FromQuery] int currentPage = 1, 
            [FromQuery] int pageSize = 20,
            [FromQuery] string queryString = "{ }")
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // queryString is a JSON object read with default System.Text.Json options, so
                // property names must match case exactly and malformed JSON makes Deserialize
                // throw; the default "{ }" yields a model with all defaults.
                var queryModel = JsonSerializer.Deserialize<StockMoveQueryModel>(queryString);
                // Paging always comes from the separate query parameters and overwrites any paging
                // in the JSON: a queryString of {"PageSize":50} with pageSize omitted still pages
                // by 20.
                queryModel.PageSize = pageSize;
                queryModel.CurrentPage = currentPage;

                var result = await _stockMoveService.GetFilterAsync(applicationId ?? user.ApplicationId, queryModel);

                return result;
            });
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ResponseObject<StockMove>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Get(Guid id)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                var item = await _stockMoveService.FindAsync(applicationId ?? user.ApplicationId, id);
                return item;
            });
        }

        /// <summary>
        /// Create stock move
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<StockMove>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Create([FromBody] StockMoveRequestModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // Create passes the body as bound, so any Id it carries reaches SaveAsync
                // unchanged; Update differs only by forcing the route id first.
                var item = await _stockMoveService.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);
                return item;
            });
        }

        /// <summary>
        /// Create inventory adjustment
        /// </summary>
        [HttpPost("inventory-adjustment")]
        [ProducesResponseType(typeof(ResponseObject<StockMove>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CreateAndApproveInventoryAdjustment([FromBody] CreateInventoryAdjustmentModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // Takes its own model type rather than StockMoveRequestModel and, like Create,
                // passes the caller's UserId to the service.
                var items = await _stockMoveService.CreateInventoryAdjustment(applicationId ?? user.ApplicationId, model, user.UserId);
                return items;
            });
        }

        /// <summary>
        /// Update stock move item
        /// </summary>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ResponseObject<StockMove>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Update(Guid id, [FromBody] StockMoveRequestModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // The existence check runs before saving, so an unknown id stops the request with
                // StockMoveNotFound instead of reaching SaveAsync.
                var item = await _stockMoveService.FindAsync(applicationId ?? user.ApplicationId, id);

                if (item is null)
                {
                    throw new ArgumentException("StockMoveNotFound");
                }

                // The route id overwrites any Id in the body, so a PUT to /stock-move/A with a
                // body naming B saves under A.
                model.Id = id;

                var updatedItem = await _stockMoveService.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);

                return updatedItem;
            });
        }

        /// <summary>
        /// Delete stock move
        /// </summary>
        [HttpPost("delete/many")]
        [ProducesResponseType(typeof(ResponseObject<bool>), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteMany([FromBody] DeleteStockMoveRequestModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // Deletion is a POST to delete/many that takes a body model rather than a DELETE
                // with a route id, and unlike the save calls no user id is passed.
                var items = await _stockMoveService.DeleteManyAsync(applicationId ?? user.ApplicationId, model);

                return items;
            });
        }
    }
}
