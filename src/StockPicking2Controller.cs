/*
 * Exposes version 2.0 HTTP endpoints, under two route prefixes, for listing, reading, creating,
 * updating, confirming and deleting stock picking vouchers, and delegates the actual work to
 * IStockPickingService. Each action runs its work as a lambda inside the base class's
 * ExecuteFunction, which supplies the calling user and an optional applicationId. When
 * applicationId is null, the lambda falls back to the user's own ApplicationId. Creation sets the
 * voucher type from the route, takes the voucher name from ISequenceService, saves the voucher,
 * and can then move it to Done. The two update actions look up the voucher before saving.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.StockApis.Controllers
{
    [ApiVersion("2.0")]
    [Route("v{api-version:apiVersion}/stock-picking")]
    [Route("api/v{api-version:apiVersion}/stock-picking")]
    [ApiController]
    public class StockPicking2Controller : ApiControllerBase
    {
        /// <summary>
        /// These three strings serve as the accepted route values for Create, the VoucherType
        /// stored on the model, and the code passed to the sequence lookup.
        /// </summary>
        private const string IMPORT = "import";
        private const string EXPORT = "export";
        private const string TRANSFER = "transfer";

        private readonly IHostEnvironment _hostEnvironment;
        private ISequenceService _sequenceService;
        private IStockPickingService _stockPickingService;

        public StockPicking2Controller(ISequenceService sequenceService,
            IHostEnvironment hostEnvironment,
            IStockPickingService stockPickingService,
            IHttpRequestHelper httpRequestHelper,
            ILogger<ApiControllerBase> logger) :
            base(httpRequestHelper, logger)
        {
            _sequenceService = sequenceService;
            _stockPickingService = stockPickingService;
            _hostEnvironment = hostEnvironment;
        }

        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllAsync(
            [FromQuery] int page = 1,
            [FromQuery] int size = 20,
            [FromQuery] string filter = "{}")
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // The default "{}" deserializes to a query model with default values.
                // System.Text.Json's default options match property names case-sensitively, so
                // keys in the JSON must match the model's casing.
                var filters = JsonSerializer.Deserialize<StockPickingQueryModel>(filter);
                // The page and size query values overwrite any paging fields sent inside the
                // filter JSON. For example, ?page=3&size=50 with {"PageSize":10} ends up with
                // PageSize 50 and CurrentPage 3.
                filters.PageSize = size;
                filters.CurrentPage = page;

                Pagination<StockPickingViewModel> result = await _stockPickingService.GetFilterAsync(applicationId ?? user.ApplicationId, filters, user);

                return result;
            });
        }

        /// <summary>
        /// This is the POST counterpart of GetAllAsync: the body is used exactly as sent, including
        /// its own paging fields, and nothing is overridden from the query string.
        /// </summary>
        [HttpPost("filter")]
        [ProducesResponseType(typeof(ResponsePagination<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllFilterAsync([FromBody] StockPickingQueryModel queryModel)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                Pagination<StockPickingViewModel> result = await _stockPickingService.GetFilterAsync(applicationId ?? user.ApplicationId, queryModel, user);

                return result;
            });
        }

        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Get(Guid id)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                var res = await _stockPickingService.FindAsync(applicationId ?? user.ApplicationId, id);

                return res;
            });
        }

        [HttpPost("confirm-picking")]
        [ProducesResponseType(typeof(ResponseList<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> ConfirmPicking([FromBody] List<Guid> pickingIds)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // Passes false for the flag that Create forwards as
                // isCreateStockQuantInDestLocation, so confirming through this route never
                // requests it.
                var res = await _stockPickingService.UpdateState(applicationId ?? user.ApplicationId, pickingIds, StockStateEnum.Done, false, user.UserId);

                return res;
            });
        }

        /// <summary>
        /// The boolean flags are bound from the query string and the model from the body. A literal
        /// path such as "transfer" is matched by the dedicated action below instead, because
        /// ASP.NET Core routing ranks literal segments above parameters.
        /// </summary>
        [HttpPost("{type}")]
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Create(string type, bool isCompleted, bool isCreateStockQuantInDestLocation, [FromBody] StockPickingRequestModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                var voucherTypeCode = string.Empty;

                // If type is none of the three constants, model.VoucherType keeps whatever value
                // the client sent, and an empty code is passed to the sequence lookup.
                switch (type)
                {
                    case IMPORT:
                        model.VoucherType = IMPORT;
                        voucherTypeCode = IMPORT;
                        break;

                    case EXPORT:
                        model.VoucherType = EXPORT;
                        voucherTypeCode = EXPORT;
                        break;

                    case TRANSFER:
                        model.VoucherType = TRANSFER;
                        voucherTypeCode = TRANSFER;
                        break;
                }

                // The voucher name comes from the next value of the sequence whose code equals the
                // voucher type. When the lookup returns null, the Name supplied in the body is
                // kept.
                var nextSequenceRes = await _sequenceService.GetNextSequenceByCode(applicationId ?? user.ApplicationId, voucherTypeCode, true);

                if (nextSequenceRes != null)
                {
                    model.Name = nextSequenceRes.Value;
                }

                // The voucher is saved first because the state change below needs the Id that the
                // save assigns.
                var res = await _stockPickingService.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);

                // auto done
                if (isCompleted)
                {
                    // The result of this state change is discarded. The returned res is the view
                    // obtained from SaveAsync before the change, so its state does not show the
                    // move to Done.
                    await _stockPickingService.UpdateState(applicationId ?? user.ApplicationId, new Guid[] { res.Id }, StockStateEnum.Done, isCreateStockQuantInDestLocation, user.UserId);
                }

                return res;
            });
        }

        [HttpPost("transfer")]
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CreateWithVoucherTypeTransfer(bool isCompleted, bool isCreateStockQuantInDestLocation, [FromBody] StockPickingRequestModel model)
        {
            // Reuses Create with the transfer type fixed, so it follows the same sequence-naming
            // and auto-complete path.
            var actionResult = await Create(TRANSFER, isCompleted, isCreateStockQuantInDestLocation, model);

            return actionResult;
        }

        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Update(Guid id, [FromBody] StockPickingRequestModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // The lookup only guards against missing vouchers. Its result is not used for the
                // save.
                var voucher = await _stockPickingService.FindAsync(applicationId ?? user.ApplicationId, id);

                if (voucher is null)
                {
                    // The message is a key rather than a sentence. How it becomes an HTTP response
                    // depends on ExecuteFunction.
                    throw new ArgumentException("StockPickingNotFound");
                }

                // The route id overwrites any Id in the body, so the body cannot point the save at
                // a different record.
                model.Id = id;
                var res = await _stockPickingService.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);

                return res;
            });
        }

        [HttpPut("transfer/{id}")]
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateWithVoucherTypeTransfer(Guid id, [FromBody] StockPickingRequestModel model)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                var voucher = await _stockPickingService.FindAsync(applicationId ?? user.ApplicationId, id);

                if (voucher is null)
                {
                    throw new ArgumentException("StockPickingNotFound");
                }

                model.Id = id;
                // Unlike Update, this action forces the transfer type whatever VoucherType the
                // client sent.
                model.VoucherType = TRANSFER;

                var res = await _stockPickingService.SaveAsync(applicationId ?? user.ApplicationId, model, user.UserId);

                return res;
            });
        }

        /// <summary>
        /// The id is read from the request body, sent as a bare JSON string such as "3f2b...", not
        /// from the route.
        /// </summary>
        [HttpDelete]
        [ProducesResponseType(typeof(ResponseObject<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteAsync([FromBody] Guid id)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                var voucher = await _stockPickingService.DeleteAsync(applicationId ?? user.ApplicationId, id);

                return voucher;
            });
        }

        [HttpPost("delete/many")]
        [ProducesResponseType(typeof(ResponseList<StockPickingViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteManyAsync([FromBody] Guid[] ids)
        {
            return await ExecuteFunction(async (user, applicationId) =>
            {
                // The service's bulk delete takes a request model, so the raw id array is wrapped
                // in one before the call.
                var toDelete = new DeleteStockPickingRequestModel
                {
                    DeleteIds = ids,
                };

                var models = await _stockPickingService.DeleteManyAsync(applicationId ?? user.ApplicationId, toDelete);

                return models;
            });
        }
    }
}
