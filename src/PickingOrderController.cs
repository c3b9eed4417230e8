/*
 * Exposes picking-order operations over HTTP, with each action handing its work to the injected
 * picking-order service. Every action runs inside the base class's ExecuteFunction, which gives
 * the lambda the calling user and an optional application id and turns the lambda's result into
 * the action's response. When no application id comes with the request, the user's own application
 * id is used. Create and transfer calls also pass the caller's user id, and confirmation first
 * checks that the order exists.
 */
using GALREVAN.SWarehouse.Business.Stock.PickingOrder;
using GALREVAN.SWarehouse.Business.Models.PickingOrder;
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.SWarehouse.Entities.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System;

namespace GALREVAN.SWarehouse.StockApis.Controllers;

/// <summary>
/// Both route templates map to the same actions, so each endpoint answers with or without the
/// leading "api/" segment.
/// </summary>
[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/picking-order")]
[Route("api/v{api-version:apiVersion}/picking-order")]
[ApiController]
public class PickingOrderController : ApiControllerBase
{
    /// <summary>
    /// Assigned only in the constructor and shared by every action.
    /// </summary>
    private IPickingOrderService _pickingOrderService;


    public PickingOrderController(
        IPickingOrderService pickingOrderService,
        IHttpRequestHelper httpRequestHelper,
        ILogger<ApiControllerBase> logger
    ) : base(httpRequestHelper, logger)
    {
        _pickingOrderService = pickingOrderService;
    }

    [HttpPost]
    public async Task<IActionResult> CreatePickingOrder([FromBody] StockPickingModel model)
    {
        var response = await ExecuteFunction(async (user, applicationId) =>
        {
            // The request's application id wins, so a user in application A who sends application
            // B creates the order under B.
            return await _pickingOrderService.CreatePickingOrder(applicationId ?? user.ApplicationId, model, user.UserId);
        });

        return response;
    }

    [HttpGet]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    public virtual async Task<IActionResult> GetLastPickingOrder([FromQuery] string origin)
    {
        var response = await ExecuteFunction(async (user, applicationId) =>
        {
            // The origin query value goes to the service as given, and is null when the query
            // omits it.
            return await _pickingOrderService.GetLastPickingOrder(applicationId ?? user.ApplicationId, origin);
        });

        return response;
    }

    [HttpGet("export-file")]
    [ProducesResponseType(typeof(ResponsePagination<CreateStockResponseModel>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ExportFileGoodDelivery([FromQuery] Guid id)
    {
        var response = await ExecuteFunction(async (user, applicationId) =>
        {
            return await _pickingOrderService.ExportFileGoodDelivery(applicationId ?? user.ApplicationId, id);
        });

        return response;
    }

    /// <summary>
    /// ASP.NET Core routing ranks literal segments above parameters, so "export-file" reaches the
    /// export action and not this one.
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    public virtual async Task<IActionResult> FindAsync(Guid id)
    {
        var response = await ExecuteFunction(async (user, applicationId) =>
        {
            return await _pickingOrderService.FindAsync(applicationId ?? user.ApplicationId, id);
        });
        return response;
    }

    [HttpPut("confirm/{id}")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    public virtual async Task<IActionResult> ConfirmStockPicking(Guid id, [FromQuery] StockStateEnum stateObj)
    {
        var response = await ExecuteFunction(async (user, applicationId) =>
        {
            // The lookup comes before the state change, so a missing order throws and
            // ConfirmPicking is never called.
            var picking = await _pickingOrderService.FindAsync(applicationId ?? user.ApplicationId, id);
            if (picking == null)
            {
                throw new Exception("PickingNotFound");
            }
            return await _pickingOrderService.ConfirmPicking(applicationId ?? user.ApplicationId, id, stateObj, user.UserId);
        });

        return response;
    }

    [HttpPost("stock-transfer")]
    public virtual async Task<IActionResult> CreateStockTransfer([FromBody] StockPickingModel model)
    {
        var response = await ExecuteFunction(async (user, applicationId) =>
        {
            return await _pickingOrderService.CreateStockTransfer(applicationId ?? user.ApplicationId, model, user.UserId);
        });

        return response;
    }
}
