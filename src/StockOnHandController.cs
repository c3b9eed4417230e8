/*
 * Registers the stock-on-hand controller under both the plain and the api-prefixed version paths
 * and keeps an injected IStockOnHandService. It declares no actions of its own, and its
 * constructor only passes the helper and logger to the base class.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.SWarehouse.Business.Stock.StockOnHand;

namespace GALREVAN.SWarehouse.StockApis.Controllers
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/stock-on-hand")]
    [Route("api/v{api-version:apiVersion}/stock-on-hand")]
    [ApiController]
    public class StockOnHandController : ApiControllerBase
    {
        private readonly IStockOnHandService _stockOnHandService;

        public StockOnHandController(IStockOnHandService stockOnHandService, 
            IHttpRequestHelper httpRequestHelper,  
            ILogger<ApiControllerBase> logger) : base(httpRequestHelper, logger)
        {
            _stockOnHandService = stockOnHandService;
        }
    }
}
