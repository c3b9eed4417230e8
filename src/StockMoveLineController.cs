/*
 * Serves read-only stock quant tracing built from stock move lines: one action traces a single
 * object by id, and the other pages over a filtered list of objects. Both actions hand a lambda to
 * the inherited ExecuteFunction and scope the IStockMoveLineService call by applicationId ??
 * user.ApplicationId.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.StockApis.Controllers
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/stock-move-line")]
    [Route("api/v{api-version:apiVersion}/stock-move-line")]
    [ApiController]
    public class StockMoveLineController : ApiControllerBase
    {
        private readonly IStockMoveLineService _stockMoveLineService;

        public StockMoveLineController(IStockMoveLineService stockMoveLineService,
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger) : base(httpRequestHelper, logger)
        {
            _stockMoveLineService = stockMoveLineService;
        }

        /// <summary>
        /// Get stock quant tracing of an object
        /// </summary>
        [HttpGet("tracing-by-object/{id}")]
        [ProducesResponseType(typeof(ResponseList<StockQuantStatisticsDetailsModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetTracingQuantByObject(Guid id)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // The route id is passed straight through, and the list returned is whatever the
                // service yields for that object.
                var items = await _stockMoveLineService.GetTracingQuantByObject(applicationId ?? user.ApplicationId, id);

                return items;
            });
        }

        /// <summary>
        /// Get stock quant of list objects
        /// </summary>
        [HttpGet("tracing-by-list-object")]
        [ProducesResponseType(typeof(ResponsePagination<StockQuantStatisticsByObjectModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetTracingQuantOfListObject([FromQuery] int page = 1,
            [FromQuery] int size = 20,
            [FromQuery] string filter = "{ }")
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // Unlike the stock-move listing, this action names its query parameters page, size
                // and filter; filter is JSON bound with case-sensitive default options, and
                // invalid JSON throws from Deserialize.
                var queryModel = JsonSerializer.Deserialize<StockMoveLineQueryModel>(filter);
                // size and page always replace any paging in the filter, so ?page=3&size=10 gives
                // CurrentPage 3 and PageSize 10 whatever the JSON says.
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;

                var pagination = await _stockMoveLineService.GetTracingQuantOfListObject(applicationId ?? user.ApplicationId, queryModel);

                return pagination;
            });
        }
    }
}
