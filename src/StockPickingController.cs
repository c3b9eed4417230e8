/*
 * Serves the HTTP endpoints for stock pickings and their move lines, passing each request to the
 * picking service, the move-line repository or the sequence service. Every action runs inside
 * ExecuteFunction, and its lambda receives the current user and an optional applicationId. When
 * applicationId is null, the user's own ApplicationId is used instead. List queries read their
 * filter as JSON from the query string, and paging comes from separate parameters. Create can save
 * a picking and then set it to Done in one request, and Update checks that the picking exists
 * before saving.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.Framework.ApiUtils.Utils;

namespace GALREVAN.SWarehouse.StockApis.Controllers
{
    /// <summary>
    /// Because of the two Route attributes, every action answers both with and without the "api/"
    /// prefix, for example GET v1.0/stock-picking/{id} and GET api/v1.0/stock-picking/{id}.
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/stock-picking")]
    [Route("api/v{api-version:apiVersion}/stock-picking")]
    [ApiController]
    public class StockPickingController : ApiControllerBase
    {
        /// <summary>
        /// These dependencies are set only in the constructor and are not reassigned anywhere else
        /// in the controller.
        /// </summary>
        private IStockPickingService _stockPickingService;
        private IStockMoveLineRepository _stockMoveLineRepository;
        private ISequenceService _sequenceService;
        public StockPickingController(IStockPickingService stockPickingService, 
            IStockMoveLineRepository stockMoveLineRepository, ISequenceService sequenceService, IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger)
            :base(httpRequestHelper, logger)
        {
            _stockPickingService = stockPickingService;
            _stockMoveLineRepository = stockMoveLineRepository;
            _sequenceService = sequenceService;
        }
        /// <summary>
        /// 获取列表filter
        /// </summary>
        [ProducesResponseType(typeof(ResponsePagination<StockPicking>), StatusCodes.Status200OK)]
        [HttpGet("filter")]
        [Obsolete("Use GET instead.")]
        public async Task<IActionResult> GetFilterAsync([FromQuery] int currentPage = 1, [FromQuery] int pageSize = 20, [FromQuery] string queryString = "{ }")
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // With the default "{ }", the query model keeps its default filter values.
                // Malformed JSON throws a JsonException inside the ExecuteFunction lambda.
                var query = JsonSerializer.Deserialize<StockPickingQueryModel>(queryString);
                // The separate paging parameters are applied after deserializing, so they replace
                // any paging values in the JSON. For example, queryString {"PageSize":5} with
                // pageSize=20 queries 20 rows.
                query.PageSize = pageSize;
                query.CurrentPage = currentPage;
                // An explicit applicationId takes priority, and the user's ApplicationId is the
                // fallback. Every action in this controller scopes its data this way.
                return await _stockPickingService.GetFilterAsync(applicationId ?? user.ApplicationId, query, user);
            });
        }

        /// <summary>
        /// 获取列表filter
        /// </summary>
        [ProducesResponseType(typeof(ResponsePagination<StockPicking>), StatusCodes.Status200OK)]
        [HttpGet]
        public async Task<IActionResult> GetAllAsync([FromQuery] int currentPage = 1, [FromQuery] int pageSize = 20, [FromQuery] string queryString = "{ }")
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // This is the same logic as the obsolete "filter" route, served from the base path
                // with no suffix.
                var query = JsonSerializer.Deserialize<StockPickingQueryModel>(queryString);
                query.PageSize = pageSize;
                query.CurrentPage = currentPage;
                return await _stockPickingService.GetFilterAsync(applicationId ?? user.ApplicationId, query, user);
            });
        }

        /// <summary>
        /// 前端调用读取详情Id
        /// </summary>
        /// <param name="id">Id引用</param>
        [ProducesResponseType(typeof(ResponseObject<StockPicking>), StatusCodes.Status200OK)]
        [HttpGet("{id}")]
        public async Task<IActionResult> Get(Guid id)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // This returns whatever FindAsync yields, and there is no not-found check here,
                // unlike Update.
                return await _stockPickingService.FindAsync(applicationId ?? user.ApplicationId, id);
            });
        }

        /// <summary>
        /// 新增
        /// </summary>     
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        [HttpPost]
        public async Task<IActionResult> Create([FromBody] StockPickingRequestModel model, [FromQuery] bool isCompleted)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // The picking must be saved first, because the state change below needs res.Id
                // from the saved record.
                var res = await _stockPickingService.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);
                // Only when isCompleted is true does a second service call set the new picking to
                // Done. res is still the object SaveAsync returned, not one read again after the
                // state change.
                if(isCompleted) await _stockPickingService.UpdateState(applicationId ?? user.ApplicationId, new Guid[] {res.Id}, StockStateEnum.Done, false, user.UserId);
                return res;
            });
        }

        /// <summary>
        /// 更新
        /// </summary>
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        [HttpPut("{id}")]
        public async Task<IActionResult> Update(Guid id, [FromBody] StockPickingRequestModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                var entity = await _stockPickingService.FindAsync(applicationId ?? user.ApplicationId, id);
                // This check throws ArgumentException("StockPickingNotFound") for an unknown id,
                // so SaveAsync is never reached for a picking that does not exist.
                if (entity == null)
                {
                    throw new ArgumentException("StockPickingNotFound");
                }

                // The route id overwrites any Id in the request body, so the body cannot point the
                // save at a different picking.
                model.Id = id;
                return await _stockPickingService.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);
            });
        }
				
		/// <summary>
        /// 多个删除
        /// </summary>     
        [ProducesResponseType(typeof(ResponseObject<List<StockPickingViewModel>>), StatusCodes.Status200OK)]
		[HttpPost("delete/many")]
        public async Task<IActionResult> DeleteMany([FromBody] DeleteStockPickingRequestModel deleteIds)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // The whole DeleteStockPickingRequestModel goes to the service as it is, and the
                // controller does no per-id checks.
                return await _stockPickingService.DeleteManyAsync(applicationId ?? user.ApplicationId, deleteIds);
            });

        }
        /// <summary>
        /// This PATCH acts on a picking identified by the origin string from the query, not by its
        /// Guid.
        /// </summary>
        [HttpPatch("lock-picking")]
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> LockStockPicking([FromQuery] string origin)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                return await _stockPickingService.LockStockPicking(applicationId ?? user.ApplicationId, origin);
            });
        }

        [HttpPost("list-move-line")]
        public async Task<IActionResult> ListMoveLine([FromBody] StockMoveLineQueryModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // Move lines are read straight from the repository as a tree within a location,
                // without going through the picking service.
                return await _stockMoveLineRepository.GetListTreeInLocation(applicationId ?? user.ApplicationId, model);
            });
        }
    }
}
