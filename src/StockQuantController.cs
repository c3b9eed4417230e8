/*
 * Serves read-only stock quantity queries over HTTP, under both the v{version}/stock-quant and
 * api/v{version}/stock-quant prefixes. Each action runs its work inside the base class
 * ExecuteFunction, which supplies an actor and an optional application id. The action picks the
 * application id, builds or receives a StockQuantQueryModel, and passes both to
 * IStockQuantService. The service result goes back to ExecuteFunction. GET actions read the filter
 * as a JSON string from the query and deserialize it themselves, while POST actions receive the
 * model already bound from the body.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Logging;
using GALREVAN.SWarehouse.Business.Models.StockQuant;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;

namespace GALREVAN.SWarehouse.StockApis.Controllers
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/stock-quant")]
    [Route("api/v{api-version:apiVersion}/stock-quant")]
    [ApiController]
    public class StockQuantController : ApiControllerBase
    {
        /// <summary>
        /// Does every stock quantity lookup; the controller only chooses the application id and
        /// shapes the query.
        /// </summary>
        private readonly IStockQuantService _stockQuantService;
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// The request helper and logger are handed on to ApiControllerBase, which ExecuteFunction
        /// belongs to.
        /// </summary>
        public StockQuantController(IStockQuantService stockQuantService, ILoggingService loggingService, IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger) : base(httpRequestHelper, logger)
        {
            _loggingService = loggingService;
            _stockQuantService = stockQuantService;
        }
        /// <summary>
        /// No route template is given, so id binds from the query string; the service call is the
        /// same one GetStockQuantByObject makes.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(ResponseObject<List<StockQuantStatisticsDetailsModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAll(string id, [FromQuery] string filter = "{ }")
        {
            return await ExecuteFunction(async (actor, applicationId) =>
            {
                // An application id supplied by ExecuteFunction takes precedence; the actor's own
                // ApplicationId is used only when that value is null.
                var appId = applicationId ?? actor.ApplicationId;
                // The default filter "{ }" gives a model with every property at its default. With
                // default serializer options, property names must match their exact casing, and
                // malformed JSON throws JsonException inside this delegate.
                var queryModel = JsonSerializer.Deserialize<StockQuantQueryModel>(filter);
                var result = await _stockQuantService.GetStockQuantByObject(appId, id, queryModel);
                return result;
            });
        }
        /// <summary>
        /// Same lookup as GetAll, but id comes from the path, as in by-object/abc.
        /// </summary>
        [HttpGet("by-object/{id}")]
        [ProducesResponseType(typeof(ResponseObject<List<StockQuantStatisticsDetailsModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetStockQuantByObject(string id, [FromQuery] string filter = "{ }")
        {
            return await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var queryModel = JsonSerializer.Deserialize<StockQuantQueryModel>(filter);
                var result = await _stockQuantService.GetStockQuantByObject(appId, id, queryModel);
                return result;
            });
        }
        [HttpGet("by-list-object")]
        [ProducesResponseType(typeof(ResponsePagination<StockQuantStatisticsByObjectModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetStockQuantOfListObject([FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string filter = "{ }")
        {
            return await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var queryModel = JsonSerializer.Deserialize<StockQuantQueryModel>(filter);
                // Paging is set after deserialization, so the query parameters override any paging
                // in the filter: filter {"PageSize":50} with no size parameter still ends up with
                // PageSize 20.
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                var result = await _stockQuantService.GetStockQuantOfListObject(appId, queryModel);
                return result;
            });
        }

        /// <summary>
        /// Body form of the by-list-object lookup. Paging comes only from the posted model's
        /// PageSize and CurrentPage, with no query defaults applied.
        /// </summary>
        [HttpPost("by-list-object/filter")]
        [ProducesResponseType(typeof(ResponsePagination<StockQuantStatisticsByObjectModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetStockQuantOfListObject([FromBody] StockQuantQueryModel queryModel)
        {
            return await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var result = await _stockQuantService.GetStockQuantOfListObject(appId, queryModel);
                return result;
            });
        }

        /// <summary>
        /// Groups stock quantities by location instead of by object, using the same query model.
        /// </summary>
        [HttpPost("by-list-location/filter")]
        [ProducesResponseType(typeof(ResponsePagination<StockQuantStatisticsByLocationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetStockQuantOfListLocation([FromBody] StockQuantQueryModel queryModel)
        {
            return await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var result = await _stockQuantService.GetStockQuantOfListLocation(appId, queryModel);
                return result;
            });
        }

        /// <summary>
        /// The body is a JSON array of object ids, and the service's per-object counts are
        /// returned.
        /// </summary>
        [HttpPost("count-by-object-id")]
        [ProducesResponseType(typeof(ResponseList<StockQuantCountByObjectIdModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CountByObjectIdAsync([FromBody] List<string> objectIds)
        {
            return await ExecuteFunction(async (actor, applicationId) =>
            {
                var appId = applicationId ?? actor.ApplicationId;
                var result = await _stockQuantService.CountByObjectIdAsync(appId, objectIds);
                return result;
            });
        }
    }
}
