/*
 * Exposes HTTP endpoints to list, fetch, create, update and bulk-delete product packaging records
 * for one application at a time. Each action hands a lambda to the inherited ExecuteFunction,
 * which supplies the calling user and an optional application id. Request models are mapped onto
 * ProductPackaging entities, and all reads and writes go through the injected
 * IProductPackagingService.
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
using GALREVAN.SWarehouse.Business.Stock.ProductPackaging;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;

namespace GALREVAN.SWarehouse.StockApis.Controllers;

/// <summary>
/// Both routes bind the same actions, so with version 1.0 a call to v1.0/product-packaging and one
/// to api/v1.0/product-packaging reach the same handler.
/// </summary>
[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/product-packaging")]
[Route("api/v{api-version:apiVersion}/product-packaging")]
[ApiController]
public class ProductPackagingController : ApiControllerBase
{
    private readonly IProductPackagingService _productPackagingService;
    public ProductPackagingController(IProductPackagingService productPackagingService, IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger) : base(httpRequestHelper, logger)
    {
        _productPackagingService = productPackagingService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(ResponsePagination<ProductPackaging>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetAllAsync(
        [FromQuery] int currentPage = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string queryString = "{ }"
    ) => await ExecuteFunction<Pagination<ProductPackaging>>(
        async (user, applicationId) =>
        {
            // The filter arrives as a JSON string in the query; the default "{ }" yields a model
            // holding only its own defaults, and malformed JSON makes Deserialize throw
            // JsonException.
            var query = JsonSerializer.Deserialize<ProductPackagingQueryModel>(queryString);
            // Paging always comes from the separate query parameters and overwrites any paging
            // values inside the JSON; e.g. a JSON page size of 50 with pageSize=20 still pages by
            // 20.
            query.PageSize = pageSize;
            query.CurrentPage = currentPage;
            // A null applicationId falls back to the user's own application id, the same rule
            // every action here applies.
            var result = await _productPackagingService.GetAllAsync(applicationId ?? user.ApplicationId, query);
            return result;
        }
    );

    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ResponseObject<ProductPackaging>), StatusCodes.Status200OK)]
    public async Task<IActionResult> Get(Guid id) => await ExecuteFunction<ProductPackaging>(
        async (user, applicationId) =>
        {
            var result = await _productPackagingService.FindAsync(applicationId ?? user.ApplicationId, id);
            return result;
        }
    );

    [HttpPost]
    [ProducesResponseType(typeof(ResponseObject<ProductPackaging>), StatusCodes.Status200OK)]
    public async Task<IActionResult> Create(
        [FromBody] ProductPackagingRequestModel model
    ) => await ExecuteFunction<ProductPackaging>(
        async (user, applicationId) =>
        {
            var entity = AutoMapperUtils.AutoMap<ProductPackagingRequestModel, ProductPackaging>(model);
            // Create saves the mapped entity with the caller's user id; Update reaches the same
            // SaveAsync and differs only by its existence check and forced Id.
            var result = await _productPackagingService.SaveAsync(applicationId ?? user.ApplicationId, entity, user.UserId);
            return result;
        }
    );

    [HttpPut("{id}")]
    [ProducesResponseType(typeof(ResponseObject<ProductPackaging>), StatusCodes.Status200OK)]
    public async Task<IActionResult> Update(Guid id,
        [FromBody] ProductPackagingRequestModel model
    ) => await ExecuteFunction<ProductPackaging>(
        async (user, applicationId) =>
        {
            // Existence check under the resolved application id; a null result stops the update
            // with the ProductPackagingNotFound message before anything is saved.
            var packaging = await _productPackagingService.FindAsync(applicationId ?? user.ApplicationId, id);
            if (packaging == null)
                throw new ArgumentException("ProductPackagingNotFound");

            var entity = AutoMapperUtils.AutoMap<ProductPackagingRequestModel, ProductPackaging>(model);
            // The route id overwrites whatever id the mapping produced, so an id in the request
            // body cannot redirect the save to another record.
            entity.Id = id;
            var result = await _productPackagingService.SaveAsync(applicationId ?? user.ApplicationId, entity, user.UserId);
            return result;
        }
    );

    [HttpPost("delete/many")]
    [ProducesResponseType(typeof(ResponseObject<bool>), StatusCodes.Status200OK)]
    public async Task<IActionResult> DeleteMany(
        [FromBody] Guid[] deleteIds
    ) => await ExecuteFunction<IEnumerable<ProductPackaging>>(
        async (user, applicationId) =>
        {
            // Forwards the whole id array in one call and returns the service's result.
            var packagings = await _productPackagingService.DeleteManyAsync(applicationId ?? user.ApplicationId, deleteIds);
            return packagings;
        }
    );

}
