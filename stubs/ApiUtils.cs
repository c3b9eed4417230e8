// Stand-in for the maker's framework GALREVAN.Framework.ApiUtils, which can't be had:
// the controller base, the response envelopes and the request helper, which is also the sign-in stand-in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    public abstract class ApiControllerBase : ControllerBase
    {
        private readonly IHttpRequestHelper _httpRequestHelper;
        private readonly ILogger<ApiControllerBase> _logger;

        protected ApiControllerBase(IHttpRequestHelper httpRequestHelper, ILogger<ApiControllerBase> logger)
        {
            _httpRequestHelper = httpRequestHelper;
            _logger = logger;
        }

        protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
        {
            try
            {
                var data = await function(_httpRequestHelper.GetUser(Request), _httpRequestHelper.GetApplicationId(Request));
                return Ok(new ResponseObject<T> { Code = StatusCodes.Status200OK, Message = "Success", Data = data });
            }
            catch (ArgumentException e)
            {
                return BadRequest(new ResponseObject<T> { Code = StatusCodes.Status400BadRequest, Message = e.Message });
            }
            catch (Exception e)
            {
                _logger.LogError(e, "{Path} failed", Request.Path);
                return StatusCode(StatusCodes.Status500InternalServerError, new ResponseObject<T> { Code = StatusCodes.Status500InternalServerError, Message = e.Message });
            }
        }
    }
}

namespace GALREVAN.Framework.ApiUtils.Responses
{
    public class ResponseObject<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }

    public class ResponseList<T> : ResponseObject<List<T>> { }

    public class ResponsePagination<T> : ResponseObject<Pagination<T>> { }
}

namespace GALREVAN.Framework.ApiUtils.Utils
{
    public interface IHttpRequestHelper
    {
        RequestUser GetUser(HttpRequest request);
        Guid? GetApplicationId(HttpRequest request);
    }

    // Sign-in stand-in: the user is whoever the X-User-Id and X-Application-Id headers name.
    public class HttpRequestHelper : IHttpRequestHelper
    {
        public RequestUser GetUser(HttpRequest request) => new RequestUser
        {
            UserId = Header(request, "X-User-Id") ?? Guid.Empty,
            ApplicationId = GetApplicationId(request) ?? Guid.Empty,
        };

        public Guid? GetApplicationId(HttpRequest request) => Header(request, "X-Application-Id");

        private static Guid? Header(HttpRequest request, string name) =>
            Guid.TryParse(request.Headers[name], out var value) ? value : null;
    }
}
